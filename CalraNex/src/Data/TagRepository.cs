using CalraNex.Models;
using Microsoft.Data.Sqlite;

namespace CalraNex.Data;

/// <summary>
/// Tags and their links to projects (ProjectsTags) in the app's SQLite file; the tables are
/// created on first use.
/// </summary>
public class TagRepository
{
    private bool _hasBeenInitialized;

    private async Task Init()
    {
        if (_hasBeenInitialized)
            return;
        await RepositoryDb.ExecuteAsync("CREATE TABLE IF NOT EXISTS Tag (ID INTEGER PRIMARY KEY AUTOINCREMENT, Title TEXT NOT NULL, Color TEXT NOT NULL); " +
            "CREATE TABLE IF NOT EXISTS ProjectsTags (ID INTEGER PRIMARY KEY AUTOINCREMENT, ProjectID INTEGER NOT NULL, TagID INTEGER NOT NULL)");
        _hasBeenInitialized = true;
    }

    public async Task<List<Tag>> ListAsync()
    {
        await Init();
        return await RepositoryDb.QueryAsync("SELECT ID, Title, Color FROM Tag", Read);
    }

    /// <summary>
    /// The tags linked to one project.
    /// </summary>
    public async Task<List<Tag>> ListAsync(int projectId)
    {
        await Init();
        return await RepositoryDb.QueryAsync(
            "SELECT t.ID, t.Title, t.Color FROM Tag t JOIN ProjectsTags pt ON pt.TagID = t.ID WHERE pt.ProjectID = @ProjectID",
            Read, ("@ProjectID", projectId));
    }

    /// <summary>
    /// Inserts a new tag (ID 0) or updates an existing one; returns its ID.
    /// </summary>
    public async Task<int> SaveItemAsync(Tag item)
    {
        await Init();
        (string, object)[] values = [("@Title", item.Title), ("@Color", item.Color), ("@ID", item.ID)];
        if (item.ID == 0)
            item.ID = await RepositoryDb.InsertAsync("INSERT INTO Tag (Title, Color) VALUES (@Title, @Color)", values);
        else
            await RepositoryDb.ExecuteAsync("UPDATE Tag SET Title = @Title, Color = @Color WHERE ID = @ID", values);
        return item.ID;
    }

    /// <summary>
    /// Saves the tag and links it to the project unless it is linked already.
    /// </summary>
    public async Task<int> SaveItemAsync(Tag item, int projectId)
    {
        await SaveItemAsync(item);
        await RepositoryDb.ExecuteAsync(
            "INSERT INTO ProjectsTags (ProjectID, TagID) SELECT @ProjectID, @TagID WHERE NOT EXISTS (SELECT 1 FROM ProjectsTags WHERE ProjectID = @ProjectID AND TagID = @TagID)",
            ("@ProjectID", projectId), ("@TagID", item.ID));
        return item.ID;
    }

    /// <summary>
    /// Deletes the tag and removes it from every project.
    /// </summary>
    public async Task<int> DeleteItemAsync(Tag item)
    {
        await Init();
        await RepositoryDb.ExecuteAsync("DELETE FROM ProjectsTags WHERE TagID = @ID", ("@ID", item.ID));
        return await RepositoryDb.ExecuteAsync("DELETE FROM Tag WHERE ID = @ID", ("@ID", item.ID));
    }

    public async Task DeleteLinksAsync(int projectId)
    {
        await Init();
        await RepositoryDb.ExecuteAsync("DELETE FROM ProjectsTags WHERE ProjectID = @ProjectID", ("@ProjectID", projectId));
    }

    public async Task ClearTablesAsync()
    {
        await Init();
        await RepositoryDb.ExecuteAsync("DELETE FROM ProjectsTags; DELETE FROM Tag");
    }

    private static Tag Read(SqliteDataReader r) => new() { ID = r.GetInt32(0), Title = r.GetString(1), Color = r.GetString(2) };
}
