/*
 * Keeps a local SQLite log of which entity types have changed and whether each change has reached
 * SQL Server. AddAsync reuses an existing row whose entity name matches case-insensitively, or
 * inserts a new one, and in both cases leaves it stamped with the current time and flagged as not
 * synced. UpdateAsync and MarkAsSyncedByEntityTypeAsync later flip that flag to synced. All reads
 * and writes go through the injected generic CRUD service.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using Microsoft.Data.Sqlite;

namespace WelvaDor.Data.Services.Sqlite;

public class SqliteEntityUpdateService : ISqliteEntityUpdateService
{
    private SqliteCrudService<SqliteEntityUpdate> _crudEntityUpdateService { get; }
    public SqliteEntityUpdateService(SqliteCrudService<SqliteEntityUpdate> crudEntityUpdateService)
    {
        _crudEntityUpdateService = crudEntityUpdateService;
    }

    public async Task<IEnumerable<SqliteEntityUpdate>> GetSqliteEntityUpdatesAsync()
    {
       return await _crudEntityUpdateService.GetAllAsync().ConfigureAwait(false);
    }

    public async Task AddAsync(SqliteEntityUpdate sqliteEntityUpdate)
    {
        var updates = (await _crudEntityUpdateService.GetAllAsync().ConfigureAwait(false)).ToList();
        // The match ignores case, so "Orders" and "orders" share one row; if several rows match,
        // only the first is touched.
        var existing = updates.FirstOrDefault(u => string.Equals(u.EntityUpdated, sqliteEntityUpdate.EntityUpdated, StringComparison.OrdinalIgnoreCase));

        if (existing != null)
        {
            // Restamping and clearing the flag puts an already-synced row back into the pending
            // state.
            existing.EntityUpdateDateTime = DateTime.Now;
            existing.IsSyncToSqlServerSuccess = false;
            await _crudEntityUpdateService.UpdateAsync(existing).ConfigureAwait(false);
            // The caller's row now names the stored one, so its later UpdateAsync marks that row.
            sqliteEntityUpdate.SqliteEntityUpdateId = existing.SqliteEntityUpdateId;
        }
        else
        {
            sqliteEntityUpdate.EntityUpdateDateTime = DateTime.Now;
            sqliteEntityUpdate.IsSyncToSqlServerSuccess = false;
            await _crudEntityUpdateService.AddAsync(sqliteEntityUpdate).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Apart from saving, this always restamps the row and marks it as synced, so it records a
    /// successful push rather than saving other edits.
    /// </summary>
    public async Task UpdateAsync(SqliteEntityUpdate sqliteEntityUpdate)
    {
        sqliteEntityUpdate.EntityUpdateDateTime = DateTime.Now;
        sqliteEntityUpdate.IsSyncToSqlServerSuccess = true;
        await _crudEntityUpdateService.UpdateAsync(sqliteEntityUpdate).ConfigureAwait(false) ;
    }

    public async Task DeleteAsync(int entityUpdateId)
    {
        // An unknown id is a silent no-op.
        var existing = await _crudEntityUpdateService.GetByIdAsync(entityUpdateId).ConfigureAwait(false);
        if (existing != null)
        {
            await _crudEntityUpdateService.DeleteAsync(existing).ConfigureAwait(false) ;
        }
    }

    public async Task DeleteAllAsync()
    {
        await _crudEntityUpdateService.DeleteAllAsync().ConfigureAwait(false);
    }

    public async Task MarkAsSyncedByEntityTypeAsync(string entityType)
    {
        // Only the first pending row for the type is marked; if none is pending, nothing is
        // written.
        var update = (await _crudEntityUpdateService.GetAllAsync().ConfigureAwait(false))
            .FirstOrDefault(u => string.Equals(u.EntityUpdated, entityType, StringComparison.OrdinalIgnoreCase) && u.IsSyncToSqlServerSuccess != true);

        if (update != null)
        {
            await UpdateAsync(update).ConfigureAwait(false);
        }
    }

}
