/*
 * Declares an async contract whose four overloads return Sqlite affiliate admin rows. They differ
 * only in their filter arguments: none, a user email, a season id with an email, or a season id
 * alone.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_AffiliateAdminService
{
    Task<IEnumerable<SqliteAffiliateAdmin>> RecreateAndLoadSqliteAffiliateAdminsAsync();
    
    Task<IEnumerable<SqliteAffiliateAdmin>> RecreateAndLoadSqliteAffiliateAdminsAsync(string userEmail);
    /// <summary>
    /// Unlike the overloads around it, this member returns calendar-season affiliate admin rows,
    /// not affiliate admin rows.
    /// </summary>
    Task<IEnumerable<SqliteCalendarSeasonAffiliateAdmin>> RecreateAndLoadSqliteCalendarSeasonAffiliateAdminsAsync();
    Task<IEnumerable<SqliteAffiliateAdmin>> RecreateAndLoadSqliteAffiliateAdminsAsync(int calendarSeasonId, string userEmail);
    Task<IEnumerable<SqliteAffiliateAdmin>> RecreateAndLoadSqliteAffiliateAdminsAsync(int calendarSeasonId);
}
