/*
 * Declares four overloads that read SqlServer affiliate admin rows, filtered by nothing, an email,
 * a season with an email, or a season alone. It also declares bool-returning add and delete
 * operations.
 */
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.SqlServer.Interface;

public interface ISqlServerAffiliateAdminService
{
    Task<IEnumerable<SqlServerAffiliateAdmin>>
        GetSqlServerAffiliateAdminsFromApiAsync();

    Task<IEnumerable<SqlServerAffiliateAdmin>>
        GetSqlServerAffiliateAdminsFromApiAsync(string userEmail);

    Task<IEnumerable<SqlServerAffiliateAdmin>>
        GetSqlServerAffiliateAdminsFromApiAsync(int calendarSeasonId,
            string userEmail);
	
    Task<IEnumerable<SqlServerAffiliateAdmin>>
        GetSqlServerAffiliateAdminsFromApiAsync(int calendarSeasonId);
        
    Task<bool> AddSqlServerAffiliateAdminAsync(SqlServerAffiliateAdmin admin);
    /// <summary>
    /// The delete key is the affiliate id, the member V1 id and the season id taken together,
    /// matching the Sqlite-side delete.
    /// </summary>
    Task<bool> DeleteAsync(int associationFederationAffiliateId, int affiliateMemberV1Id, int calendarSeasonId);
}
