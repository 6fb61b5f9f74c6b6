/*
 * Acts as the view model for the app's main page, exposing observable lists of tasks, projects,
 * chart data, affiliate member counts and current members, plus sync and server status flags for
 * binding. The constructor only stores the injected repositories and services. On the first
 * Appearing it seeds data once, guarded by a stored preference, then refreshes. Later appearances
 * refresh only when the page is not marked as navigated to. Other commands save or delete tasks
 * and move between pages through Shell routes.
 */
using System.Linq;
using CalraNex.Models;
using CalraNex.Data;
using CalraNex.Services;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui;

namespace CalraNex.PageModels;

public partial class MainPageModel : ObservableObject
{
    /// <summary>
    /// Set by NavigatedTo and cleared by NavigatedFrom; while it is true, Appearing skips its
    /// repeat refresh.
    /// </summary>
    bool isNavigatedTo;

    [ObservableProperty]
    List<CalraNex.Models.CategoryChartData> todoCategoryData = new();

    [ObservableProperty]
    List<Brush> todoCategoryColors = new();

    [ObservableProperty]
    List<ProjectTask> tasks = new();
    
    [ObservableProperty]
    List<Project> projects = new();

    [ObservableProperty]
    bool isBusy;

    [ObservableProperty]
    bool isRefreshing;

    [ObservableProperty]
    string today = DateTime.Now.ToString("dddd, MMM d");

    [ObservableProperty]
    List<AffiliateMemberCount> affiliateMemberCounts = new();

    [ObservableProperty]
    List<Brush> affiliateBarColors = new();

    // TeamsLink: store current members from SQLite
    [ObservableProperty]
    List<WelvaDor.Data.Models.Sqlite.SqliteCurrentSeasonMember> currentMembers = new();

    [ObservableProperty]
    bool isSyncing;

    [ObservableProperty]
    bool isInitializing;

    [ObservableProperty]
    string sqlServerName = string.Empty;

    [ObservableProperty]
    bool isServerOnline;

    public WelvaDor.Data.Services.SqlServer.ISqlServerOnlineStatusService SqlServerOnlineStatusServiceInstance { get; }

    public string ApiTarget
    {
        get
        {
            // Only the "localhost" check ignores case; the two numeric hosts are matched exactly,
            // and any other base URL is labelled Remote.
            var baseUrl = CalraNex.Services.ApiConfiguration.GetApiBaseUrl();
            if (baseUrl.Contains("localhost", StringComparison.OrdinalIgnoreCase) ||
                baseUrl.Contains("10.0.2.2") ||
                baseUrl.Contains("127.0.0.1"))
            {
                return "Localhost";
            }
            return "Remote";
        }
    }

    public string AppVersion => $"v{Microsoft.Maui.ApplicationModel.AppInfo.VersionString} ({Microsoft.Maui.ApplicationModel.AppInfo.BuildString})";

    /// <summary>
    /// Computed rather than observable, so TaskCompleted and CleanTasks raise its change notice by
    /// hand; a null or empty Tasks yields false because null == true is false.
    /// </summary>
    public bool HasCompletedTasks => Tasks?.Any(t => t.IsCompleted) == true;

    /// <summary>
    /// Sums each entry's count, so counts of 12 and 30 give 42, and a null list gives 0.
    /// </summary>
    public int TotalPlayers => AffiliateMemberCounts?.Sum(x => x.MemberCount) ?? 0;

    readonly ProjectRepository projectRepository;
    readonly TaskRepository taskRepository;
    readonly CategoryRepository categoryRepository;
    readonly ModalErrorHandler errorHandler;
    readonly SeedDataService seedDataService;
    readonly WelvaDor.Data.Services.SqlServer.SqlServerAffiliateMemberCountService sqlServerAffiliateMemberCountService;
    readonly ISqliteCurrentSeasonMemberService currentSeasonMemberService;

    public MainPageModel(
        SeedDataService seedDataService,
        ProjectRepository projectRepository,
        TaskRepository taskRepository,
        CategoryRepository categoryRepository,
        ModalErrorHandler errorHandler,
        WelvaDor.Data.Services.SqlServer.SqlServerAffiliateMemberCountService sqlServerAffiliateMemberCountService,
        WelvaDor.Data.Services.SqlServer.ISqlServerOnlineStatusService sqlServerOnlineStatusService,
        ISqliteCurrentSeasonMemberService currentSeasonMemberService
    )
    {
        this.projectRepository = projectRepository;
        this.taskRepository = taskRepository;
        this.categoryRepository = categoryRepository;
        this.errorHandler = errorHandler;
        this.seedDataService = seedDataService;
        this.sqlServerAffiliateMemberCountService = sqlServerAffiliateMemberCountService;
        this.SqlServerOnlineStatusServiceInstance = sqlServerOnlineStatusService;
        this.currentSeasonMemberService = currentSeasonMemberService;
    }

    async Task LoadData()
    {
    }

    /// <summary>
    /// Stays false until InitData has finished, so the first Appearing keeps retrying seeding if it
    /// threw.
    /// </summary>
    bool dataLoaded = false;

    async Task InitData(SeedDataService seedDataService)
    {
        // If LoadSeedDataAsync throws, the flag below is never set and the exception reaches
        // Appearing's catch, so seeding is tried again on the next appearance.
        if (!Preferences.Default.ContainsKey("is_seeded"))
        {
            await seedDataService.LoadSeedDataAsync();
        }

        Preferences.Default.Set("is_seeded", true);
        // Appearing calls Refresh again right after this returns, so the first appearance
        // refreshes twice.
        await Refresh();
    }

    [RelayCommand]
    async Task Refresh()
    {
        try
        {
            // The finally block resets IsRefreshing even when LoadData throws, and the error goes
            // to errorHandler instead of propagating to the caller.
            IsRefreshing = true;
            await LoadData();
        }
        catch (Exception e)
        {
            errorHandler.HandleError(e);
        }
        finally
        {
            IsRefreshing = false;
        }
    }

    [RelayCommand]
    void NavigatedTo()
    {
        isNavigatedTo = true;
    }

    [RelayCommand]
    void NavigatedFrom()
    {
        isNavigatedTo = false;
    }

    [RelayCommand]
    async Task Appearing()
    {
        try
        {
            // The first appearance seeds and loads; later ones refresh only when isNavigatedTo is
            // false.
            if (!dataLoaded)
            {
                await InitData(seedDataService);
                dataLoaded = true;
                await Refresh();
            }
            else if (!isNavigatedTo)
            {
                await Refresh();
            }
        }
        catch (Exception e)
        {
            errorHandler.HandleError(e);
        }
    }

    [RelayCommand]
    Task TaskCompleted(ProjectTask task)
    {
        // The change notice is raised before the save, and the returned task lets the generated
        // command await the save.
        OnPropertyChanged(nameof(HasCompletedTasks));
        return taskRepository.SaveItemAsync(task);
    }

    [RelayCommand]
    Task AddTask() => Shell.Current.GoToAsync("task");

    [RelayCommand]
    Task NavigateToProject(Project project) => Shell.Current.GoToAsync($"project?id={project.ID}");

    [RelayCommand]
    Task NavigateToTask(ProjectTask task) => Shell.Current.GoToAsync($"task?id={task.ID}");

    [RelayCommand]
    async Task CleanTasks()
    {
        // ToList takes a snapshot, so removing items from Tasks inside the loop does not change
        // the sequence being enumerated.
        var completedTasks = Tasks.Where(t => t.IsCompleted).ToList();
        foreach (var task in completedTasks)
        {
            await taskRepository.DeleteItemAsync(task);
            // Each task is deleted from the repository before it leaves the list, so a failed
            // delete stops the loop with earlier tasks already gone from both.
            Tasks.Remove(task);
        }
        OnPropertyChanged(nameof(HasCompletedTasks));
        // Trigger update for TasksListFrame
        Tasks = new List<ProjectTask>(Tasks);
        await AppShell.DisplayToastAsync("All cleaned up!");
    }
}
