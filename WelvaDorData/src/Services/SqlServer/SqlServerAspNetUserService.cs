using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.SqlServer;

public class SqlServerAspNetUserService : SqlServerApiServiceBase, ISqlServerAspNetUserService
{
    public SqlServerAspNetUserService(HttpClient http, IConfiguration config) : base(http, config) { }

    /// <summary>
    /// Takes the first user the API returns for the member. When none comes back, the result is
    /// null.
    /// </summary>
    public async Task<SqlServerAspNetUserView> GetAspNetUserByMemberIdAsync(int memberId) =>
        (await GetListAsync<SqlServerAspNetUserView>($"AspNetUser/GetAspNetUsers?memberId={memberId}").ConfigureAwait(false)).FirstOrDefault();

    /// <summary>
    /// There is no filter, so every user the API returns is read at once.
    /// </summary>
    public Task<IEnumerable<SqlServerAspNetUserView>> GetSqlServerAspNetUsersFromApiAsync() =>
        GetListAsync<SqlServerAspNetUserView>("AspNetUser/GetAspNetUsers");
}
