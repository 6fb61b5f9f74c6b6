/*
 * Shell navigation first calls ApplyQueryAttributes, which sets a project holding only an ID, or 0
 * for a new one. The Appearing command then loads the categories and, for a non-zero ID, the
 * stored project, and copies its fields into the bound properties. Save copies those properties
 * back into the same object and stores it; Delete removes it with its tasks and tags. Both
 * navigate back.
 */
using CalraNex.Data;
using CalraNex.Models;
using CalraNex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CalraNex.PageModels;

/// <summary>
/// One project: "project?id=N" edits project N, "project" without an id creates a new one.
/// </summary>
public partial class ProjectDetailPageModel : ObservableObject, IQueryAttributable, IProjectTaskPageModel
{
    private readonly ProjectRepository _projectRepository;
    private readonly TaskRepository _taskRepository;
    private readonly CategoryRepository _categoryRepository;
    private readonly ModalErrorHandler _errorHandler;
    /// <summary>
    /// Holds the row being edited; its ID decides both whether Appearing reads from the database
    /// and whether Save inserts or updates.
    /// </summary>
    private Project _project = new();

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _description = string.Empty;

    [ObservableProperty]
    private List<ProjectTask> _tasks = [];

    [ObservableProperty]
    private List<Category> _categories = [];

    [ObservableProperty]
    private Category? _category;

    [ObservableProperty]
    private bool _isBusy;

    public ProjectDetailPageModel(ProjectRepository projectRepository, TaskRepository taskRepository, CategoryRepository categoryRepository, ModalErrorHandler errorHandler)
    {
        _projectRepository = projectRepository;
        _taskRepository = taskRepository;
        _categoryRepository = categoryRepository;
        _errorHandler = errorHandler;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Example: "project?id=7" sets ID 7; a missing or non-numeric id, such as "abc", starts a
        // new project with ID 0.
        if (query.TryGetValue("id", out var id) && int.TryParse(id?.ToString(), out var projectId))
            _project = new Project { ID = projectId };
        else
            _project = new Project();
    }

    /// <summary>
    /// Reads the project and its tasks again, so tasks edited on the task page show on return.
    /// </summary>
    [RelayCommand]
    private async Task Appearing()
    {
        try
        {
            IsBusy = true;
            Categories = await _categoryRepository.ListAsync();
            // A new project skips the read, so Name, Description and Tasks keep whatever values
            // they already held.
            if (_project.ID != 0)
            {
                // A missing project throws into the catch below, where the error handler reports
                // it and the fields keep their previous values.
                _project = await _projectRepository.GetAsync(_project.ID)
                    ?? throw new InvalidOperationException($"Project {_project.ID} was not found.");
                Name = _project.Name;
                Description = _project.Description;
                Tasks = _project.Tasks;
            }
            // A CategoryID of 0 matches no category, since AUTOINCREMENT IDs start at 1, so
            // Category stays null.
            Category = Categories.FirstOrDefault(c => c.ID == _project.CategoryID);
        }
        catch (Exception e)
        {
            _errorHandler.HandleError(e);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task Save()
    {
        // An empty or whitespace-only name reports an error and stays on the page without saving.
        if (string.IsNullOrWhiteSpace(Name))
        {
            _errorHandler.HandleError(new InvalidOperationException("Please enter a name."));
            return;
        }
        _project.Name = Name;
        _project.Description = Description;
        // With no category chosen, 0 is stored, which Appearing later turns back into a null
        // Category.
        _project.CategoryID = Category?.ID ?? 0;
        // A new project gets its inserted ID written into _project here.
        await _projectRepository.SaveItemAsync(_project);
        await Shell.Current.GoToAsync("..");
    }

    [RelayCommand]
    private async Task Delete()
    {
        // A project that was never saved has nothing to delete; the page just goes back.
        if (_project.ID != 0)
            await _projectRepository.DeleteItemAsync(_project);
        await Shell.Current.GoToAsync("..");
    }

    /// <summary>
    /// For a project not yet saved this sends projectid=0, which matches no project on the task
    /// page, so no project is preselected there.
    /// </summary>
    [RelayCommand]
    private Task AddTask() => Shell.Current.GoToAsync($"task?projectid={_project.ID}");

    [RelayCommand]
    private Task NavigateToTask(ProjectTask task) => Shell.Current.GoToAsync($"task?id={task.ID}");

    /// <summary>
    /// Saves the task object as the list holds it, with whatever completion state the binding has
    /// already set on it.
    /// </summary>
    [RelayCommand]
    private Task TaskCompleted(ProjectTask task) => _taskRepository.SaveItemAsync(task);
}
