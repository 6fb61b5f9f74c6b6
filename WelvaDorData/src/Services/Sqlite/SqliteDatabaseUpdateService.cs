/*
 * Keeps a local SQLite log of database update markers that come from SQL Server, reading and
 * writing them through a generic CRUD service and a mapper.
 * LoadSqliteDatabaseUpdatesFromSqlServerAsync pulls the remote markers from the API and syncs the
 * local table to them. Each marker carries SqlServerDatabaseUpdatedId, a local timestamp and an
 * IsSuccess flag: AddSqliteDatabaseUpdateOnSqlServerAsync records an attempt as not successful,
 * and UpdateSqliteDatabaseUpdateOnSqlServerAsync stamps a marker as successful. The "latest"
 * queries order by the local timestamp, not by the remote identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SqliteDatabaseUpdateService : ISqliteDatabaseUpdateService
    {
        private readonly SqliteCrudService<SqliteDatabaseUpdate> _crudService;
        private readonly MapperService _mapper;
        private readonly ISqlServerDatabaseUpdateService _sqlServerDatabaseUpdateService;

        public SqliteDatabaseUpdateService(ISqlServerDatabaseUpdateService sqlServerDatabaseUpdateService, SqliteCrudService<SqliteDatabaseUpdate> crudService, MapperService mapperService)
        {
            _crudService = crudService;
            _mapper = mapperService;
            _sqlServerDatabaseUpdateService = sqlServerDatabaseUpdateService;
        }

        /// <summary>
        /// Fetches the remote markers, then passes them with a mapping delegate to
        /// SyncSqliteFromSqlServerAsync, whose result is returned as the local set.
        /// </summary>
        public async Task<IEnumerable<SqliteDatabaseUpdate>> LoadSqliteDatabaseUpdatesFromSqlServerAsync()
        {
            var sqlServerUpdates = await _sqlServerDatabaseUpdateService.GetSqlServerDatabaseUpdatesFromApiAsync().ConfigureAwait(false);
            var sqliteUpdates = sqlServerUpdates.Select(s => _mapper.MapSqlToSqliteDatabaseUpdate(s)).ToList();
            return await _crudService.SyncSqliteFromSqlServerAsync(sqlServerUpdates, s => _mapper.MapSqlToSqliteDatabaseUpdate(s)).ConfigureAwait(false);
        }

        public async Task<IEnumerable<SqliteDatabaseUpdate>> GetSqliteDatabaseUpdatesAsync()
            => await _crudService.GetAllAsync().ConfigureAwait(false);

        /// <summary>
        /// The latest local entry, as GetSqliteLastDatabaseUpdateAsync.
        /// </summary>
        public Task<SqliteDatabaseUpdate> GetSqliteDatabaseUpdateAsync() => GetSqliteLastDatabaseUpdateAsync();

        /// <summary>
        /// Builds a not-successful response carrying the remote id and time, then looks up a local
        /// entry: no entry gives null, an entry with the same remote id is returned as stored, and
        /// a different id yields the fresh response; for example remote id 12 against a local entry
        /// with id 12 returns that local entry.
        /// </summary>
        public async Task<SqliteDatabaseUpdate> CheckSqliteDatabaseUpdateAsync(SqlServerDatabaseUpdate sqlServerDatabaseUpdate)
        {
            var sqliteDatabaseUpdateResponse = new SqliteDatabaseUpdate()
            {
                IsSuccess = false,
                SqlServerDatabaseUpdatedId = sqlServerDatabaseUpdate.SqlServerDatabaseUpdatedId,
                SqlServerDatabaseUpdatedDateTime = sqlServerDatabaseUpdate.SqlServerDatabaseUpdatedDateTime
            };
            var sqliteLastUpdate = await GetSqliteLastDatabaseUpdateEntryAsync(sqlServerDatabaseUpdate).ConfigureAwait(false);
            if (sqliteLastUpdate is null) return null;
            if (sqliteLastUpdate?.SqlServerDatabaseUpdatedId == sqlServerDatabaseUpdate.SqlServerDatabaseUpdatedId) return sqliteLastUpdate;
            return sqliteDatabaseUpdateResponse;
        }

        /// <summary>
        /// Waits synchronously on GetAllAsync and wraps the newest row by local timestamp in an
        /// already completed task; an empty table gives null.
        /// </summary>
        public Task<SqliteDatabaseUpdate> GetSqliteLastDatabaseUpdateOnSqlServerAsync()
        {
            return Task.FromResult(_crudService.GetAllAsync().Result.OrderByDescending(x => x.SqliteDatabaseUpdatedDateTime).FirstOrDefault());
        }

        /// <summary>
        /// Newest row by local timestamp, or null when the table is empty or when the read throws,
        /// since every exception is swallowed here.
        /// </summary>
        public async Task<SqliteDatabaseUpdate> GetSqliteLastDatabaseUpdateAsync()
        {
            try
            {
                return (await _crudService.GetAllAsync().ConfigureAwait(false)).OrderByDescending(x => x.SqliteDatabaseUpdatedDateTime).FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A row qualifies only if IsSuccess is true (null counts as false) and its timestamp was
        /// set, so a newer failed attempt is passed over in favour of an older success.
        /// </summary>
        public async Task<SqliteDatabaseUpdate> GetSqliteLastSuccessfullDatabaseUpdateAsync()
        {
            try
            {
                return (await _crudService.GetAllAsync().ConfigureAwait(false))
                    .Where(x => x.IsSuccess.GetValueOrDefault() && x.SqliteDatabaseUpdatedDateTime != default)
                    .OrderByDescending(x => x.SqliteDatabaseUpdatedDateTime)
                    .FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<SqliteDatabaseUpdate> AddSqliteDatabaseUpdateAsync(SqlServerDatabaseUpdate sqlServerDatabaseUpdateResponse)
        {
            return null;
        }

        /// <summary>
        /// Stamps UTC now and marks success before saving; UpdateAsync receives the object as
        /// given, so it must be a row already stored.
        /// </summary>
        public async Task UpdateSqliteDatabaseUpdateOnSqlServerAsync(SqliteDatabaseUpdate lastSqlServerUpdate)
        {
            lastSqlServerUpdate.SqliteDatabaseUpdatedDateTime = DateTime.UtcNow;
            lastSqlServerUpdate.IsSuccess = true;
            await _crudService.UpdateAsync(lastSqlServerUpdate).ConfigureAwait(false);
        }

        /// <summary>
        /// Upserts by SqlServerDatabaseUpdatedId: the incoming marker is stamped with UTC now and
        /// IsSuccess false, then a stored row with the same remote id takes that time and flag, or
        /// the incoming object itself is added when none exists.
        /// </summary>
        public async Task AddSqliteDatabaseUpdateOnSqlServerAsync(SqliteDatabaseUpdate lastSqlServerUpdate)
        {
            lastSqlServerUpdate.SqliteDatabaseUpdatedDateTime = DateTime.UtcNow;
            lastSqlServerUpdate.IsSuccess = false;
            // If several rows share the remote id, only the first one found is changed.
            var localUpdate = (await _crudService.GetAllAsync().ConfigureAwait(false)).FirstOrDefault(x => x.SqlServerDatabaseUpdatedId == lastSqlServerUpdate.SqlServerDatabaseUpdatedId);
            if (localUpdate is not null)
            {
                localUpdate.SqliteDatabaseUpdatedDateTime = lastSqlServerUpdate.SqliteDatabaseUpdatedDateTime;
                localUpdate.IsSuccess = false;
                await _crudService.UpdateAsync(localUpdate).ConfigureAwait(false);
            }
            else
            {
                await _crudService.AddAsync(lastSqlServerUpdate).ConfigureAwait(false);
            }
        }

        private async Task<SqliteDatabaseUpdate> GetSqliteLastDatabaseUpdateEntryAsync(SqlServerDatabaseUpdate sqlServerDatabaseUpdateResponse) { return null; }
    }
}
