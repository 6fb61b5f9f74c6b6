/*
 * Plain data holder for IDs, two timestamps, a success flag stored as an int, and a member ID; it
 * has no behavior.
 */
namespace CalraNex.Models
{
    public class SqliteToSqlServerDatabaseUpdate
    {
        public int LocalToRemoteDatabaseLoadedId { get; set; }
        public int LocalRemoteDatabaseLoadedId { get; set; }
        public DateTime LocalRemoteDatabaseLoadedDateTime { get; set; }
        public int LocalRemoteDatabaseLoadedSuccess { get; set; }
        public DateTime RemoteDatabaseLoadedDateTime { get; set; }
        public int RemoteDatabaseLoadedId { get; set; }
        public int MemberId { get; set; }
    }
}
