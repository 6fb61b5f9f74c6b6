using WelvaDor.Data;
using CalraNex.Models;
using CalraNex.Services;
#if WINDOWS
using CalraNex.Platforms.Windows;
#endif

namespace CalraNex
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();

            // Configure shell flyout behavior
            FlyoutBehavior = FlyoutBehavior.Locked;  // Always visible on desktop
            FlyoutWidth = 280;                        // Standard sidebar width
            FlyoutHeaderBehavior = FlyoutHeaderBehavior.Scroll;
            // Title shown in title bar and flyout - ensure this is set and consistent
            Title = "Chakka";
            
            // Update UI based on login status
            UpdateLoginUI();
            
            // Build flyout menu
            BuildFlyoutMenu();
            
            // Subscribe to authentication state changes
            var apiClient = ServiceUtility.GetApiClient();
            apiClient.AuthenticationStateChanged += OnAuthenticationStateChanged;
            
            // Also subscribe to connectivity changes to refresh UI marks
            var offlineManager = apiClient.GetOfflineManager();
            offlineManager.OnConnectivityChanged += (sender, e) => 
            {
                MainThread.BeginInvokeOnMainThread(() => UpdateAppStatusIndicator());
            };
            
            // Initial status check on startup
            Task.Run(() => CheckInitialServerStatus());
        }
        
        /// <summary>
        /// Checks the initial server/offline status on app startup
        /// </summary>
        private async void CheckInitialServerStatus()
        {
            // Small delay to let UI fully initialize first
            await Task.Delay(500);
            await UpdateAppStatusIndicatorAsync();
        }
        
        /// <summary>
        /// Shows the route-to-page-content mapping for debugging.
        /// </summary>
        private async void ShowDebugRoutesCommand(object? sender, TappedEventArgs e)
        {
            try
            {
                var allRoutePages = new[]
                {
                    // Login & Main
                    "login", "main",
                    // Admin - Orgs
                    "admin/provision-member", "admin/manage-permissions", "admin/org-management",
                    // MD - Organizations & Users
                    "md/organizations", "md/officers", "md/manage-officers",
                    "md/clubs", "md/manage-clubs", "md/manage-users",
                    // MD - Developers
                    "md/manage-devs", "md/dev-assignments",
                    // MD - Analytics
                    "md/penetration", "md/page-analytics",
                    // Ranking
                    "year-in-review", "ranking-dashboard", "update-major-points",
                    "day-wise", "day-items", "first-aid",
                    // Meetings
                    "meetings", "participants", "attendance-entry",
                    // Developer Activity
                    "dev-activity-list", "dev-new-activity",
                    // Federation
                    "fed-officer-dashboard", "fed-ips-tracker",
                    // Programs
                    "programs/annual", "programs/monthly", "programs/club-status",
                    // Other
                    "subscription", "offline-management", "my-profile"
                };

                var lines = new System.Text.StringBuilder();
                lines.AppendLine("ROUTE → PAGE CONTENT MAPPING");
                lines.AppendLine("=".PadRight(70, '=') + "\n");

                foreach (var route in allRoutePages)
                {
                    var pageName = MainPage.GetPageNameFromRouteStatic(route);
                    lines.AppendLine($"Route: {route}");
                    lines.AppendLine($"  → Page: {pageName}");
                    lines.AppendLine();
                }

                var page = Application.Current?.MainPage ?? this;
                await page.DisplayAlert("🗺️ Route Mapping", lines.ToString(), "OK");
            }
            catch (Exception ex)
            {
                var page = Application.Current?.MainPage ?? this;
                await page.DisplayAlert("Error", $"Failed to show routes: {ex.Message}", "OK");
            }
        }

        /// <summary>
        /// Navigates to meeting's first page in the body area using shell navigation
        /// </summary>
        private void NavigateToMeetingsFirstPage()
        {
            try
            {
                // Use Shell's native navigation to navigate within the Shell content area
                // This will push the route to the navigation stack, and Shell's built-in
                // navigation event will notify the NavigationHost to update its content
                _ = Shell.Current.GoToAsync("meetings");
            }
            catch (Exception ex)
            {
                ApiErrorHandlingHelper.LogError(ex, nameof(AppShell), "Failed to navigate to meeting's first page");
            }
        }
        
        /// <summary>
        /// Called when authentication state changes
        /// </summary>
        private void OnAuthenticationStateChanged(object? sender, AuthenticationStateChangedEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine($"[AppShell] Auth state changed: IsLoggedIn={e.IsLoggedIn}");

            // Handle UI updates on main thread
            MainThread.BeginInvokeOnMainThread(() => UpdateLoginUI());
        }

        /// <summary>
        /// Builds flyout menu (all pages accessible from UserDashboardPage cards + global menu)
        /// </summary>
        private async void BuildFlyoutMenu()
        {
            // Clear existing items
            Items.Clear();
            
            var loginResponse = ServiceUtility.GetLoginResponse();
            if (loginResponse == null)
            {
                System.Diagnostics.Debug.WriteLine("[AppShell] Not logged in - flyout empty");
                return;
            }

            // All pages are accessible via:
            // 1. UserDashboardPage cards (role-based)
            // 2. Hamburger menu (Navigation menu)
            
            System.Diagnostics.Debug.WriteLine($"[AppShell] Using unified navigation with UserDashboardPage - no flyout items needed");
        }

        /// <summary>
        /// Creates a TapGestureRecognizer that navigates using Shell.GoToAsync.
        /// RelativeRouteEnabled = false ensures absolute routing;
        /// only one route needs '//' prefix.
        /// </summary>
        private TapGestureRecognizer CreateTap(string absoluteRoute)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += async (s, e) => await Shell.Current.GoToAsync(absoluteRoute, false);
            return tap;
        }

        /// <summary>
        /// Updates UI elements based on login status
        /// </summary>
        private void UpdateLoginUI()
        {
            var loginResponse = ServiceUtility.GetLoginResponse();
            bool isLoggedIn = loginResponse != null;

            // Single check: show profile or logo (one only)
            System.Diagnostics.Debug.WriteLine($"[AppShell] UpdateLoginUI: isLoggedIn={isLoggedIn}, found ProfileNameLabel={ProfileNameLabel != null}");
            if (ProfileHeader != null && LogoHeader != null)
            {
                ProfileHeader.IsVisible = isLoggedIn;
                LogoHeader.IsVisible = !isLoggedIn;
                
                if (isLoggedIn && ProfileNameLabel != null)
                {
                    ProfileNameLabel.Text = loginResponse.UserFullName;
                    System.Diagnostics.Debug.WriteLine($"[AppShell] ✓ Posted: {loginResponse.UserFullName}");
                }
            }
            
            // Toggle sync container visibility (hidden on dashboard pages)
            if (SyncNowContainer != null)
            {
                SyncNowContainer.IsVisible = isLoggedIn && !MainPage.IsOnDashboardPage;
                if (SyncNowContainer.IsVisible)
                {
                    UpdateSyncButtonAppearance();
                }
            }

            // Refresh app status indicator (not on dashboard pages)
            if (isLoggedIn && !MainPage.IsOnDashboardPage)
            {
                _ = UpdateAppStatusIndicatorAsync();
            }
            
            // Show/hide login / logout buttons
            if (SignInButton != null)
                SignInButton.IsVisible = !isLoggedIn;
            if (LogoutButton != null)
                LogoutButton.IsVisible = isLoggedIn;
            
            // Show/hide flyout header
            FlyoutHeaderBehavior = isLoggedIn ? FlyoutHeaderBehavior.Fixed : FlyoutHeaderBehavior.Scroll;

            System.Diagnostics.Debug.WriteLine($"[AppShell] UI updated - LoggedIn: {isLoggedIn}, UserName: {loginResponse?.UserFullName ?? "N/A"}");
        }
        
        /// <summary>
        /// Updates the sync button appearance based on server reachability
        /// </summary>
        public async void UpdateSyncButtonAppearance()
        {
            try
            {
                // Check if user is logged in
                var loginResponse = ServiceUtility.GetLoginResponse();
                bool isLoggedIn = loginResponse != null && !string.IsNullOrEmpty(loginResponse.UserName);
                
                if (SyncNowContainer != null)
                {
                    SyncNowContainer.IsVisible = isLoggedIn;
                }
                
                if (!isLoggedIn)
                {
                    return; // Don't update the indicator if not logged in
                }
                
                var offlineManager = ServiceUtility.Client.GetOfflineManager();
                var serverIsOnline = await offlineManager.IsServerReachableAsync();
                
                // UpdateStatusIndicator() handles appearance based on server reachability
                UpdateStatusIndicator();
            }
            catch (Exception ex)
            {
                ApiErrorHandlingHelper.LogError(ex, nameof(AppShell), "Failed to update sync button appearance");
            }
        }
        
        /// <summary>
        /// Updates app status indicator
        /// </summary>
        private async Task UpdateAppStatusIndicatorAsync()
        {
            try
            {
                // Check if user is logged in (use AuthenticationService since it's more reliable at startup)
                var loginResponse = ServiceUtility.GetLoginResponse();
                bool isLoggedIn = loginResponse != null && !string.IsNullOrEmpty(loginResponse.UserName);
                UpdateAppStatusIndicatorUI(isLoggedIn);
                
                if (!isLoggedIn)
                {
                    System.Diagnostics.Debug.WriteLine("[AppShell] UpdateAppStatusIndicator: Not logged in, skipping server check");
                    return;
                }
                
                var offlineManager = ServiceUtility.Client.GetOfflineManager();
                var serverIsOnline = await offlineManager.IsServerReachableAsync();
                System.Diagnostics.Debug.WriteLine($"[AppShell] UpdateAppStatusIndicator: serverIsOnline={serverIsOnline}");
                UpdateStatusIndicator();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error updating app status indicator: {ex.Message}");
            }
        }
        
        // Fire-and-forget version - doesn't await, just starts the check and returns immediately
        private void UpdateAppStatusIndicator() => _ = UpdateAppStatusIndicatorAsync();

        /// <summary>
        /// Shows a resync prompt dialog with three standard sync options.
        /// If the user selects "Defer", enters a pending-resync state that
        /// prompts again on next login.
        /// </summary>
        private async Task ShowResyncPromptAsync(string message = "")
        {
            try
            {
                var apiClient = ServiceUtility.GetApiClient();
                if (!apiClient.ResolveCurrentSyncMarker().SuggestResync()) return;

                var displayMessage = string.IsNullOrWhiteSpace(message)
                    ? apiClient.ResolveCurrentSyncMarker().GetSuggestionMessage()
                    : message;

                var page = Application.Current?.Windows?.FirstOrDefault()?.Page;
                if (page == null) return;

                var choice = await page.DisplayActionSheet(
                    $"{displayMessage}\n\nChoose how to update:",
                    "Defer",
                    null,
                    "Download missing data from server (not modifying local data)",
                    "Upload unsynced data to the server and download from the server",
                    "Wipe out local data and match server");

                switch (choice)
                {
                    case "Download missing data from server (not modifying local data)":
                        System.Diagnostics.Trace.WriteLine($"{nameof(AppShell)} Executing Option 1");
                        Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread()?.Dispatch(async () =>
                        {
                            var apiClient = ServiceUtility.GetApiClient();
                            await apiClient.RunSyncStrategyAsync(SyncStrategy.Option1);
                        });
                        break;
                    case "Upload unsynced data to the server and download from the server":
                        System.Diagnostics.Trace.WriteLine($"{nameof(AppShell)} Executing Option 2");
                        Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread()?.Dispatch(async () =>
                        {
                            var apiClient = ServiceUtility.GetApiClient();
                            await apiClient.RunSyncStrategyAsync(SyncStrategy.Option2);
                        });
                        break;
                    case "Wipe out local data and match server":
                        System.Diagnostics.Trace.WriteLine($"{nameof(AppShell)} Executing Option 3");
                        Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread()?.Dispatch(async () =>
                        {
                            var apiClient = ServiceUtility.GetApiClient();
                            await apiClient.RunSyncStrategyAsync(SyncStrategy.Option3);
                        });
                        break;
                    case "Defer":
                        // Enter pending-resync state — will prompt again on next login
                        ServiceUtility.SetPendingResync(true);
                        _ = UpdateAppStatusIndicatorAsync();
                        break;
                }
            }
            catch (Exception ex)
            {
                ApiErrorHandlingHelper.LogError(ex, nameof(AppShell), "Failed to show resync prompt");
            }
        }

        /// <summary>
        /// Shows a brief toast-like notification
        /// </summary>
        private async Task ShowSyncNotificationAsync(string message)
        {
            try
            {
                var page = Application.Current?.Windows?.FirstOrDefault()?.Page;
                if (page != null)
                {
                    await page.DisplayAlert(
                        "Sync",
                        message,
                        "OK");
                }
            }
            catch (Exception ex)
            {
                ApiErrorHandlingHelper.LogError(ex, nameof(AppShell), "Failed to show sync notification");
            }
        }
        
        /// <summary>
        /// Updates the UI elements of the app status indicator
        /// </summary>
        private void UpdateAppStatusIndicatorUI(bool isLoggedIn)
        {
            // Check visibility based on user role
            var loginResponse = ServiceUtility.GetLoginResponse();
            bool isFederationOfficer = ApiErrorHandlingHelper.IsFederationAdmin(loginResponse);
            bool isVisible = isLoggedIn && !MainPage.IsOnDashboardPage;

            System.Diagnostics.Debug.WriteLine($"[AppShell] UpdateAppStatusIndicatorUI: isLoggedIn={isLoggedIn}, isFederationOfficer={isFederationOfficer}, isOnDashboardPage={MainPage.IsOnDashboardPage}, isVisible={isVisible}, HasIndicator={AppStatusIndicator != null}, HasLabel={AppStatusLabel != null}");

            if (!isVisible)
            {
                System.Diagnostics.Debug.WriteLine($"[AppShell] AppStatusIndicator update skipped (not logged in or on dashboard page)");
                return;
            }
            
            if (AppStatusIndicator == null || AppStatusLabel == null)
            {
                System.Diagnostics.Debug.WriteLine($"[AppShell] AppStatusIndicator exists, but controls are null - indicator excluded from visual tree");
                return;
            }
            
            var resyncPending = ServiceUtility.IsResyncPending();
            var serverConnected = ServiceUtility.GetOfflineManager().IsServerConnected;

            System.Diagnostics.Debug.WriteLine($"[AppShell] UpdateAppStatusIndicatorUI: resyncPending={resyncPending}, serverConnected={serverConnected}");

            if (resyncPending && !serverConnected)
            {
                // Pending resync + OFFLINE: user must decide — orange dot, "Resync pending"
                AppStatusIndicator.Fill = Microsoft.Maui.Graphics.Colors.Orange;
                AppStatusLabel.Text = "Resync pending";
                AppStatusLabel.TextColor = Microsoft.Maui.Graphics.Colors.Orange;
                System.Diagnostics.Debug.WriteLine($"[AppShell] AppStatusIndicator UI set to PENDING RESYNC (orange)");
            }
            else if (resyncPending && serverConnected)
            {
                // Pending resync + ONLINE: banner present but sync not triggered — amber dot
                // Tapping the banner will run Option1 (no user decision needed in this scenario).
                AppStatusIndicator.Fill = Microsoft.Maui.Graphics.Colors.Yellow;
                AppStatusLabel.Text = "Update available";
                AppStatusLabel.TextColor = Microsoft.Maui.Graphics.Colors.Orange;
                System.Diagnostics.Debug.WriteLine($"[AppShell] AppStatusIndicator UI set to UPDATE AVAILABLE (amber, online)");
            }
            else if (serverConnected)
            {
                AppStatusIndicator.Fill = Microsoft.Maui.Graphics.Colors.Blue;
                AppStatusLabel.Text = "Server";
                AppStatusLabel.TextColor = Microsoft.Maui.Graphics.Colors.Blue;
                System.Diagnostics.Debug.WriteLine($"[AppShell] AppStatusIndicator UI set to SERVER (blue)");
            }
            else
            {
                AppStatusIndicator.Fill = Microsoft.Maui.Graphics.Colors.Red;
                AppStatusLabel.Text = "Offline";
                AppStatusLabel.TextColor = Microsoft.Maui.Graphics.Colors.Red;
                System.Diagnostics.Debug.WriteLine($"[AppShell] AppStatusIndicator UI set to OFFLINE (red)");
            }
        }

        /// <summary>
        /// Updates the status indicator appearance (legacy sync version for non-async calls)
        /// </summary>
        private void UpdateStatusIndicator()
        {
            var loginResponse = ServiceUtility.GetLoginResponse();
            bool isLoggedIn = loginResponse != null;
            UpdateAppStatusIndicatorUI(isLoggedIn);
        }
    }
}
