/*
 * Feeds a bound list of current season members page by page. Each call asks the supplied loader
 * for the rows after those already fetched, orders that page by affiliate, name and surname, and
 * appends it. A page shorter than the page size ends loading until ResetPaging clears the rows and
 * counter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex;

public class VirtualizingMemberCollection : ObservableCollection<SqliteCurrentSeasonMember>, ISupportIncrementalLoading
{
    /// <summary>
    /// Takes (offset, pageSize) and returns up to pageSize rows.
    /// </summary>
    private readonly Func<int, int, Task<IList<SqliteCurrentSeasonMember>>> _dataLoader;
    public bool HasMoreItems { get; set; } = true;
    private int _currentPage;
    private readonly int _pageSize;

    public VirtualizingMemberCollection(Func<int, int, Task<IList<SqliteCurrentSeasonMember>>> dataLoader, int pageSize = 50)
    {
        _dataLoader = dataLoader;
        _pageSize = pageSize;
    }

    public async Task<IEnumerable<object>> LoadMoreItemsAsync(uint count)
    {
        // Offset equals pages already loaded times page size. For example, after two pages of 50,
        // the offset is 100.
        var newItems = await _dataLoader(_currentPage * _pageSize, _pageSize);
        _currentPage++;

        // Exactly pageSize rows keeps loading open. For example, 30 rows with a page size of 50
        // closes it.
        HasMoreItems = newItems.Count == _pageSize;

        // Ordering is per page, not across the whole collection.
        var sortedItems = newItems
            .OrderBy(m => m.AffiliateName)
            .ThenBy(m => m.Name)
            .ThenBy(m => m.Surname)
            .ToList();

        foreach (var item in sortedItems)
        {
            Add(item);
        }
        return sortedItems.Cast<object>();
    }


    /// <summary>
    /// Needed before reloading, since the counter only moves forward otherwise.
    /// </summary>
    public void ResetPaging()
    {
        _currentPage = 0;
        HasMoreItems = true;
        Clear();
    }

    // Explicit interface implementation for ISupportIncrementalLoading
    async void ISupportIncrementalLoading.LoadMoreItemsAsync(uint count)
    {
        // An async void method has no caller to pass a failure to, so it is logged here.
        try { await LoadMoreItemsAsync(count); }
        catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"[VirtualizingMemberCollection] Load failed: {ex.Message}"); }
    }
}
