// The template projects and tasks (jobs.md 75) through the "project" and "task" routes MauiProgram registers.
using CalraNex.Data;
using CalraNex.Headless;
using CalraNex.Models;
using Microsoft.Extensions.DependencyInjection;

namespace CalraNex.Tests.Template;

/// <summary>
/// Tests in the same xUnit collection run one after another, not in parallel; each test starts its
/// own app from the injected StandIns.
/// </summary>
[Collection("app")]
public class TemplateProjectTests(StandIns standIns)
{
    static void Do(HeadlessApp app, TextScreen screen, params string[] commands)
    {
        // The app is settled after every command, so each command acts on what the previous one
        // left on screen.
        foreach (var command in commands) { screen.Execute(command); app.Settle(); }
    }

    /// <summary>
    /// The work is built from the app's service provider, and its task is run on the app's
    /// dispatcher until it completes, which yields its result.
    /// </summary>
    static T Run<T>(HeadlessApp app, Func<IServiceProvider, Task<T>> work) => app.Dispatcher.RunUntil(work(MauiProgram.ServiceProvider));

    [Fact]
    public void Project_made_on_the_project_page_gets_a_task_from_its_Add_Task_button()
    {
        var (app, screen) = standIns.StartApp();
        Do(app, screen, "go project", "type Name Pitch repairs", "type Description Before the season", "tap Save");
        // Assert.Single checks that exactly one project was stored and returns it for the next
        // step.
        var project = Assert.Single(Run(app, sp => sp.GetRequiredService<ProjectRepository>().ListAsync()));

        // Navigating with the stored ID opens the saved project, not a new one.
        Do(app, screen, $"go project?id={project.ID}", "tap Add Task", "type Title Order turf", "tap Save");

        Assert.IsType<CalraNex.Pages.ProjectDetailPage>(app.CurrentPage);
        Assert.Contains("Order turf", screen.Render());
        var stored = Run(app, sp => sp.GetRequiredService<ProjectRepository>().GetAsync(project.ID));
        Assert.Equal("Before the season", stored!.Description);
        Assert.Equal("Order turf", Assert.Single(stored.Tasks).Title);
    }

    [Fact]
    public void Project_without_a_name_and_task_without_a_project_are_refused()
    {
        var (app, screen) = standIns.StartApp();
        Do(app, screen, "go project", "tap Save");
        Assert.Equal("Please enter a name.", app.Alerts.Single().Message);
        // The first alert is answered before the task page is tried, and the check below expects
        // exactly one alert.
        Do(app, screen, "answer OK", "go task", "type Title Loose task", "tap Save");

        Assert.Equal("Please enter a title and choose a project.", app.Alerts.Single().Message);
        Assert.IsType<CalraNex.Pages.TaskDetailPage>(app.CurrentPage);
        // The refused project was never stored, so no project exists.
        Assert.Empty(Run(app, sp => sp.GetRequiredService<ProjectRepository>().ListAsync()));
    }

    [Fact]
    public void Deleting_a_project_deletes_its_tasks()
    {
        var (app, screen) = standIns.StartApp();
        var project = new Project { Name = "Old kit" };
        // The data is seeded through the repositories, project first, since the task refers to it
        // by project.ID.
        Run(app, sp => sp.GetRequiredService<ProjectRepository>().SaveItemAsync(project));
        Run(app, sp => sp.GetRequiredService<TaskRepository>().SaveItemAsync(new ProjectTask { Title = "Sell it", ProjectID = project.ID }));

        Do(app, screen, $"go project?id={project.ID}", "tap Delete");

        Assert.Null(Run(app, sp => sp.GetRequiredService<ProjectRepository>().GetAsync(project.ID)));
        // Tasks are listed by the deleted project's ID, so an empty list shows they went with it.
        Assert.Empty(Run(app, sp => sp.GetRequiredService<TaskRepository>().ListAsync(project.ID)));
    }
}
