using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.SqlServer;

/// <summary>
/// Reads current-season members from one API resource, narrowed by query-string filters.
/// </summary>
public class SqlServerCurrentSeasonMemberService : SqlServerApiServiceBase, ISqlServerCurrentSeasonMemberService
{
    private const string Resource = "Member/GetCurrentSeasonMembers";

    public SqlServerCurrentSeasonMemberService(HttpClient http, IConfiguration config) : base(http, config) { }

    /// <summary>
    /// A null email or role is sent as an empty value. Escaping keeps characters such as '@' or
    /// '&amp;' from breaking the query.
    /// </summary>
    public Task<IEnumerable<SqlServerCurrentSeasonMember>> GetSqlServerMembersFromApiAsync(int calendarSeasonId, string userEmail, string userRole) =>
        GetListAsync<SqlServerCurrentSeasonMember>($"{Resource}?calendarSeasonId={calendarSeasonId}&userEmail={Uri.EscapeDataString(userEmail ?? string.Empty)}&userRole={Uri.EscapeDataString(userRole ?? string.Empty)}");

    public Task<IEnumerable<SqlServerCurrentSeasonMember>> GetSqlServerCurrentSeasonMembersFromApiAsync() =>
        GetListAsync<SqlServerCurrentSeasonMember>(Resource);

    /// <summary>
    /// Returns the first match for the email, or null when none comes back.
    /// </summary>
    public async Task<SqlServerCurrentSeasonMember> GetSqlServerMemberFromApiAsync(string email) =>
        (await GetListAsync<SqlServerCurrentSeasonMember>($"{Resource}?email={Uri.EscapeDataString(email ?? string.Empty)}").ConfigureAwait(false)).FirstOrDefault();

    /// <summary>
    /// Each id becomes its own parameter: ids 4 and 9 give
    /// "?calendarSeasonId=3&amp;associationFederationAffiliateId=4&amp;associationFederationAffiliateId=9".
    /// A null season leaves the value empty.
    /// </summary>
    public Task<IEnumerable<SqlServerCurrentSeasonMember>> GetCurrentSeasonMemberByAffiliateAdminsAsync(IEnumerable<int> associationFederationAffiliateIds, int? calendarSeasonId = 3) =>
        GetListAsync<SqlServerCurrentSeasonMember>($"{Resource}?calendarSeasonId={calendarSeasonId}" +
            string.Concat(associationFederationAffiliateIds.Select(id => $"&associationFederationAffiliateId={id}")));
}
