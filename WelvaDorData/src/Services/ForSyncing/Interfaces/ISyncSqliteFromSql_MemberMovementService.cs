/*
 * Declares one async loader that returns Sqlite member movement rows for a calendar season id and
 * a user email.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_MemberMovementService
{
    Task<IEnumerable<SqliteMemberMovement>> RecreateAndLoadSqliteMemberMovementsAsync(
        int calendarSeasonId, string userEmail);
}
