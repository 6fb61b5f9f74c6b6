/*
 * Shell navigation calls ApplyQueryAttributes, which builds a fresh task from the id and projectid
 * values. LoadAsync then fills the project picker and, when an id was given, the stored task's
 * fields. Save writes Title, IsCompleted and the chosen project back into that task and stores it.
 */
using CalraNex.Data;
using CalraNex.Models;
using CalraNex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CalraNex.PageModels;

/// <summary>
/// One task: "task?id=N" edits task N; "task" or "task?projectid=P" creates one (in project P).
/// </summary>
public partial class TaskDetailPageModel : ObservableObject, IQueryAttributable
{
    private readonly TaskRepository _taskRepository;
    private readonly ProjectRepository _projectRepository;
    private readonly ModalErrorHandler _errorHandler;
    private ProjectTask _task = new();

    [ObservableProperty]
    private string _title = string.Empty;

    [ObservableProperty]
    private bool _isCompleted;

    [ObservableProperty]
    private List<Project> _projects = [];

    [ObservableProperty]
    private Project? _project;

    public TaskDetailPageModel(TaskRepository taskRepository, ProjectRepository projectRepository, ModalErrorHandler errorHandler)
    {
        _taskRepository = taskRepository;
        _projectRepository = projectRepository;
        _errorHandler = errorHandler;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // A fresh task on every navigation keeps an id or projectid from an earlier visit from
        // carrying over.
        _task = new ProjectTask();
        if (query.TryGetValue("id", out var id) && int.TryParse(id?.ToString(), out var taskId))
            _task.ID = taskId;
        // When id is also given, LoadAsync replaces _task with the stored row, so projectid only
        // preselects a project for a new task.
        if (query.TryGetValue("projectid", out var pid) && int.TryParse(pid?.ToString(), out var projectId))
            _task.ProjectID = projectId;
    }

    /// <summary>
    /// Reads _task.ID and ProjectID, so it must run after ApplyQueryAttributes; failures go to the
    /// error handler rather than to the caller.
    /// </summary>
    public async Task LoadAsync()
    {
        try
        {
            Projects = await _projectRepository.ListAsync();
            if (_task.ID != 0)
            {
                _task = await _taskRepository.GetAsync(_task.ID)
                    ?? throw new InvalidOperationException($"Task {_task.ID} was not found.");
                Title = _task.Title;
                IsCompleted = _task.IsCompleted;
            }
            // A ProjectID of 0, or one with no project, leaves Project null, and Save then refuses
            // until a project is chosen.
            Project = Projects.FirstOrDefault(p => p.ID == _task.ProjectID);
        }
        catch (Exception e)
        {
            _errorHandler.HandleError(e);
        }
    }

    [RelayCommand]
    private async Task Save()
    {
        // Example: Title "  " or no project chosen shows the message and keeps the page open with
        // nothing saved.
        if (string.IsNullOrWhiteSpace(Title) || Project is null)
        {
            _errorHandler.HandleError(new InvalidOperationException("Please enter a title and choose a project."));
            return;
        }
        _task.Title = Title;
        _task.IsCompleted = IsCompleted;
        // The picked project overrides the ProjectID that came with the query or the stored row,
        // so this is how a task moves to another project.
        _task.ProjectID = Project.ID;
        await _taskRepository.SaveItemAsync(_task);
        await Shell.Current.GoToAsync("..");
    }

    [RelayCommand]
    private async Task Delete()
    {
        // An unsaved task (ID 0) is not deleted; the page only goes back.
        if (_task.ID != 0)
            await _taskRepository.DeleteItemAsync(_task);
        await Shell.Current.GoToAsync("..");
    }
}
