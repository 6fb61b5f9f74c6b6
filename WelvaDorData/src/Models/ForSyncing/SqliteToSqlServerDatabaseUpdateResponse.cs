namespace WelvaDor.Data.Models.ForSyncing;

//if you change any of this class, make sure table sync compatibility is kept
public class SqliteToSqlServerDatabaseUpdateResponse
{
    /// <summary>
    /// Field names and types must stay aligned with the table this row is synced to, as the class
    /// comment requires.
    /// </summary>
    public int LocalToRemoteDatabaseLoadedId { get; set; }
    public int LocalRemoteDatabaseLoadedId { get; set; }
    public DateTime LocalRemoteDatabaseLoadedDateTime { get; set; }
    /// <summary>
    /// Stored as an int, not a bool, to match that column.
    /// </summary>
    public int LocalRemoteDatabaseLoadedSuccess { get; set; }
    public DateTime RemoteDatabaseLoadedDateTime { get; set; }
    public int RemoteDatabaseLoadedId { get; set; }
    public int MemberId { get; set; }
}
