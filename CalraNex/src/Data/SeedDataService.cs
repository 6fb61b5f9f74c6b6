/*
 * The seed JSON is read first; only once it has parsed to a non-null payload are all four tables
 * emptied and refilled project by project. Each project is inserted before its tasks and tag
 * links, because they store the project's new ID. Categories and tags are matched by title across
 * projects through two dictionaries, so a title is saved once however many projects name it.
 */
using System.Text.Json;
using CalraNex.Models;

namespace CalraNex.Data;

/// <summary>
/// Fills the project tables from the app package file SeedData.json (a <see cref="ProjectsJson"/>),
/// replacing what they held. Without that file there is nothing to seed.
/// </summary>
public class SeedDataService
{
    private const string SeedDataFilePath = "SeedData.json";
    private readonly ProjectRepository _projectRepository;
    private readonly TaskRepository _taskRepository;
    private readonly CategoryRepository _categoryRepository;
    private readonly TagRepository _tagRepository;

    public SeedDataService(ProjectRepository projectRepository, TaskRepository taskRepository, CategoryRepository categoryRepository, TagRepository tagRepository)
    {
        _projectRepository = projectRepository;
        _taskRepository = taskRepository;
        _categoryRepository = categoryRepository;
        _tagRepository = tagRepository;
    }

    public async Task LoadSeedDataAsync()
    {
        ProjectsJson? payload;
        try
        {
            await using var stream = await FileSystem.OpenAppPackageFileAsync(SeedDataFilePath);
            payload = await JsonSerializer.DeserializeAsync<ProjectsJson>(stream, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (FileNotFoundException)
        {
            // A missing file returns before any table is cleared; other failures, such as a
            // JsonException from malformed JSON, are not caught and reach the caller.
            return;
        }
        // A file holding the JSON literal null deserializes to null and also leaves the tables
        // untouched.
        if (payload is null)
            return;

        // Tasks and the ProjectsTags links go first, then projects, then categories, which empties
        // rows that refer to a project before the project rows themselves.
        await _taskRepository.ClearTableAsync();
        await _tagRepository.ClearTablesAsync();
        await _projectRepository.ClearTableAsync();
        await _categoryRepository.ClearTableAsync();

        // Projects naming the same category or tag title share one saved row.
        var categories = new Dictionary<string, int>();
        var tags = new Dictionary<string, int>();
        foreach (var project in payload.Projects)
        {
            if (project.Category is not null)
            {
                // Example: with two projects in "Work", the first finds no entry, is saved with ID
                // 0 forced so it inserts, and gets, say, ID 1; the second reuses 1 and saves
                // nothing. A project without a category keeps the CategoryID from its JSON.
                if (!categories.TryGetValue(project.Category.Title, out var categoryId))
                {
                    project.Category.ID = 0;
                    categories[project.Category.Title] = categoryId = await _categoryRepository.SaveItemAsync(project.Category);
                }
                project.CategoryID = categoryId;
            }
            // Zeroing the ID forces an insert; SaveItemAsync writes the new ID back onto project,
            // and the task and tag saves below read it from there.
            project.ID = 0;
            await _projectRepository.SaveItemAsync(project);

            foreach (var task in project.Tasks)
            {
                task.ID = 0;
                task.ProjectID = project.ID;
                await _taskRepository.SaveItemAsync(task);
            }
            foreach (var tag in project.Tags)
            {
                // The first time a title appears, ID 0 inserts the tag; later it takes the saved
                // ID, so that row is updated with this tag's colour (the last project's colour
                // wins) and only the link is added.
                tag.ID = tags.TryGetValue(tag.Title, out var tagId) ? tagId : 0;
                tags[tag.Title] = await _tagRepository.SaveItemAsync(tag, project.ID);
            }
        }
    }
}
