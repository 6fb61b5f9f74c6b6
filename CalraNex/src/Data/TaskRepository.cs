/*
 * Keeps ProjectTask rows in the Task table. Each method runs Init first, which creates the table
 * on the first call made through this instance and is skipped after that. A task's ID decides
 * whether a save inserts or updates. The ID that InsertAsync returns is written back onto the
 * object.
 */
using CalraNex.Models;
using Microsoft.Data.Sqlite;

namespace CalraNex.Data;

/// <summary>
/// Project tasks in the app's SQLite file; the table is created on first use.
/// </summary>
public class TaskRepository
{
    /// <summary>
    /// The column order must match the indexes that Read uses, 0 to 3.
    /// </summary>
    private const string Columns = "SELECT ID, Title, IsCompleted, ProjectID FROM Task";
    /// <summary>
    /// Set only after the CREATE TABLE succeeds, so a failed create is tried again on the next
    /// call.
    /// </summary>
    private bool _hasBeenInitialized;

    private async Task Init()
    {
        if (_hasBeenInitialized)
            return;
        await RepositoryDb.ExecuteAsync("CREATE TABLE IF NOT EXISTS Task (ID INTEGER PRIMARY KEY AUTOINCREMENT, Title TEXT NOT NULL, IsCompleted INTEGER NOT NULL, ProjectID INTEGER NOT NULL)");
        _hasBeenInitialized = true;
    }

    /// <summary>
    /// Returns an empty list when the project has no tasks or does not exist.
    /// </summary>
    public async Task<List<ProjectTask>> ListAsync(int projectId)
    {
        await Init();
        return await RepositoryDb.QueryAsync(Columns + " WHERE ProjectID = @ProjectID", Read, ("@ProjectID", projectId));
    }

    /// <summary>
    /// Returns null when no row has this ID.
    /// </summary>
    public async Task<ProjectTask?> GetAsync(int id)
    {
        await Init();
        return (await RepositoryDb.QueryAsync(Columns + " WHERE ID = @ID", Read, ("@ID", id))).FirstOrDefault();
    }

    /// <summary>
    /// Inserts a new task (ID 0) or updates an existing one; returns its ID.
    /// </summary>
    public async Task<int> SaveItemAsync(ProjectTask item)
    {
        await Init();
        (string, object)[] values = [("@Title", item.Title), ("@IsCompleted", item.IsCompleted), ("@ProjectID", item.ProjectID), ("@ID", item.ID)];
        // Example: a new task with ID 0 is inserted and gets, say, 12, so saving the same object
        // again updates row 12. An update of an ID that has no row changes nothing and still
        // returns that ID.
        if (item.ID == 0)
            item.ID = await RepositoryDb.InsertAsync("INSERT INTO Task (Title, IsCompleted, ProjectID) VALUES (@Title, @IsCompleted, @ProjectID)", values);
        else
            await RepositoryDb.ExecuteAsync("UPDATE Task SET Title = @Title, IsCompleted = @IsCompleted, ProjectID = @ProjectID WHERE ID = @ID", values);
        return item.ID;
    }

    public async Task<int> DeleteItemAsync(ProjectTask item)
    {
        await Init();
        // Returns the number of rows deleted, 0 when the task was already gone.
        return await RepositoryDb.ExecuteAsync("DELETE FROM Task WHERE ID = @ID", ("@ID", item.ID));
    }

    public async Task ClearTableAsync()
    {
        await Init();
        await RepositoryDb.ExecuteAsync("DELETE FROM Task");
    }

    /// <summary>
    /// Microsoft.Data.Sqlite stores the bool as INTEGER 0 or 1; GetBoolean reads any non-zero value
    /// back as true.
    /// </summary>
    private static ProjectTask Read(SqliteDataReader r) => new()
    {
        ID = r.GetInt32(0), Title = r.GetString(1), IsCompleted = r.GetBoolean(2), ProjectID = r.GetInt32(3)
    };
}
