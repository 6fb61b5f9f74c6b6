/*
 * Declares an async contract over Sqlite models: two members yield only a bool, and every other
 * member returns a sequence of rows of one Sqlite entity type.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSqlService
{
    Task<bool> OnlyCreateSyncSqliteFromSqlServerRemoteDatabaseLoadedAsync();
    Task<bool> RecreateSyncSqliteFromSqlServerErrorAsync();
    
    Task<IEnumerable<SqliteCurrentSeasonMember>> RecreateAndLoadSqliteCurrentSeasonMembersAsync();
    Task<IEnumerable<SqliteAssociationFederationAffiliate>> RecreateAndLoadSqliteAssociationFederationAffiliatesAsync();
    Task<IEnumerable<SqliteCalendarSeasonAffiliateAdmin>> RecreateAndLoadSqliteCalendarSeasonAffiliateAdminsAsync();
    /// <summary>
    /// Unlike the parameterless overload above, this one also takes a calendar season id and a user
    /// role string.
    /// </summary>
    Task<IEnumerable<SqliteCalendarSeasonAffiliateAdmin>> RecreateAndLoadSqliteCalendarSeasonAffiliateAdminsAsync(int calendarSeasonId, string userRole);
    Task<IEnumerable<SqliteRoleMenuGroupLink>> RecreateAndLoadSqliteRoleMenuGroupLinksAsync();
    Task<IEnumerable<SqliteCalendarSeason>> RecreateAndLoadSqliteCalendarSeasonsAsync();
}
