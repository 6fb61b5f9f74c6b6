/*
 * Holds the outcome of a remote load: a success flag and an optional record id.
 */
using WelvaDor.Data.Services.Sqlite.Interface;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SqliteLocalDatabaseRemoteLoadedResult
    {
        public bool IsSuccess { get; set; }
        public int? LocalDatabaseRemoteLoadedId { get; set; }
    }
}
