/*
 * Wraps the generic CRUD service for local federation broadcasts and turns failures into boolean
 * results. Add, update and delete catch any exception, write its message to the console and return
 * false instead of throwing. Delete looks the row up through the injected DbContext and hands the
 * found entity to the CRUD service. Loading "from SQL Server" returns the local rows.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Models.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace WelvaDor.Data.Services.Sqlite;

public class SqliteFederationBroadcastService : ISqliteFederationBroadcastService
{
    private readonly SqliteDbContext _dbContext;
    private readonly SqliteCrudService<SqliteFederationBroadcast> _crudService;
    private readonly MapperService _mapperService;

    public SqliteFederationBroadcastService(SqliteDbContext dbContext, SqliteCrudService<SqliteFederationBroadcast> crudService, MapperService mapperService)
    {
        _dbContext = dbContext;
        _crudService = crudService;
        _mapperService = mapperService;
    }
    public async Task<IEnumerable<SqliteFederationBroadcast>> GetSqliteFederationBroadcastsAsync()
    {
        return await _crudService.GetAllAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Broadcasts have no server source, so the local rows are the loaded set.
    /// </summary>
    public Task<IEnumerable<SqliteFederationBroadcast>> LoadSqliteFederationBroadcastsFromSqlServerAsync()
        => GetSqliteFederationBroadcastsAsync();

    // Add a Federation Broadcast
    public async Task<bool> AddFederationBroadcastAsync(SqliteFederationBroadcast broadcast)
    {
        // Callers learn of failure only through the false result; exception details go nowhere but
        // the console.
        try
        {
            await _crudService.AddAsync(broadcast).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error adding broadcast: {ex.Message}");
            return false;
        }
    }

    // Update a Federation Broadcast
    public async Task<bool> UpdateFederationBroadcastAsync(SqliteFederationBroadcast broadcast)
    {
        try
        {
            await _crudService.UpdateAsync(broadcast).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error updating broadcast: {ex.Message}");
            return false;
        }
    }

    // Delete a Federation Broadcast by ID
    public async Task<bool> DeleteFederationBroadcastAsync(int broadcastId)
    {
        try
        {
            // This queries the injected context directly rather than the CRUD service, then
            // deletes the entity it found.
            var broadcast = await _dbContext.SqliteFederationBroadcasts
                                             .FirstOrDefaultAsync(b => b.SqliteFederationBroadcastId == broadcastId).ConfigureAwait(false);
            if (broadcast != null)
            {
                await _crudService.DeleteAsync(broadcast).ConfigureAwait(false);
                return true;
            }
            else
            {
                // An unknown id returns false just as an error does, so callers cannot tell the
                // two apart.
                return false;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error deleting broadcast: {ex.Message}");
            return false;
        }
    }
}
