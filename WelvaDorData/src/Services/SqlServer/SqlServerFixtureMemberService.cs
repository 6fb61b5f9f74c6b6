using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.SqlServer;

public class SqlServerFixtureMemberService : SqlServerApiServiceBase, ISqlServerFixtureMemberService
{
    public SqlServerFixtureMemberService(HttpClient http, IConfiguration config) : base(http, config) { }

    /// <summary>
    /// Reads all fixture members of one season in a single call.
    /// </summary>
    public Task<IEnumerable<SqlServerFixtureMemberView>> GetSqlServerFixtureMembersFromApiAsync(int calendarSeasonId) =>
        GetListAsync<SqlServerFixtureMemberView>($"FixtureMember/GetFixtureMembers?calendarSeasonId={calendarSeasonId}");

    /// <summary>
    /// The sequence is enumerated once into a list before sending.
    /// </summary>
    public Task<bool> UpsertSqlServerFixtureMembersAsync(IEnumerable<SqlServerFixtureMemberView> fixtureMembers) =>
        SendAsync(HttpMethod.Post, "FixtureMember/UpsertFixtureMembers", fixtureMembers.ToList());
}
