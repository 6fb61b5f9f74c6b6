/// <summary>
/// Lets a list report whether more items exist and ask for the next count.
/// </summary>
public interface ISupportIncrementalLoading
{
    bool HasMoreItems { get; set; }
    void LoadMoreItemsAsync(uint count);
}
