using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.SqlServer;

/// <summary>
/// Records on the server that this device loaded a database update.
/// </summary>
public class SqlServerLocalToRemoteDatabaseLoadService : SqlServerApiServiceBase, ISqlServerLocalToRemoteDatabaseLoadService
{
    public SqlServerLocalToRemoteDatabaseLoadService(HttpClient http, IConfiguration config) : base(http, config) { }

    /// <summary>
    /// The record is posted unchanged as the body. Nothing here fills in any field, so the caller
    /// must.
    /// </summary>
    public Task<bool> AddSqlServerLocalToRemoteDatabaseLoadAsync(SqlServerLocalToRemoteDatabaseLoad sqlServerLocal) =>
        SendAsync(HttpMethod.Post, "LocalToRemoteDatabaseLoad/AddLocalToRemoteDatabaseLoad", sqlServerLocal);
}
