using CalraNex.Models;
using Microsoft.Data.Sqlite;

namespace CalraNex.Data;

/// <summary>
/// Project categories in the app's SQLite file; the table is created on first use.
/// </summary>
public class CategoryRepository
{
    private bool _hasBeenInitialized;

    private async Task Init()
    {
        if (_hasBeenInitialized)
            return;
        await RepositoryDb.ExecuteAsync("CREATE TABLE IF NOT EXISTS Category (ID INTEGER PRIMARY KEY AUTOINCREMENT, Title TEXT NOT NULL, Color TEXT NOT NULL)");
        _hasBeenInitialized = true;
    }

    public async Task<List<Category>> ListAsync()
    {
        await Init();
        return await RepositoryDb.QueryAsync("SELECT ID, Title, Color FROM Category", Read);
    }

    /// <summary>
    /// Inserts a new category (ID 0) or updates an existing one; returns its ID.
    /// </summary>
    public async Task<int> SaveItemAsync(Category item)
    {
        await Init();
        (string, object)[] values = [("@Title", item.Title), ("@Color", item.Color), ("@ID", item.ID)];
        if (item.ID == 0)
            item.ID = await RepositoryDb.InsertAsync("INSERT INTO Category (Title, Color) VALUES (@Title, @Color)", values);
        else
            await RepositoryDb.ExecuteAsync("UPDATE Category SET Title = @Title, Color = @Color WHERE ID = @ID", values);
        return item.ID;
    }

    public async Task ClearTableAsync()
    {
        await Init();
        await RepositoryDb.ExecuteAsync("DELETE FROM Category");
    }

    private static Category Read(SqliteDataReader r) => new() { ID = r.GetInt32(0), Title = r.GetString(1), Color = r.GetString(2) };
}
