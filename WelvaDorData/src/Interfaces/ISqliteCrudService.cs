/*
 * Generic contract, constrained to reference types, covering reads, writes, table drop and create,
 * and database file recreation for T. Its sync methods are generic over separate SqlServer and
 * Sqlite types and take a mapping function, so T need not be the type they return.
 */
using System.Collections.ObjectModel;
using WelvaDor.Data.Services.ForSyncing;

namespace WelvaDor.Data.Services.Sqlite.Interface;

public interface ISqliteCrudService<T> where T : class
{
    Task<List<T>> GetAllAsync();
    Task<ObservableCollection<T>> GetAllObservableAsync(int count);
    Task<T?> GetByIdAsync(object id);
    Task AddAsync(T entity);
    Task UpdateAsync(T entity);
    Task DeleteAsync(T entity);
    Task DeleteAllAsync();
    Task EnsureDatabaseCreatedAsync();
    Task DropAndRecreateTableCreatedAsync<TTable>() where TTable : class;
    Task RecreateDatabaseFileAsync();
    /// <summary>
    /// TSqlServer is unconstrained, so value types may be passed; only TSqlite must be a class.
    /// </summary>
    Task<IEnumerable<TSqlite>> SyncSqliteFromSqlServerAsync<TSqlServer, TSqlite>(IEnumerable<TSqlServer> sqlServerRecords, Func<TSqlServer, TSqlite> mapFunc)
        where TSqlite : class;
    Task CreateTableFromModelAsync<TTable>() where TTable : class;
    Task DropTableIfExistsAsync<TTable>() where TTable : class;

    Task<IEnumerable<TSqlite>> RecreateAndSyncSqliteFromSqlServerAsync<TSqlServer, TSqlite>(
              IEnumerable<TSqlServer> sqlServerRecords,
              Func<TSqlServer, TSqlite> mapFunc)
              where TSqlite : class;
}
