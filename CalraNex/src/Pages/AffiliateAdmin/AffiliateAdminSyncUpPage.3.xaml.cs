/*
 * Checks the signed-in profile each time the page appears and sends the user to the login page if
 * it fails. It then syncs local affiliate admin rows with a remote endpoint. Eligible rows are
 * copied into Members, and one request is posted per member. Each row's IsSynced flag and display
 * styling are set from the response, and the local changes are saved. A completion dialog follows,
 * after which the page pops back. A static callback fires once and is then cleared.
 */
using WelvaDor.Data;
using CalraNex.PageModels;
using CalraNex.Services;
using CalraNex.Shared.Services;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Net.Http.Json;
using System.Text.Json;
using Syncfusion.Licensing;
using static System.Net.Mime.MediaTypeNames;


namespace CalraNex.Pages.AffiliateAdmin;

public partial class AffiliateAdminSyncUpPage : ContentPage
{
    private readonly IApiService _apiService;
    private readonly HttpClient _httpClient;
    private readonly ILogger<AffiliateAdminSyncUpPage> _logger;
    private readonly WelvaDor.Data.AppDbContext _appDbContext;
    private readonly WelvaDor.Data.AzureDbContext _azureDbContext;
    /// <summary>
    /// Runs once after a sync completes and is then set to null, so a subscriber must register
    /// again before each sync.
    /// </summary>
    public static Action? OnPullDataComplete;
    /// <summary>
    /// Holds the same row objects that the sync loop later restyles, so the list shows each row's
    /// sync result.
    /// </summary>
    public ObservableCollection<WelvaDor.Data.Models.Sqlite.SqliteAffiliateAdmin> Members = new();

    private readonly ProgressBarDialog _progressBarDialog;

    public AffiliateAdminSyncUpPage(AffiliateAdminProvisionMemberPageModel vm,
        IApiService apiService, ILogger<AffiliateAdminSyncUpPage> logger,
        WelvaDor.Data.AppDbContext appDbContext,
            WelvaDor.Data.AzureDbContext azureDbContext)
    {
        InitializeComponent();
        // 1. Use the injected client
        _apiService = apiService ?? throw new ArgumentNullException(nameof(apiService));
        _httpClient = _apiService.Http;
        _appDbContext = appDbContext;
        _logger = logger;
        _azureDbContext = azureDbContext;
        _progressBarDialog = new ProgressBarDialog();
    }

    protected override async void OnAppearing()
    {
        (CalraNex.Shared.SharedConfig sharedConfig, bool ok) = AppHelper.BuildSharedConfig();
        // If the shared config cannot be built, navigation goes to login before any data is read.
        if (!ok)
        {
            await Shell.Current.GoToAsync("//LoginPage");
            return;
        }
        CalraNex.Shared.Helpers.AppAccounts.SetAppParameters(sharedConfig);
        (string returnInfo, CalraNex.Shared.Responses.AffiliateAccountResponse? correnttUserProfile) = await _azureDbContext.GetAppUserProfileAsync(sharedConfig);
        // A null profile also fails this comparison, so a missing profile leads to login as well.
        if (correnttUserProfile?.page_reference != "AdminAffiliateAccountPage")
        {
            await Shell.Current.GoToAsync("//LoginPage");
            return;
        }

        IsBusy = true;
        BackButton.IsEnabled = false;
        CancelSyncButton.IsEnabled = false;
        StartSyncButton.IsEnabled = true;
        // The sync method is async void and is not awaited, so OnAppearing returns while the sync
        // is still running.
        CheckSignedInMemberConnection();
    }

    protected override void OnDisappearing()
    {
        // Resets the message panels so the next appearance starts from the start message.
        stackLayoutStartMessage.IsVisible = true;
        stackLayoutFoundMessage.IsVisible = false;

        BackButton.IsEnabled = true;
        CancelSyncButton.IsEnabled = true;
        StartSyncButton.IsEnabled = true;
    }

    private async void CheckSignedInMemberConnection()
    {
      
        // Cleared first so that appearing again does not add the rows twice.
        Members.Clear();

        // Fetch data from the local database
        var sqliteDataList = await _appDbContext.SqliteAffiliateAdmins.ToListAsync();

        // 2. Connectivity Check with Toast
        bool isOnline = await _azureDbContext.CheckDatabaseConnectionAsync();
        // Being offline only shows a snackbar; the sync loop still runs, and any post that fails
        // leaves its row marked unsynced.
        if (!isOnline)
        {
            var snackbar = Snackbar.Make(
           "☁️ Cloud Conection is offline. You are currently viewing your Local Cache.",
           action: async () => { },
           "OK",
           TimeSpan.FromSeconds(5)
            );
            await snackbar.Show();
        }
        // --- Quality Control Section ---
        var cleanedMembers = sqliteDataList
            // 3. Filtering Rules
            .Where(a => a.IsApplied == 1 && !string.IsNullOrEmpty(a.MemberFullname) && !string.IsNullOrWhiteSpace(a.AdminAffiliateName) && a.AdminAffiliateName.ToLower() != "none")
            .OrderBy(a => a.MemberFullname) // Cleanup alphabet
            .ToList();

        // Rows reaching here have IsApplied 1, a non-empty name and an affiliate name that is not
        // blank or "none" in any letter case, and they are sorted by name.
        foreach (var member in cleanedMembers)
        {
            Members.Add(member);
        }

        foreach (var member in cleanedMembers)
        {
            // A name made only of spaces passes the IsNullOrEmpty filter but is skipped here, so
            // it stays in Members with its existing flags.
            if (string.IsNullOrWhiteSpace(member.MemberFullname))
                continue;

            bool isSynced = false;
            // Single quotes are doubled for the SQL-style clause, so O'Neil is sent as 'O''Neil'.
            var payload = new
            {
                guid = member.guid,
                whereClause = $"(IsApplied = 1 AND MemberFullname = '{member.MemberFullname.Replace("'", "''")}')"
            };
            var uri = new Uri($"{CalraNex.Constants.FederationAppCoreEndpontServiceV1.UpDeleteAffiliateProvision}");
            HttpResponseMessage? httpResponseMessage = null;
            try
            {
                httpResponseMessage = await _httpClient.PostAsJsonAsync(uri, payload);
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                // Only network failures and timeouts are caught, and the row is left unsynced;
                // other exceptions escape the async void method.
                _logger.LogWarning(ex, "Sync request failed for member {Member}", member.MemberFullname);
            }

            // A non-success status or a caught exception leaves isSynced false.
            if (httpResponseMessage?.IsSuccessStatusCode == true)
            {
                isSynced = true;
            }

            // Unsynced rows are shown in red, bold, 25-point text on a grey background.
            member.IsSynced = isSynced;
            member.RowTextColor = isSynced ? "black" : "red";
            member.RowBackgroundColor = isSynced ? "white" : "#FFdfdfda";
            member.RowFontSize = isSynced ? 14 : 25;
            member.RowBold = isSynced ? Microsoft.Maui.FontWeight.Regular.ToString() : Microsoft.Maui.FontWeight.Bold.ToString();
        }

        // Saves the flag changes on rows that the context tracks from the earlier ToListAsync.
        await _appDbContext.SaveChangesAsync();

        BackButton.IsEnabled = false;
        CancelSyncButton.IsEnabled = false;
        StartSyncButton.IsEnabled = true;

        stackLayoutStartMessage.IsVisible = false;
        stackLayoutFoundMessage.IsVisible = true;

        await ShowExitDialog();
    }

    private async Task<bool> ShowExitDialog()
    {
        string message = "Affiliate Profile SyncUp is complete !";

        // The continuation runs on the UI context and resolves the navigation service from a new
        // scope to pop back.
        await _progressBarDialog.ExportToDialog(message)
            .ContinueWith(async (t) =>
            {
                var cscope = Handler?.MauiContext?.Services.CreateScope();
                if (cscope is not null)
                {
                    var sp = cscope.ServiceProvider;
                    var navPageCallbackSrvc = sp.GetRequiredService<INavigationPageCallbackService>();
                    navPageCallbackSrvc.PopToBackPage(Shell.Current.Navigation);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());

        var col = await _appDbContext.SqliteAffiliateAdmins.AsNoTracking().ToListAsync();

        // Dispatched to the UI thread, and the callback is cleared after it is invoked.
        Dispatcher.Dispatch(() =>
        {
            OnPullDataComplete?.Invoke();
            OnPullDataComplete = null;
        });

        return true;
    }
}
