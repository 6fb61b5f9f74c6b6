using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.SqlServer;

/// <summary>
/// Reads the server's database update records, whose newest entry tells the app whether its local
/// copy is out of date.
/// </summary>
public class SqlServerDatabaseUpdateService : SqlServerApiServiceBase, ISqlServerDatabaseUpdateService
{
    private readonly MapperService _mapper;

    public SqlServerDatabaseUpdateService(HttpClient http, IConfiguration config, MapperService mapper) : base(http, config)
    {
        _mapper = mapper;
    }

    /// <summary>
    /// The newest record by SqlServerDatabaseUpdatedDateTime, or null when there is none.
    /// </summary>
    public async Task<SqlServerDatabaseUpdate> GetSqlServerDatabaseUpdateAsync() =>
        (await GetSqlServerDatabaseUpdatesFromApiAsync().ConfigureAwait(false))
            .OrderByDescending(u => u.SqlServerDatabaseUpdatedDateTime).FirstOrDefault();

    public Task<HttpResponseMessage> SendSqlServerDatabaseUpdateToSqliteRequestAsync(SqlServerDatabaseUpdate data) =>
        _http.PostAsJsonAsync($"{_baseUrl}/DatabaseUpdate/UpsertDatabaseUpdate", data, JsonOptions);

    public Task<IEnumerable<SqlServerDatabaseUpdate>> GetSqlServerDatabaseUpdatesFromApiAsync() =>
        GetListAsync<SqlServerDatabaseUpdate>("DatabaseUpdate/GetDatabaseUpdates");

    public async Task<IEnumerable<SqliteDatabaseUpdate>> LoadSqliteDatabaseUpdatesFromSqlServerAsync() =>
        (await GetSqlServerDatabaseUpdatesFromApiAsync().ConfigureAwait(false)).Select(_mapper.MapSqlToSqliteDatabaseUpdate).ToList();
}
