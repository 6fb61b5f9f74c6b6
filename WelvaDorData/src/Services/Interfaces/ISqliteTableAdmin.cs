namespace WelvaDor.Data.Services.Interfaces;

/// <summary>
/// Contract for creating, recreating and dropping Sqlite tables by model type.
/// </summary>
public interface ISqliteTableAdmin
{
    /// <summary>
    /// Recreates the table, so existing rows are lost.
    /// </summary>
    Task RecreateTableAsync<T>();
    /// <summary>
    /// Leaves an existing table and its rows unchanged.
    /// </summary>
    Task CreateTableIfNotExistsAsync<T>();

    /// <summary>
    /// Creates a new table in the database for the given type.
    /// Use this method when you want to create a new, empty table.
    /// NOTE: This method does not delete existing tables. If a table with the same name already exists, no changes will be made. No data will be added.
    /// </summary>
    /// <typeparam name="T">The type for which to create the table.</typeparam>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task CreateTableAsync<T>();

    /// <summary>
    /// Drops the table for the given type from the database.
    /// Use this method when you want to remove a table but keep the database structure.
    /// </summary>
    /// <typeparam name="T">The type for which to drop the table.</typeparam>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task DropTableAsync<T>();
}
