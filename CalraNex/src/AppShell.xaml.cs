/*
 * Hosts the app's Shell: the constructor pulls its services from MauiProgram.ServiceProvider,
 * registers the page routes, forces the dark theme, and starts two background flows. One is a
 * delayed connectivity and update check. The other navigates to the main page and then restores
 * the session once _secureStorageReady completes. Session state lives in SecureStorage under
 * auth_token, auth_token_expiry, auth_email and user_name. A token counts as valid only while its
 * round-trip-parsed expiry is later than UtcNow. When it is valid, CheckTokenAndRefreshMenuAsync
 * shows the signed-in header, loads the current session, starts one sync-down and builds the role
 * menu once, and ResetMenuState clears both guards on logout. Connectivity events and the tappable
 * status indicator drive UpdateStatusUI, which shows Sync Now and change-password only when online
 * and not forced offline.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using WelvaDor.Data.Constants;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Interfaces;
using CalraNex.Pages;
using CalraNex.Pages.AffiliateAdmin;
using Microsoft.Extensions.DependencyInjection;
using CalraNex.Pages.TechTable;
using CalraNex.Pages.TechTableAdmin;

using CalraNex.Pages.FederationAdmin;
using CalraNex.Pages.FederationOfficial;
using CalraNex.Pages.Shared;
using CalraNex.Pages.Umpire;

using CalraNex.PageModels;
using CalraNex.Services;

namespace CalraNex;

public partial class AppShell : Shell
{
    private readonly IDataSyncDownService _dataSyncDownService;
    private readonly IConnectivityService _connectivityService;
    private readonly ISqliteEntityUpdateService _sqliteEntityUpdateService;
    private readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;
    private readonly IAppUpdateService _appUpdateService;
    private readonly ICurrentSessionService _currentSessionService;
    private readonly IDataSyncUpService _dataSyncUpService;
    private readonly ISqliteCurrentSeasonMemberService _sqliteCurrentSeasonMemberService;
    private readonly ISqliteCalendarSeasonService _calendarSeasonService;
    private readonly ISqliteFederationFixtureService _sqliteFederationFixtureService;
    private readonly ISqliteFederationOfficialService _sqliteFederationOfficialService;
    private readonly IPendingEntitySyncService _pendingEntitySyncService;
    /// <summary>
    /// Set by each connectivity check and event. A timeout or an exception during the check sets it
    /// to true, just as a reported offline state does.
    /// </summary>
    private bool _wasOffline;
    /// <summary>
    /// Lets CheckTokenAndRefreshMenuAsync start the sync-down once per login. It is set before the
    /// sync starts, so a failed sync is not retried until ResetMenuState clears it.
    /// </summary>
    private bool _hasSyncedThisSession = false;
    /// <summary>
    /// Set before the menu build and put back to false if the build throws, so the next token check
    /// retries it. ResetMenuState also clears it.
    /// </summary>
    private bool _hasSetUpMenu = false;
    /// <summary>
    /// Set by ShowLogoutButton: true when the roles contain AffiliateAdmin or TeamManagerCoach,
    /// compared ignoring case, and false on sign-out.
    /// </summary>
    private bool _isAffiliateAdmin = false;
    /// <summary>
    /// Mirrors the value last passed to ShowLogoutButton. UpdateStatusUI reads it so that Sync Now
    /// is not shown to a signed-out user.
    /// </summary>
    private bool _isLoggedIn = false;
    private bool _hasTechTableInMenu = false;
    private bool _hasTechTableAdminInMenu = false;
    private bool _hasFederationAdminMenu = false;
    private bool _hasAffiliateAdminMenu = false;
    private bool _hasUmpireInMenu = false;
    /// <summary>
    /// When set, UpdateStatusUI hides this flyout item whenever the app is offline or forced
    /// offline.
    /// </summary>
    private ShellContent? _changePasswordShellContent;

    /// <summary>
    /// Completes _secureStorageReady, which InitializeShellAsync awaits before restoring the
    /// session. TrySetResult makes repeat calls no-ops, so only the first call has an effect.
    /// </summary>
    public static void SignalSecureStorageReady() => _secureStorageReady.TrySetResult();

    /// <summary>
    /// Resolved on every access rather than cached, so the static helpers below work without an
    /// AppShell instance.
    /// </summary>
    private static IAlertService AlertService =>
        MauiProgram.ServiceProvider.GetRequiredService<IAlertService>();
    private static Task ShowAlertAsync(string title, string message, string cancel) =>
        AlertService.ShowAsync(title, message, cancel);
    private static Task<bool> ConfirmAsync(string title, string message, string accept, string cancel) =>
        AlertService.ConfirmAsync(title, message, accept, cancel);

    /// <summary>
    /// InitializeComponent must run before MainShellContent is touched. The services must also be
    /// assigned before the handlers and background tasks that use them start.
    /// </summary>
    public AppShell()
    {
        InitializeComponent();

        // Setup dependency injection for MainPage
        MainShellContent.ContentTemplate = new DataTemplate(() =>
            MauiProgram.ServiceProvider.GetRequiredService<MainPage>());

        // keep those services as they are still needed
        _dataSyncDownService = MauiProgram.ServiceProvider.GetRequiredService<IDataSyncDownService>();
        _connectivityService = MauiProgram.ServiceProvider.GetRequiredService<IConnectivityService>();
        _sqliteDropAndRecreateTableService = MauiProgram.ServiceProvider.GetRequiredService<ISqliteDropAndRecreateTableService>();
        _sqliteEntityUpdateService = MauiProgram.ServiceProvider.GetRequiredService<ISqliteEntityUpdateService>();
        _appUpdateService = MauiProgram.ServiceProvider.GetRequiredService<IAppUpdateService>();
        _currentSessionService = MauiProgram.ServiceProvider.GetRequiredService<ICurrentSessionService>();
        _dataSyncUpService = MauiProgram.ServiceProvider.GetRequiredService<IDataSyncUpService>();
        _sqliteCurrentSeasonMemberService = MauiProgram.ServiceProvider.GetRequiredService<ISqliteCurrentSeasonMemberService>();
        _calendarSeasonService = MauiProgram.ServiceProvider.GetRequiredService<ISqliteCalendarSeasonService>();
        _sqliteFederationFixtureService = MauiProgram.ServiceProvider.GetRequiredService<ISqliteFederationFixtureService>();
        _sqliteFederationOfficialService = MauiProgram.ServiceProvider.GetRequiredService<ISqliteFederationOfficialService>();
        _pendingEntitySyncService = MauiProgram.ServiceProvider.GetRequiredService<IPendingEntitySyncService>();
        
        // Subscribed for the shell's lifetime. Connectivity changes can arrive off the UI thread,
        // which is why OnConnectivityChanged dispatches to the main thread.
        _connectivityService.ConnectivityChanged += OnConnectivityChanged;
        Navigating += OnShellNavigating;
        
        // Register navigation routes
        Routing.RegisterRoute("affiliateadminMembers", typeof(AffiliateAdminMembersPage));
        // Each route maps a name used with Shell.GoToAsync to a page type, so callers must spell
        // these names exactly as written here.
        Routing.RegisterRoute("affiliateadminfixturedetail", typeof(AffiliateAdminFixtureDetailPage));
        Routing.RegisterRoute("AffiliateAdminFixtureMemberSelectionPage", typeof(AffiliateAdminFixtureMemberSelectionPage));
        Routing.RegisterRoute("AffiliateAdminFixtureProvisionPlayerPage", typeof(AffiliateAdminFixtureProvisionPlayerPage));
        Routing.RegisterRoute("publicfixtures", typeof(PublicFixturePage));
        Routing.RegisterRoute("FederationBroadcastDetailPage", typeof(FederationBroadcastDetailPage));
        Routing.RegisterRoute("BroadcastDetailPage", typeof(BroadcastDetailPage));
        Routing.RegisterRoute("memberlanding", typeof(MemberLandingPage));
        Routing.RegisterRoute("federationaffiliateadminmemberselect", typeof(FederationAffiliateAdminMemberSelectPage));
        Routing.RegisterRoute("federationofficialmemberselect", typeof(FederationOfficialMemberSelectPage));
        Routing.RegisterRoute("federationadminprovisionofficial", typeof(FederationOfficialProvisionOfficialPage));
        Routing.RegisterRoute("federationadminprovisionmember", typeof(FederationAdminProvisionMemberPage));
        Routing.RegisterRoute("FederationAffiliateAdministratorsPage", typeof(FederationAffiliateAdministratorsPage));
        Routing.RegisterRoute("currentactivemembersbyaffiliatgender", typeof(CurrentActiveMembersByAffiliateGenderPage));
        Routing.RegisterRoute("about", typeof(AboutPage));
        Routing.RegisterRoute("techtablefixturedetail", typeof(TechTableFixtureDetailPage));

        Routing.RegisterRoute("techtablefixturescorecard", typeof(TechTableFixtureScorecardPage));
        Routing.RegisterRoute("TechTableFixtureMemberSelectionPage", typeof(TechTableFixtureMemberSelectionPage));

        Routing.RegisterRoute("ChangePasswordPage", typeof(ChangePasswordPage));
        // Qualified with Pages.TechTableAdmin, so this route opens that namespace's landing page
        // and not any same-named type from the imported AffiliateAdmin namespace.
        Routing.RegisterRoute("affiliateadminlandingpage", typeof(Pages.TechTableAdmin.AffiliateAdminLandingPage));
        Routing.RegisterRoute("federationadminmenupage", typeof(FederationAdminMenuPage));
        Routing.RegisterRoute("techtableadmindashboard", typeof(TechTableAdminDashboardPage));

        Routing.RegisterRoute("techtableadminrankings", typeof(TechTableAdminRankingsPage));
        Routing.RegisterRoute("techtableadminpendinguploads", typeof(PendingUploadPage));
        Routing.RegisterRoute("leaguestandings", typeof(LeagueStandingsPage));
        Routing.RegisterRoute("fihrulespage", typeof(FihRulesPage));
        Routing.RegisterRoute("umpiredashboard", typeof(UmpireDashboardPage));
        Routing.RegisterRoute("umpirelanding", typeof(UmpireLandingPage));
        Routing.RegisterRoute("umpirefixtures", typeof(UmpireFixturesPage));
        Routing.RegisterRoute("AffiliateLeagueDetailPage", typeof(AffiliateLeagueDetailPage));

        Routing.RegisterRoute("teammanagercoachlanding",      typeof(Pages.TeamManagerCoach.TeamManagerCoachLandingPage));
        // Two route names open the same page type: teammanagercoachfixtures and
        // sharedfixturesfixturepage both open FixturePage.
        Routing.RegisterRoute("teammanagercoachfixtures",     typeof(Pages.Shared.Fixtures.FixturePage));
        Routing.RegisterRoute("sharedfixturesfixturepage",    typeof(Pages.Shared.Fixtures.FixturePage));
        Routing.RegisterRoute("techtabledashboardpage",       typeof(Pages.TechTable.TechTableDashboardPage));

        // Overrides the device theme. The null-forgiving operator relies on a running Application
        // having created this shell.
        Application.Current!.UserAppTheme = AppTheme.Dark;

        // Background connectivity check — doesn't block startup
        Task.Run(async () =>
        {
            await Task.Delay(500); // Give app time to settle
            await CheckConnectivityAsync();
            // The update check runs only after the connectivity check has finished, whatever its
            // result, because the two awaits are sequential.
            await _appUpdateService.CheckForUpdatesAsync();
        });

        // Not awaited, so the constructor returns while navigation to //main and the session
        // restore carry on. Exceptions from this task are not observed here.
        InitializeShellAsync();
    }

    /// <summary>
    /// Races IsServerOnlineAsync against a delay so that startup does not wait on a hanging server.
    /// The state is then read from _connectivityService.IsOnline, not from the task's return value.
    /// </summary>
    private async Task CheckConnectivityAsync()
    {
        try
        {
            using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            var checkTask = _connectivityService.IsServerOnlineAsync(); 
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(10));
            
            // I am doing this because I want to make 100% sure of the available internet connection before I progress in the software.
            var completedTask = await Task.WhenAny(checkTask, timeoutTask);
            
            // Task.WhenAny returns whichever task finishes first. If the check wins, awaiting it
            // again rethrows any fault into the catch below. If the delay wins, the check keeps
            // running with nobody awaiting it.
            if (completedTask == checkTask)
            {
                await checkTask; // get result
                _wasOffline = !_connectivityService.IsOnline;
                UpdateStatusUI(_connectivityService.IsOnline);
            }
            else
            {
                Console.WriteLine("Connectivity check timed out after 5 seconds");
                // A timeout is treated the same as being offline, so the indicator turns red.
                _wasOffline = true;
                UpdateStatusUI(false);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error checking connectivity: {ex.Message}");
            _wasOffline = true;
            UpdateStatusUI( false);
        }
    }

    /// <summary>
    /// Receives the new state from the connectivity service. All the work runs on the main thread
    /// because it touches the UI.
    /// </summary>
    private void OnConnectivityChanged(object? sender, bool isOnline)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            UpdateStatusUI(isOnline);
            
            if(isOnline == false) // false means offline
            {
                _wasOffline = true;
                return;
            }
            // Coming back online clears the flag and starts a sync-down without awaiting it, so
            // the UI thread is not held while the sync runs.
            _wasOffline = false;
            SyncUpThenDownAsync();
        });
    }

    /// <summary>
    /// Syncs down only when a stored, unexpired token exists, checking expiry locally so no server
    /// login is needed. With no token or an unparseable expiry it returns without doing anything.
    /// </summary>
    private async Task SyncUpThenDownAsync()
    {
        // Check JWT validity without server call — avoids connectivity event loop
        var token = await SecureStorage.GetAsync("auth_token");
        var expiryString = await SecureStorage.GetAsync("auth_token_expiry");
        // Example: a missing auth_token_expiry makes TryParse fail, so the sync is skipped. An
        // expiry ending in Z parses as UTC under RoundtripKind, so comparing it with UtcNow is
        // like for like.
        var isJwtValid = !string.IsNullOrEmpty(token) &&
            DateTime.TryParse(expiryString, null,
                System.Globalization.DateTimeStyles.RoundtripKind, out var expiry) &&
            expiry > DateTime.UtcNow;

        if (!isJwtValid) return;

        try
        {
            var userEmail        = await SecureStorage.GetAsync("auth_email");
            var userRoles        = await GetUserRolesAsync();

            // Sync down using existing JWT — no server login call needed
            await _dataSyncDownService.RunSyncRoutineAsync(userEmail, userRoles);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[SyncUpThenDown] Sync error: {ex.Message}");
        }
    }

    // ------ << Start of Offline/Online Ui Updater Air Card >> ------
    /// Updates the online/offline indicator circle in Shell's TemplatedPage header
    private void UpdateStatusUI(bool isOnline)
    {
        // Dispatched to the main thread, so background callers such as the startup check can call
        // this directly.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                var indicator   = this.FindByName<Microsoft.Maui.Controls.Shapes.Ellipse>("AppStatusIndicator");
                var statusLabel = this.FindByName<Label>("AppStatusLabel");

                // The named header elements may not exist yet early in startup; in that case
                // nothing is updated.
                if (indicator is null || statusLabel is null) return;
                                
                // Forced offline takes precedence over isOnline, so the indicator shows orange
                // even while the network is up.
                if (_connectivityService.IsOfflineForced)
                {
                    indicator.Fill        = Microsoft.Maui.Graphics.Colors.Orange;
                    statusLabel.Text      = "Offline Forced";
                    statusLabel.TextColor = Microsoft.Maui.Graphics.Colors.Orange;
                }
                else if (isOnline)
                {
                    indicator.Fill        = Microsoft.Maui.Graphics.Colors.Green;
                    statusLabel.Text      = "Online";
                    statusLabel.TextColor = Microsoft.Maui.Graphics.Colors.Green;
                }
                else
                {
                    indicator.Fill        = Microsoft.Maui.Graphics.Colors.Red;
                    statusLabel.Text      = "Offline";
                    statusLabel.TextColor = Microsoft.Maui.Graphics.Colors.Red;
                }

                // Update Sync Now button visibility
                // it will automatically disappear when you lose connection and through the synch routine of the online method
                var syncNow = this.FindByName<Border>("SyncNowContainer");
                // Example: logged in, online and not forced makes the button visible. Forcing
                // offline hides it even while the connection is live.
                if (syncNow is not null)
                    syncNow.IsVisible = _isLoggedIn && isOnline && !_connectivityService.IsOfflineForced;

                // The change-password item follows the same online and not-forced rule as Sync
                // Now, but without the login condition.
                if (_changePasswordShellContent is not null)
                    Shell.SetFlyoutItemIsVisible(_changePasswordShellContent, isOnline && !_connectivityService.IsOfflineForced);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error updating status UI: {ex.Message}");
            }
        });
    }
    // ------ ------ End of Offline/Online Ui Updater Air Card ------ ------
    private async void OnStatusIndicatorTapped(object sender, EventArgs e)
    {
        // Closes the flyout and waits 150 ms before acting, so the flyout has closed before any
        // dialog appears.
        Current.FlyoutIsPresented = false;
        await Task.Delay(150);

        // A tap toggles the mode. Leaving forced offline needs no confirmation, while entering it
        // asks first. A tap while genuinely offline does nothing.
        if (_connectivityService.IsOfflineForced)
        {
            _connectivityService.ForceOffline(false);
            // Shows the cached state straight away. The background task below then probes the
            // server and, if it is reachable, processes the queued pending updates.
            UpdateStatusUI(_connectivityService.IsOnline);

            _ = Task.Run(async () =>
            {
                var online = await _connectivityService.IsServerOnlineAsync();
                UpdateStatusUI(online);
                if (online)
                    await _pendingEntitySyncService.ProcessPendingUpdatesAsync();
            });
        }
        else if (_connectivityService.IsOnline)
        {
            var confirmed = await ConfirmAsync(
                "Work Offline",
                "You are currently online. Do you want to force offline mode?\n\nThe app will not contact the server until you switch back.",
                "Work Offline",
                "Cancel");

            if (!confirmed)
                return;

            _connectivityService.ForceOffline(true);
            // Passing false still shows orange, because IsOfflineForced is now true and takes
            // precedence in UpdateStatusUI.
            UpdateStatusUI(false);
        }
    }

    // Restores a saved session on startup WITHOUT logging in again
    private async Task InitializeShellAsync()
    {
        await Task.Delay(100); // tiny delay just to ensure Shell is fully initialized first
        // The main page is shown before the session restore, so the user sees it while secure
        // storage is still being prepared.
        await Current.GoToAsync("//main");

        // Waits until SignalSecureStorageReady is called; if it is never called, the session is
        // never restored.
        await _secureStorageReady.Task;
        await RestoreSessionAsync();
    }

    // Restores menus from a saved token if available.
    public async Task RestoreSessionAsync()
    {
        var mainPageModel = MauiProgram.ServiceProvider.GetRequiredService<MainPageModel>();

        // Set initializing flag to true to prevent OnMainPageAppearing from interfering
        mainPageModel.IsInitializing = true;

        // An exception from the token check still reaches the caller, but only after the finally
        // block has cleared the flag.
        try
        {
            await CheckTokenAndRefreshMenuAsync();
        }
        finally
        {
            // Extremely Important: Always resolve the lock at the absolute end of restoration
            mainPageModel.IsInitializing = false;
        }
    }

    public static async Task DisplaySnackbarAsync(string message)
    {
        // On Windows a modal alert is shown instead of the snackbar. Elsewhere the snackbar's Show
        // is awaited with a token that is never cancelled.
        if (OperatingSystem.IsWindows())
        {
            await ShowAlertAsync("Notification", message, "OK");
            return;
        }
        var cancellationTokenSource = new CancellationTokenSource();

        var snackbarOptions = new CommunityToolkit.Maui.Core.SnackbarOptions
        {
            BackgroundColor = Color.FromArgb("#FF3300"),
            TextColor = Colors.White,
            ActionButtonTextColor = Colors.Yellow,
            CornerRadius = new CornerRadius(0),
            Font = Microsoft.Maui.Font.SystemFontOfSize(18),
            ActionButtonFont = Microsoft.Maui.Font.SystemFontOfSize(14),
        };

        var snackbar = CommunityToolkit.Maui.Alerts.Snackbar.Make(
            message,
            null,               // ← no dismiss delegate
            "OK",
            null,               // ← no duration, stays until "OK" tapped
            snackbarOptions
        );

        await snackbar.Show(cancellationTokenSource.Token);
    }

    public static async Task DisplayToastAsync(string message)
    {
        // Toasts are skipped entirely on Windows. Elsewhere the short toast's Show gets a
        // cancellation token that expires after five seconds.
        if (OperatingSystem.IsWindows())
            return; // silently skip — sync down already shows counts on success

        var toast = CommunityToolkit.Maui.Alerts.Toast.Make(
            message,
            CommunityToolkit.Maui.Core.ToastDuration.Short,
            18);

        var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        await toast.Show(cts.Token);
    }
    
    // Call this from WelcomePageModel after login destinations are saved
    public async Task ReloadMenuAndSyncAsync()
    {
        // Runs the same check as at startup but leaves MainPageModel.IsInitializing alone. The
        // menu build and the sync run again only if ResetMenuState has cleared their guards.
        await CheckTokenAndRefreshMenuAsync();
    }

    // Call this on logout to allow menu to rebuild on next login
    public void ResetMenuState() { _hasSetUpMenu = false; _hasSyncedThisSession = false; }

    /// <summary>
    /// Reads the token and its expiry in parallel and applies the same validity rule as
    /// SyncUpThenDownAsync. An invalid or expired token only switches the header back to signed-out
    /// and leaves the menus as they are.
    /// </summary>
    private async Task CheckTokenAndRefreshMenuAsync()
    {
        var tokenTask = SecureStorage.GetAsync("auth_token");
        var expiryTask = SecureStorage.GetAsync("auth_token_expiry");
        await Task.WhenAll(tokenTask, expiryTask);

        var token = tokenTask.Result;
        var expiryString = expiryTask.Result;

        if (!string.IsNullOrEmpty(token) &&
            DateTime.TryParse(expiryString, null,
                System.Globalization.DateTimeStyles.RoundtripKind, out var expiry) &&
            expiry > DateTime.UtcNow)
        {
            // Reload all Shell flyout structures from local DB
            RefreshMenuVisibility();
            // This sets _isLoggedIn synchronously before the UI work is dispatched, so
            // UpdateStatusUI sees the new login state straight away.
            ShowLogoutButton(true);
            // The session's season from the device, for a restart, an offline sign-in or a sync that downloads nothing.
            await _currentSessionService.LoadAsync();

            // Run sync routine once and cache email and roles
            var emailTask = SecureStorage.GetAsync("auth_email");
            var rolesTask = GetUserRolesAsync();
            // The email and roles are fetched together, then passed to both the sync routine and
            // the menu builder.
            await Task.WhenAll(emailTask, rolesTask);
            var userEmail = emailTask.Result;
            var userRoles = rolesTask.Result;

            // Sync down and menu setup are now independent — prevents sync failure from blocking menu rebuild
            if (!_hasSyncedThisSession)
            {
                _hasSyncedThisSession = true; // set before async call to prevent re-entry
                // Fire-and-forget: the menu build below does not wait for the sync to finish.
                _ = RunSyncRoutineAsync(userEmail, userRoles);
            }

            // Always attempt menu setup independently of sync state.
            // Guarded by _hasSetUpMenu — only runs once per login session.
            if (!_hasSetUpMenu)
            {
                try
                {
                    _hasSetUpMenu = true;
                    await BuildMultiRoleMenuAsync(userRoles, userEmail);
                }
                catch (Exception ex)
                {
                    _hasSetUpMenu  = false; // allow retry on next CheckTokenAndRefreshMenuAsync call
                    System.Console.WriteLine($"[AppShell] Menu build failed: {ex.Message}");
                }
            }
        }
        else
        {
            // Clears _isLoggedIn, hides Sync Now and brings back the logo header in place of the
            // profile header.
            ShowLogoutButton(false);
        }
    }

    /// <summary>
    /// Switches the flyout header between its signed-in and signed-out parts. The element updates
    /// run later on the main thread, but _isLoggedIn changes immediately.
    /// </summary>
    private void ShowLogoutButton(bool isVisible)
    {
        _isLoggedIn = isVisible;

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            var logoutButton = this.FindByName<Grid>("LogoutButton");
            var signInButton = this.FindByName<Microsoft.Maui.Controls.Button>("SignInButton");
            if (logoutButton != null) logoutButton.IsVisible = isVisible;
            if (signInButton != null) signInButton.IsVisible = !isVisible;

            // Show Profile header and hide LogoHeader during active sessions
            var profileHeader = this.FindByName<VerticalStackLayout>("ProfileHeader");
            var logoHeader = this.FindByName<Image>("LogoHeader");
            if (profileHeader != null)
            {
                profileHeader.IsVisible = isVisible;
                if (isVisible)
                {
                    // A missing user_name leaves the profile label empty.
                    var userName = await SecureStorage.GetAsync("user_name");
                    var nameLabel = this.FindByName<Label>("ProfileNameLabel");
                    if (nameLabel != null) nameLabel.Text = userName ?? string.Empty;
                }
            }
            if (logoHeader != null) logoHeader.IsVisible = !isVisible;

            // Show Sync Now button only when logged in
            var syncNowContainer = this.FindByName<Border>("SyncNowContainer");
            if (syncNowContainer is not null)
            {
                if (isVisible)
                {
                    var userRoles = await GetUserRolesAsync();
                    // True when the roles contain either AffiliateAdmin or TeamManagerCoach,
                    // compared ignoring case.
                    _isAffiliateAdmin = userRoles.Contains(AuthenticationRole.AffiliateAdmin, StringComparer.OrdinalIgnoreCase)
                                     || userRoles.Contains(AuthenticationRole.TeamManagerCoach, StringComparer.OrdinalIgnoreCase);
                    // Unlike UpdateStatusUI, this reads the live state from the service rather
                    // than a value passed in.
                    syncNowContainer.IsVisible = _connectivityService.IsOnline
                                              && !_connectivityService.IsOfflineForced;
                }
                else
                {
                    _isAffiliateAdmin = false;
                    syncNowContainer.IsVisible = false;
                }
            }
        });
    }

    /// <summary>
    /// Only a non-empty auth_token is checked, not its expiry. Without a token the tap is ignored;
    /// otherwise a placeholder alert is shown.
    /// </summary>
    private async void OnMyProfileTapped(object sender, EventArgs e)
    {
        var token = await SecureStorage.GetAsync("auth_token");
        if (string.IsNullOrEmpty(token)) return;
        await ShowAlertAsync("My Profile", "Profile page coming soon!", "OK");
    }
}
