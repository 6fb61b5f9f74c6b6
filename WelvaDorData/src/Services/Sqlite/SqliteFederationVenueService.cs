/*
 * Stores federation venues in local SQLite through the generic CRUD service and loads them from
 * the SQL Server venue service. A load fetches the server rows and passes them, with a mapping
 * delegate, to the CRUD sync routine. Add, update and delete catch every exception, write its
 * message to the console and return false, so callers get only a success flag.
 */
using System.Collections.Generic;
using WelvaDor.Data.Context;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using WelvaDor.Data.Interfaces;

namespace WelvaDor.Data.Services.Sqlite;

public class SqliteFederationVenueService : ISqliteFederationVenueService
{
    private readonly SqliteDbContext _dbContext;
    private readonly SqliteCrudService<SqliteFederationVenue> _crudService;
    private readonly ISqlServerFederationVenueService _sqlServerFederationVenueService;
    private readonly MapperService _mapperService;
 
    public SqliteFederationVenueService(SqliteDbContext dbContext,
                                        SqliteCrudService<SqliteFederationVenue> crudService,
                                        ISqlServerFederationVenueService sqlServerFederationVenueService,
                                        MapperService mapperService)
    {
        _dbContext = dbContext;
        _crudService = crudService;
       _mapperService = mapperService;
       _sqlServerFederationVenueService = sqlServerFederationVenueService;
    }

    public async Task<IEnumerable<SqliteFederationVenue>?> GetSqliteFederationVenuesAsync()
    {
        // The CRUD service's result is passed through unchanged.
        var sqliteViewModels = await _crudService.GetAllAsync().ConfigureAwait(false);
        return sqliteViewModels;
    }

    public async Task<IEnumerable<SqliteFederationVenue>?> LoadSqliteFederationVenuesFromSqlServerAsync()
    {
        var sqlServerViewModels = await _sqlServerFederationVenueService.GetSqlServerFederationVenuesFromApiAsync();
        // The mapping delegate turns each server view into a SqliteFederationVenue before the sync
        // writes it.
        var mapped =  await _crudService.SyncSqliteFromSqlServerAsync(sqlServerViewModels, _mapperService.MapSqlToSqliteFederationVenue).ConfigureAwait(false);
        return mapped;
    }

    /// <summary>
    /// Venue writes report success as a bool instead of throwing, as the broadcast service does.
    /// </summary>
    public async Task<bool> AddFederationVenueAsync(SqliteFederationVenue venue)
    {
        try
        {
            await _crudService.AddAsync(venue).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex)
        {
            // Only the message is written out and the stack trace is dropped; the caller sees just
            // false.
            Console.WriteLine($"Error adding venue: {ex.Message}");
            return false;
        }
    }

    public async Task<bool> UpdateFederationVenueAsync(SqliteFederationVenue venue)
    {
        try
        {
            await _crudService.UpdateAsync(venue).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error updating venue: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// The venue is looked up first because the CRUD delete takes the entity rather than an id.
    /// </summary>
    public async Task<bool> DeleteFederationVenueAsync(int venueId)
    {
        try
        {
            var venue = await _crudService.GetByIdAsync(venueId).ConfigureAwait(false);
            // False here means the id was not found, the same result as a failed delete, so
            // callers cannot tell the two apart.
            if (venue == null) return false;
            await _crudService.DeleteAsync(venue).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error deleting venue: {ex.Message}");
            return false;
        }
    }
}
