using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.Interfaces;

namespace WelvaDor.Data.Services.SqlServer;

/// <summary>
/// Reads members from the API; an email is valid when the server knows a member with it.
/// </summary>
public class SqlServerMemberService : SqlServerApiServiceBase, ISqlServerMemberService
{
    public SqlServerMemberService(HttpClient http, IConfiguration config) : base(http, config) { }

    public Task<IEnumerable<SqlServerMember>> GetSqlServerMembersFromApiAsync() =>
        GetListAsync<SqlServerMember>("Member/GetMembers");

    public async Task<SqlServerMember> GetMemberByEmailFromApiAsync(string email) =>
        (await GetListAsync<SqlServerMember>($"Member/GetMembers?email={Uri.EscapeDataString(email ?? string.Empty)}").ConfigureAwait(false)).FirstOrDefault();

    public async Task<bool> CheckSqlServerValidEmailAsync(string email) =>
        !string.IsNullOrWhiteSpace(email) && await GetMemberByEmailFromApiAsync(email).ConfigureAwait(false) != null;

    // The email goes to the server as a query-string filter, as in CheckSqlServerValidEmailAsync.
    public Task<bool> CheckSqlServerValidEmailQueryAsync(string email) => CheckSqlServerValidEmailAsync(email);
}
