/*
 * Declares two overloads that return SqlServer affiliate admin member view rows: one unfiltered,
 * and one for a calendar season id and a user email.
 */
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.SqlServer.Interface;

public interface ISqlServerAffiliateAdminMemberService
{
    Task<IEnumerable<SqlServerAffiliateAdminMemberView>>
        GetSqlServerAffiliateAdminMembersFromApiAsync();

    Task<IEnumerable<SqlServerAffiliateAdminMemberView>>
        GetSqlServerAffiliateAdminMembersFromApiAsync(int calendarSeasonId,
            string userEmail);
}
