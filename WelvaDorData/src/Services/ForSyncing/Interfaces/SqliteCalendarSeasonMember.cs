/*
 * Declares an empty class with no fields or methods.
 */
using WelvaDor.Data.Models.Results;
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces
{
    public class SqliteCalendarSeasonMember
    {
    }
}
