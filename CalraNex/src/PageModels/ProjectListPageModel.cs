/*
 * Lists the projects, read again each time the page appears. Tapping a project opens the project
 * page with its id, which edits that project. The add action opens the page without an id, which
 * creates a new project.
 */
using CalraNex.Data;
using CalraNex.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CalraNex.PageModels;

public partial class ProjectListPageModel : ObservableObject
{
    private readonly ProjectRepository _projectRepository;

    [ObservableProperty]
    private List<Project> _projects = [];

    public ProjectListPageModel(ProjectRepository projectRepository)
    {
        _projectRepository = projectRepository;
    }

    [RelayCommand]
    private async Task Appearing() => Projects = await _projectRepository.ListAsync();

    [RelayCommand]
    private Task NavigateToProject(Project project) => Shell.Current.GoToAsync($"project?id={project.ID}");

    [RelayCommand]
    private Task AddProject() => Shell.Current.GoToAsync("project");
}
