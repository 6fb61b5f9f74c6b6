using CalraNex.Models;
using Microsoft.Data.Sqlite;

namespace CalraNex.Data;

/// <summary>
/// Projects in the app's SQLite file; the table is created on first use.
/// </summary>
public class ProjectRepository
{
    private const string Columns = "SELECT ID, Name, Description, Icon, CategoryID FROM Project";
    private bool _hasBeenInitialized;
    private readonly TaskRepository _taskRepository;
    private readonly TagRepository _tagRepository;

    public ProjectRepository(TaskRepository taskRepository, TagRepository tagRepository)
    {
        _taskRepository = taskRepository;
        _tagRepository = tagRepository;
    }

    private async Task Init()
    {
        if (_hasBeenInitialized)
            return;
        await RepositoryDb.ExecuteAsync("CREATE TABLE IF NOT EXISTS Project (ID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL, Description TEXT NOT NULL, Icon TEXT NOT NULL, CategoryID INTEGER NOT NULL)");
        _hasBeenInitialized = true;
    }

    public async Task<List<Project>> ListAsync()
    {
        await Init();
        return await RepositoryDb.QueryAsync(Columns, Read);
    }

    /// <summary>
    /// The project with its tasks and tags, or null when there is none with this id.
    /// </summary>
    public async Task<Project?> GetAsync(int id)
    {
        await Init();
        var project = (await RepositoryDb.QueryAsync(Columns + " WHERE ID = @ID", Read, ("@ID", id))).FirstOrDefault();
        if (project is null)
            return null;
        project.Tasks = await _taskRepository.ListAsync(project.ID);
        project.Tags = await _tagRepository.ListAsync(project.ID);
        return project;
    }

    /// <summary>
    /// Inserts a new project (ID 0) or updates an existing one; returns its ID.
    /// </summary>
    public async Task<int> SaveItemAsync(Project item)
    {
        await Init();
        (string, object)[] values = [("@Name", item.Name), ("@Description", item.Description), ("@Icon", item.Icon), ("@CategoryID", item.CategoryID), ("@ID", item.ID)];
        if (item.ID == 0)
            item.ID = await RepositoryDb.InsertAsync("INSERT INTO Project (Name, Description, Icon, CategoryID) VALUES (@Name, @Description, @Icon, @CategoryID)", values);
        else
            await RepositoryDb.ExecuteAsync("UPDATE Project SET Name = @Name, Description = @Description, Icon = @Icon, CategoryID = @CategoryID WHERE ID = @ID", values);
        return item.ID;
    }

    /// <summary>
    /// Deletes the project together with its tasks and tag links.
    /// </summary>
    public async Task<int> DeleteItemAsync(Project item)
    {
        await Init();
        foreach (var task in await _taskRepository.ListAsync(item.ID))
            await _taskRepository.DeleteItemAsync(task);
        await _tagRepository.DeleteLinksAsync(item.ID);
        return await RepositoryDb.ExecuteAsync("DELETE FROM Project WHERE ID = @ID", ("@ID", item.ID));
    }

    public async Task ClearTableAsync()
    {
        await Init();
        await RepositoryDb.ExecuteAsync("DELETE FROM Project");
    }

    private static Project Read(SqliteDataReader r) => new()
    {
        ID = r.GetInt32(0), Name = r.GetString(1), Description = r.GetString(2), Icon = r.GetString(3), CategoryID = r.GetInt32(4)
    };
}
