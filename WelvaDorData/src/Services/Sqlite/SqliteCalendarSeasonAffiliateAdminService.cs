/*
 * Syncs calendar-season affiliate admin rows from the server API into local SQLite, either for one
 * season or with the API call that takes no season id. It answers local queries by season, by
 * season and affiliate, or by season and member. Each query loads the whole local table through
 * the CRUD service and filters it in memory.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.Sqlite;

public class SqliteCalendarSeasonAffiliateAdminService : ISqliteCalendarSeasonAffiliateAdminService
{
    private readonly SqlServerCalendarSeasonAffiliateAdminService _sqlServerCalendarSeasonAffiliateAdminService;
    private readonly SqliteCrudService<SqliteCalendarSeasonAffiliateAdmin> _crudService;
    private readonly MapperService _mapperService;

    public SqliteCalendarSeasonAffiliateAdminService(
        SqlServerCalendarSeasonAffiliateAdminService sqlServerCalendarSeasonAffiliateAdminService,
        SqliteCrudService<SqliteCalendarSeasonAffiliateAdmin> crudService,
        MapperService mapperService)
    {
        _sqlServerCalendarSeasonAffiliateAdminService = sqlServerCalendarSeasonAffiliateAdminService;
        _crudService = crudService;
        _mapperService = mapperService;
    }

    /// <summary>
    /// Fetches the given season's rows from the API and reconciles the local table against them.
    /// </summary>
    public async Task<IEnumerable<SqliteCalendarSeasonAffiliateAdmin>> LoadSqliteCalendarSeasonAffiliateAdminsFromSqlServerAsync(int calendarSeasonId, string userRole)
    {
        IEnumerable<SqlServerCalendarSeasonAffiliateAdmin> sqlServerCalendarSeasonAffiliateAdmins =
            await _sqlServerCalendarSeasonAffiliateAdminService.GetSqlServerCalendarSeasonAffiliateAdminsFromApiAsync(calendarSeasonId).ConfigureAwait(false);
        foreach (var adminView in sqlServerCalendarSeasonAffiliateAdmins.Select(s => _mapperService.MapSqlToSqliteCalendarSeasonAffiliateAdmin(s)).ToList())
        {
            if (adminView.RowVersion == null)
            {
                adminView.RowVersion = Array.Empty<byte>();
            }
        }
        // The mapper converts each server row as the CRUD service syncs, and the synced local rows
        // are returned.
        return await _crudService.SyncSqliteFromSqlServerAsync(
            sqlServerCalendarSeasonAffiliateAdmins,
            s => _mapperService.MapSqlToSqliteCalendarSeasonAffiliateAdmin(s)).ConfigureAwait(false);
    }

    public async Task<IEnumerable<SqliteCalendarSeasonAffiliateAdmin>> LoadSqliteCalendarSeasonAffiliateAdminsFromSqlServerAsync()
    {
        // Same flow as the season overload, but with the API call that takes no season id.
        IEnumerable<SqlServerCalendarSeasonAffiliateAdmin> sqlServerCalendarSeasonAffiliateAdmins =
            await _sqlServerCalendarSeasonAffiliateAdminService.GetSqlServerCalendarSeasonAffiliateAdminsFromApiAsync().ConfigureAwait(false);
        foreach (var adminView in sqlServerCalendarSeasonAffiliateAdmins.Select(s => _mapperService.MapSqlToSqliteCalendarSeasonAffiliateAdmin(s)).ToList())
        {
            if (adminView.RowVersion == null)
            {
                adminView.RowVersion = Array.Empty<byte>();
            }
        }
        return await _crudService.SyncSqliteFromSqlServerAsync(
            sqlServerCalendarSeasonAffiliateAdmins,
            s => _mapperService.MapSqlToSqliteCalendarSeasonAffiliateAdmin(s)).ConfigureAwait(false);
    }

    /// <summary>
    /// All rows are read and then filtered in memory, so the cost grows with the whole table. The
    /// Where is deferred and runs when the caller enumerates the result. For season 3, only rows
    /// with CalendarSeasonId 3 are kept.
    /// </summary>
    public async Task<IEnumerable<SqliteCalendarSeasonAffiliateAdmin>> GetSqliteCalendarSeasonAffiliateAdminsAsync(int calendarSeasonId)
    {
        return (await _crudService.GetAllAsync())
            .Where(a => a.CalendarSeasonId == calendarSeasonId);
    }

    /// <summary>
    /// Both ids must match. With season 3 and affiliate 7, a row for season 3 and affiliate 8 is
    /// dropped.
    /// </summary>
    public async Task<IEnumerable<SqliteCalendarSeasonAffiliateAdmin>> GetSqliteCalendarSeasonAffiliateAdminsAsync(int calendarSeasonId, int associationFederationAffiliateId)
    {
        return (await _crudService.GetAllAsync())
            .Where(a => a.CalendarSeasonId == calendarSeasonId && a.AssociationFederationAffiliateId == associationFederationAffiliateId);
    }

    /// <summary>
    /// Filters by member instead of affiliate. Season 3 and member 12 keep only the rows that carry
    /// both values.
    /// </summary>
    public async Task<IEnumerable<SqliteCalendarSeasonAffiliateAdmin>> GetSqliteCalendarSeasonAffiliateAdminsByAffiliateAdminAsync(int calendarSeasonId, int memberId)
    {
        return (await _crudService.GetAllAsync())
            .Where(a => a.CalendarSeasonId == calendarSeasonId && a.MemberId == memberId);
    }
}
