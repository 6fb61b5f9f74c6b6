/*
 * Each public method opens its own connection, has CommandAsync open it and bind the parameters,
 * runs one command and lets `await using` dispose the connection before returning. No connection
 * or transaction is carried from one call to the next. A repository method that makes several
 * calls therefore commits each statement on its own: if a later statement fails, the earlier ones
 * stay written.
 */
using Microsoft.Data.Sqlite;

namespace CalraNex.Data;

/// <summary>
/// Runs parameterised statements against the SQLite file named by <see cref="Constants"/>,
/// one connection per call, for the repositories of this folder.
/// </summary>
internal static class RepositoryDb
{
    private static async Task<SqliteCommand> CommandAsync(SqliteConnection connection, string sql, (string Name, object Value)[] parameters)
    {
        // The connection is opened here, not by the callers; they only create it and dispose it
        // through `await using`.
        await connection.OpenAsync();
        var command = connection.CreateCommand();
        command.CommandText = sql;
        // Parameters are bound by name, so one array can carry names the SQL does not use, as the
        // repositories' insert statements do with @ID.
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value);
        return command;
    }

    public static async Task<int> ExecuteAsync(string sql, params (string Name, object Value)[] parameters)
    {
        await using var connection = new SqliteConnection(Constants.DatabasePath);
        var command = await CommandAsync(connection, sql, parameters);
        return await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Runs an INSERT and returns the new row's id.
    /// </summary>
    public static async Task<int> InsertAsync(string sql, params (string Name, object Value)[] parameters)
    {
        await using var connection = new SqliteConnection(Constants.DatabasePath);
        // The SELECT runs on the same connection right after the insert, so last_insert_rowid()
        // yields this insert's row; Convert.ToInt32 turns SQLite's 64-bit rowid into an int and
        // throws OverflowException past int.MaxValue.
        var command = await CommandAsync(connection, sql + "; SELECT last_insert_rowid();", parameters);
        return Convert.ToInt32(await command.ExecuteScalarAsync());
    }

    public static async Task<List<T>> QueryAsync<T>(string sql, Func<SqliteDataReader, T> read, params (string Name, object Value)[] parameters)
    {
        await using var connection = new SqliteConnection(Constants.DatabasePath);
        var command = await CommandAsync(connection, sql, parameters);
        var items = new List<T>();
        // Declared after the connection, the reader is disposed first; the connection is disposed
        // last, after every row has been read through `read`.
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
            items.Add(read(reader));
        return items;
    }
}
