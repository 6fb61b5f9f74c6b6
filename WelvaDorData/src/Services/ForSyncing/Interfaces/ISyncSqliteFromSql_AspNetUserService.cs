/*
 * Declares one parameterless async loader that returns Sqlite ASP.NET user rows.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_AspNetUserService
{
    Task<IEnumerable<SqliteAspNetUser>> RecreateAndLoadSqliteAspNetUsersAsync();
}
