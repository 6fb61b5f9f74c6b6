/*
 * Handles the session side of the shell: signing out, signing in, a forced full re-sync, and
 * rebuilding the flyout menu for the signed-in user's roles. Logout may first push pending member
 * changes to the server. It then removes the auth keys from SecureStorage, resets the session
 * flags and swaps the window's page for a new AppShell. Each full menu builder clears the role
 * items with ClearMenuItems, which keeps the hidden MainPage item, adds FlyoutItems whose pages
 * are built from MauiProgram.ServiceProvider when first shown, and then navigates to its landing
 * route. The sync routine and the builders share the _hasSetUpMenu, _hasTechTableInMenu and
 * _hasUmpireInMenu fields, and roles come from the comma-separated "user_roles" key.
 */
using CalraNex.Pages;
using CalraNex.Pages.FederationAdmin;
using CalraNex.PageModels;
using CalraNex.PageModels.FederationOfficial;
using CalraNex.Services;
using CalraNex.Pages.TechTable;
using CalraNex.Pages.Umpire;
using CalraNex.Pages.FederationOfficial;
using CalraNex.Helpers;
using WelvaDor.Data.Constants;
using System.Diagnostics;
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;
using CalraNex.Extensions;
using CalraNex.Pages.AffiliateAdmin;

namespace CalraNex;

public partial class AppShell : Shell
{
    /// <summary>
    /// This is an async void event handler, so the outer catch is the only place a failure
    /// surfaces. Every path that does not throw ends in PerformLogoutAsync.
    /// </summary>
    private async void OnLogoutClicked(object sender, TappedEventArgs e)
    {
        try
        {
            // Check for unsynced changes before logging out
            if (_connectivityService.IsOnline)
            {
                // The pending count is only fetched while online. Offline users skip the prompt
                // and are signed out at once.
                int pendingCount = await _dataSyncUpService.GetPendingUpdateCountAsync();
                if (pendingCount > 0)
                {
                    // True means sync first and false means sign out directly. Either answer still
                    // leads to the logout below.
                    bool syncFirst = await ConfirmAsync(
                        "Unsynced Changes",
                        $"You have {pendingCount} unsynced change(s). Sync to the server before signing out?",
                        "Sync & Sign Out",
                        "Sign Out Anyway");

                    if (syncFirst)
                    {
                        try
                        {
                            // Sync-up needs the local member row for the stored email. If there is
                            // no email or no matching member, nothing is pushed and no message is
                            // shown.
                            string? userEmail = await SecureStorage.GetAsync("auth_email");
                            if (!string.IsNullOrWhiteSpace(userEmail))
                            {
                                // This service is resolved from the container at call time rather
                                // than held in a field.
                                var memberService = MauiProgram.ServiceProvider.GetRequiredService<ISqliteCurrentSeasonMemberService>();
                                var member = await memberService.GetByEmailAsync(userEmail);
                                if (member != null)
                                    await _dataSyncUpService.SyncUpMembersAsync(member);
                            }
                        }
                        catch (Exception syncEx)
                        {
                            // A failed sync is logged and reported, but it does not stop the
                            // logout that follows.
                            System.Console.WriteLine($"Sync before logout failed: {syncEx.Message}");
                            await ShowAlertAsync("Sync Failed", "Could not sync all changes. Logging out anyway.", "OK");
                        }
                    }
                }
            }

            // Runs whether or not the sync was offered, chosen or successful.
            await PerformLogoutAsync();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Error during logout: {ex.Message}");
            await ShowAlertAsync("Error", "An error occurred during logout.", "OK");
        }
    }

    /// <summary>
    /// Public, so other code can sign the user out without the prompt or the sync step from the
    /// flyout handler.
    /// </summary>
    public async Task PerformLogoutAsync()
    {
        // Clear all stored auth data
        SecureStorage.Remove("auth_token");
        SecureStorage.Remove("auth_token_expiry");
        SecureStorage.Remove("auth_email");
        SecureStorage.Remove("auth_role");  // Also remove legacy role on logout
        SecureStorage.Remove("user_role");  // Also remove this in case it was stored
        SecureStorage.Remove("user_roles");  // Clear roles on logout
        // These keys are separate from "auth_email", which the sync paths in this class read.
        SecureStorage.Remove("user_name");
        SecureStorage.Remove("user_email");
        SecureStorage.Remove("current_calendar_season_id");
        SecureStorage.Remove("is_federation_official");  // Clear federation official status

        System.Console.WriteLine("User logged out successfully");

        // Reset sync flag for next login
        _hasSyncedThisSession = false;
        _hasSetUpMenu = false;  // Reset so sync will build proper menu after new login

        // Hide logout button (tech tables have no logout)
        ShowLogoutButton(false);

        // Refresh the AppShell on main thread to show login page
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // Swapping the root page for a new AppShell discards the current flyout items and
            // navigation stack. Only the first window is replaced, and if there is no window the
            // old shell stays.
            if (Application.Current?.Windows.Count > 0)
            {
                Application.Current.Windows[0].Page = new AppShell();
            }
        });
    }

    /// <summary>
    /// Navigation happens in two steps so that "login" is pushed onto the stack of the "//main"
    /// item. Back from the login page then lands on the home page.
    /// </summary>
    private async void OnSignInClicked(object sender, EventArgs e)
    {
        try
        {
            // The flyout is closed before navigating so that it does not stay open over the new
            // page.
            Shell.Current.FlyoutIsPresented = false;

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Give the flyout animation time to start closing
                await Task.Delay(200);

                // The absolute route resets navigation to the main item before the login page is
                // pushed.
                await Shell.Current.GoToAsync("//main");

                // Give the Home page time to settle on the back stack
                await Task.Delay(300);

                // A relative route, so it is pushed on top of "//main" rather than replacing it.
                await Shell.Current.GoToAsync("login");
            });
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Error navigating to login: {ex.Message}");
            await ShowAlertAsync("Error", "An error occurred while navigating to login.", "OK");
        }
    }

    /// <summary>
    /// Hard sync — after confirmation, forces a full re-sync from the server,
    /// ignoring the last-sync date check. Unsynced local data may be overwritten.
    /// </summary>
    private async void OnSyncNowClicked(object sender, TappedEventArgs e)
    {
        // The flyout is closed first so that the confirmation dialog is not shown behind it.
        Shell.Current.FlyoutIsPresented = false;

        bool confirm = await ConfirmAsync(
            "⚠\uFE0F Hard Sync",
            "This will force a full re-sync from the server.\n\n" +
            "• The last-sync date check will be ignored.\n" +
            "• Any pending local change restrictions will be bypassed.\n\n" +
            "Unsynced local data may be overwritten. Do you want to continue?",
            "Hard Sync",
            "Cancel");

        // Cancelling leaves local data and the sync state untouched.
        if (!confirm)
            return;

        try
        {
            string? userEmail = await SecureStorage.GetAsync("auth_email");
            // The email may be null when no "auth_email" is stored; it is passed to the sync
            // service as is.
            var userRoles = await GetUserRolesAsync();
            await _dataSyncDownService.RunHardSyncAsync(userEmail, userRoles);
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[HardSync] Error: {ex.Message}");
            // Unlike the logout errors, the exception text is shown to the user.
            await ShowAlertAsync("Sync Error", $"Hard sync failed: {ex.Message}", "OK");
        }
    }

    /// <summary>
    /// Only removes the role items and resets the two in-menu flags. No items are added here, so
    /// the hidden MainPage item is all that remains.
    /// </summary>
    private void RefreshMenuVisibility()
    {
        try
        {
            // Clear existing flyout items safely
            ClearMenuItems();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Error occurred while managing flyout items: {ex.Message}");
        }
    }

    /// <summary>
    /// Runs the down-sync and then adjusts the menu in two stages. The affiliate admin menu is
    /// built first, and an assigned umpire then gets the multi-role menu built on top of that.
    /// </summary>
    private async Task RunSyncRoutineAsync(string? userEmail, IReadOnlyList<string> userRoles)
    {
        try
        {
            await _dataSyncDownService.RunSyncRoutineAsync(userEmail, userRoles);
            
            // After sync completes, update menu based on user roles
            var rolesList = userRoles as IReadOnlyList<string>;
            
            // Affiliate admin
            if (rolesList != null && rolesList.Contains(AuthenticationRole.AffiliateAdmin, StringComparer.OrdinalIgnoreCase))
            {
                // Build menu on the main thread
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await DoAffiliateAdministratorMenuAsync(userEmail ?? string.Empty, isAffiliateAdminOfficial: false);
                });
            }

            // Assigned umpire (synced from backend, stored in secure storage)
            bool isAssignedUmpire = !_hasUmpireInMenu && await IsUserAssignedAsUmpireAsync(userEmail);
            
            if (isAssignedUmpire)
            {
                _hasSetUpMenu = false;  // Reset so DoMultiRoleMenuAsync will build the menu
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    try
                    {
                        // Passes a copy of the roles, or an empty list when none were given, along
                        // with an empty email instead of null.
                        await BuildMultiRoleMenuAsync(rolesList?.ToList() ?? new List<string>(), userEmail ?? string.Empty);
                    }
                    finally
                    {
                        // The flag is set even if the build throws. That exception then reaches
                        // the outer catch and is only logged.
                        _hasSetUpMenu = true;
                    }
                });
            }

        }
        catch (Exception ex)
        {
            // Failures in the sync or the menu build are logged and not rethrown, so the caller
            // cannot tell they happened.
            System.Console.WriteLine($"Error occurred while syncing: {ex.Message}");
        }
    }

    /// <summary>
    /// Never sets e.Cancel, so every shell navigation proceeds.
    /// </summary>
    private void OnShellNavigating(object? sender, ShellNavigatingEventArgs e)
    {
        // Allow all navigation
    }

    /// <summary>
    /// Builds the six federation admin items on the main thread, then navigates to the dashboard.
    /// Here the routes sit on the FlyoutItems rather than on their ShellContent.
    /// </summary>
    private async Task DoFederationAdministratorMenuAsync(string userEmail)
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // Clear existing flyout items safely
            ClearMenuItems();

            // The "as" cast yields null when the resource is not an ImageSource, which leaves the
            // item without an icon.
            Items.Add(new FlyoutItem
            {
                Title = "Dashboard",
                Icon = Application.Current?.Resources["IconDashboard"] as ImageSource,
                Route = "federationadminlanding",
                Items =
                {
                    new ShellContent
                    {
                        // This template builds the page from its type alone. The other items below
                        // create their page through a factory that resolves a page model from the
                        // container.
                        ContentTemplate = new DataTemplate(typeof(FederationAdminLandingPage))
                    }
                }
            });

            Items.Add(new FlyoutItem
            {
                Title = "Broadcasts",
                Route = "federationbroadcasts",
                Items =
                {
                    new ShellContent
                    {
                        // A factory template defers creating the page and its model until the item
                        // is first shown.
                        ContentTemplate = new DataTemplate(() =>
                            new FederationBroadcastsPage(
                                MauiProgram.ServiceProvider.GetRequiredService<FederationBroadcastsPageModel>()))
                    }
                }
            });

            Items.Add(new FlyoutItem
            {
                Title = "Affiliate Leagues",
                Route = "federationaffiliateleagues",
                Items =
                {
                    new ShellContent
                    {
                        ContentTemplate = new DataTemplate(() =>
                            new FederationAdminAffiliateLeaguesPage(
                                MauiProgram.ServiceProvider.GetRequiredService<FederationAdminAffiliateLeaguesPageModel>()))
                    }
                }
            });

            Items.Add(new FlyoutItem
            {
                Title = "Affiliate Administrators",
                Route = "federationaffiliateadministrators",
                Items =
                {
                    new ShellContent
                    {
                        ContentTemplate = new DataTemplate(() =>
                        {
                            try
                            {
                                // A new scope is created for each page instance so that its page
                                // model's scoped services live with the page. The scope is
                                // disposed when the page unloads.
                                var scope = MauiProgram.ServiceProvider.CreateScope();
                                var page = new FederationAffiliateAdministratorsPage(
                                    scope.ServiceProvider.GetRequiredService<FederationAffiliateAdministratorsPageModel>());
                                page.Unloaded += (_, _) => scope.Dispose();
                                return page;
                            }
                            catch (Exception ex)
                            {
                                // Logs the failure with its stack trace to the file log, then
                                // rethrows so the shell still sees the error.
                                FileLogger.Log($"[AppShell] FederationAffiliateAdministratorsPage failed: {ex.Message}\n{ex.StackTrace}");
                                throw;
                            }
                        })
                    }
                }
            });

            Items.Add(new FlyoutItem
            {
                Title = "Federation Members",
                Route = "federationadminmembers",
                Items =
                {
                    new ShellContent
                    {
                        ContentTemplate = new DataTemplate(() =>
                            new FederationAdminMemberPage(
                                MauiProgram.ServiceProvider.GetRequiredService<FederationAdminMembersPageModel>()))
                    }
                }
            });

            Items.Add(new FlyoutItem
            {
                Title = "Federation Officials",
                Route = "federationofficialpage",
                Items =
                {
                    new ShellContent
                    {
                        ContentTemplate = new DataTemplate(() =>
                            new FederationOfficialsPage(
                                MauiProgram.ServiceProvider.GetRequiredService<FederationOfficialPageModel>()))
                    }
                }
            });

        });

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // This absolute route matches the Dashboard item's Route above, selecting it after the
            // rebuild.
            await Shell.Current.GoToAsync("//federationadminlanding");
        });
    }
    
    // Helper method to create FlyoutItem glyph icons
    private static FontImageSource CreateFlyoutIcon(string glyph)
    {
        // Returns a new FontImageSource on every call, so no icon instance is shared between an
        // item and its content. Callers pass a code point from the FluentUI font.
        return new FontImageSource
        {
            Glyph = glyph,
            FontFamily = "FluentUI",
            Color = Color.FromArgb("#C3C3C3"),
            Size = 20
        };
    }
	
    /// <summary>
    /// Builds three affiliate admin items and navigates to their landing page. Unlike the
    /// federation menu, routes are set on the ShellContent, and an error while clearing is logged
    /// without stopping the items from being added.
    /// </summary>
    private async Task DoAffiliateAdministratorMenuAsync(string userEmail, bool isAffiliateAdminOfficial)
    {
        // Build menu for Affiliate Admin directly (no state/root tokens needed)
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // Clear existing flyout items safely
            try
            {
                ClearMenuItems();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Error occurred while managing flyout items: {ex.Message}");
            }

            Items.Add(new FlyoutItem
            {
                Title = "Dashboard",
                Icon = CreateFlyoutIcon("\uE4B5"),
                Items =
                {
                    new ShellContent 
                    { 
                        Title = "Dashboard", 
                        Route = "affiliateadminlanding",
                        Icon = CreateFlyoutIcon("\uE4B5"),
                        ContentTemplate = new DataTemplate(() => 
                            new AffiliateAdminLandingPage(
                                MauiProgram.ServiceProvider.GetRequiredService<AffiliateAdminLandingPageModel>()))
                    }
                }
            });

            Items.Add(new FlyoutItem
            {
                Title = "Teams",
                Icon = CreateFlyoutIcon("\uF5B9"),
                Items =
                {
                    new ShellContent
                    {
                        Title = "Teams",
                        Route = "affiliateleagues",
                        Icon = CreateFlyoutIcon("\uF5B9"),
                        ContentTemplate = new DataTemplate(() => MauiProgram.ServiceProvider.GetRequiredService<AffiliateLeaguePage>())
                    }
                }
            });

            Items.Add(new FlyoutItem
            {
                Title = "Fixtures",
                Icon = CreateFlyoutIcon("\uE24F"),
                Items =
                {
                    new ShellContent
                    {
                        Title = "Fixtures",
                        Route = "affiliateadminfixtures",
                        Icon = CreateFlyoutIcon("\uE24F"),
                        ContentTemplate = new DataTemplate(() => MauiProgram.ServiceProvider.GetRequiredService<AffiliateAdminFixturePage>())
                    }
                }
            });

        });

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // Matches the Route of the Dashboard ShellContent added above.
            await Shell.Current.GoToAsync("//affiliateadminlanding");
        });
    }

    private async Task DoAffiliateAdminWithTechTableMenuAsync(string userEmail)
    {
    }
	
    /// <summary>
    /// Replaces the role items with a single "Home1" item that shows MainPage, then navigates
    /// inside the kept main item.
    /// </summary>
    private async Task DoMemberMenuAsync(string userEmail)
    {
        // Build menu for Member directly (no state/root tokens needed)
        await MainThread.InvokeOnMainThreadAsync(() =>
        {

            // Clear existing flyout items
            try
            {
                ClearMenuItems();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Error occurred while managing flyout items: {ex.Message}");
            }

            Items.Add(new FlyoutItem
            {
                Title = "Home1",
                Icon = Application.Current?.Resources["IconDashboard"] as ImageSource,
                Items = { new ShellContent 
                    { 
                        Title = "Home1", 
                        // No "main" route here: the hidden MainPage item that ClearMenuItems keeps has it.
                        ContentTemplate = new DataTemplate(() => MauiProgram.ServiceProvider.GetRequiredService<MainPage>())
                     }
                }
            });
        });

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // Navigates inside the kept "//main" item that ClearMenuItems does not remove, not to
            // the "Home1" item added above.
            await Shell.Current.GoToAsync("//main/memberlanding");
        });
    }

    /// <summary>
    /// Determines if the currently authenticated user is a federation official.
    /// Falls back to the cached "is_federation_official" flag when no officials are stored or on error.
    /// </summary>
    private async Task<bool> IsUserFederationOfficialAsync(string email)
    {
        // A blank email returns false without reading or writing the cached flag.
        if (string.IsNullOrWhiteSpace(email)) return false;

        try
        {
            // Direct: the logged-in email matches a federation official row
            var officials = (await _sqliteFederationOfficialService.GetSqliteFederationOfficialsAsync()).ToList();

            // With no official rows stored locally, the answer falls back to the flag written by
            // an earlier call. A missing flag counts as false.
            if (!officials.Any())
            {
                var cachedFlag = await SecureStorage.GetAsync("is_federation_official");
                return cachedFlag == "true";
            }

            // A direct email match is case-insensitive. Caching "true" lets later calls answer
            // true even when the table is empty or the lookup fails.
            if (officials.Any(o => string.Equals(o.MemberEmail, email, StringComparison.OrdinalIgnoreCase)))
            {
                await SecureStorage.SetAsync("is_federation_official", "true");
                return true;
            }

            // Check via member link: if this user is related to a member, see if that member is a federation official
            var currentMember = await _sqliteCurrentSeasonMemberService.GetByEmailAsync(email);
            var member = currentMember;

            // via linked member
            if (member?.FederationMemberV1Id.HasValue == true)
            {
                // Here the member's FederationMemberV1Id is compared with the officials' ids. The
                // result, true or false, is cached for later fallbacks.
                var viaCurrentMember = officials.Any(o => o.FederationMemberV1Id == member.FederationMemberV1Id!.Value);
                await SecureStorage.SetAsync("is_federation_official", viaCurrentMember ? "true" : "false");
                return viaCurrentMember;
            }

            // No email match and no linked member id, so the user is cached and returned as not an
            // official.
            await SecureStorage.SetAsync("is_federation_official", "false");
            return false;
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Error checking federation official status: {ex.Message}");
            // Use cached value as fallback
            var cachedFlag = await SecureStorage.GetAsync("is_federation_official");
            // On any error the cached flag decides. Only the exact string "true" counts, and a
            // missing key yields false.
            return cachedFlag == "true";
        }
    }

    /// <summary>
    /// Determines if the currently authenticated user is assigned as an umpire (cached "is_assigned_umpire" flag).
    /// </summary>
    private async Task<bool> IsUserAssignedAsUmpireAsync(string email)
    {
        // A blank email returns false without reading the cache.
        if (string.IsNullOrWhiteSpace(email)) return false;
        
        try
        {
            // Get cached value from SecureStorage (synced during login/security sync)
            var isUmpireFlag = await SecureStorage.GetAsync("is_assigned_umpire");
            // Only the cached flag is consulted, not any local table. A missing key is null and so
            // gives false.
            return isUmpireFlag == "true";
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Error checking umpire assignment status: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Unlike the other builders, this one appends its item without calling ClearMenuItems, so
    /// existing items stay. The flag is set on the main thread before navigation starts.
    /// </summary>
    private async Task DoTechTableOnlyMenuAsync(string userEmail, bool includeFederationAdmin = false)
    {
        // Add Tech Table menu item BEFORE navigating
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            _hasTechTableInMenu = true;
            
            Items.Add(new FlyoutItem
            {
                Title = "Tech Table",
                Icon = CreateFlyoutIcon("\uE24F")
            });
        });

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await Shell.Current.GoToAsync("//techtablelanding");
        });
    }



    /// <summary>
    /// Resets both in-menu flags and removes every top-level item whose sections do not contain
    /// MainShellContent.
    /// </summary>
    private void ClearMenuItems()
    {
        _hasTechTableInMenu = false;
        _hasUmpireInMenu = false;
        // The hidden MainPage item stays: "//main" is home, the member landing page and where
        // sign-in and a password change return to.
        foreach (var item in Items.Where(i => !i.Items.Any(s => s.Items.Contains(MainShellContent))).ToList())
            Items.Remove(item);
    }

    private bool ItemExists(string title)
    {
        // Titles are compared case-insensitively, and items with a null title never match.
        return Items.Any(item => item.Title?.Equals(title, StringComparison.OrdinalIgnoreCase) ?? false);
    }

    /// <summary>
    /// Reads roles from the comma-separated "user_roles" value. For example, "Member,
    /// AffiliateAdmin" splits into "Member" and " AffiliateAdmin", and trimming gives ["Member",
    /// "AffiliateAdmin"].
    /// </summary>
    private async Task<List<string>> GetUserRolesAsync()
    {
        // Get stored roles as comma-separated string
        var rolesString = await SecureStorage.GetAsync("user_roles");
        System.Console.WriteLine($"[GetUserRolesAsync] user_roles from SecureStorage: '{rolesString}'");
        
        if (string.IsNullOrEmpty(rolesString))
        {
            // Fallback: check for single role stored previously
            var singleRole = await SecureStorage.GetAsync("user_role");
            System.Console.WriteLine($"[GetUserRolesAsync] Fallback to single role: '{singleRole}'");
            // If "user_roles" is empty or absent, a stored "user_role" becomes a one-item list.
            // Otherwise the result is an empty list, never null.
            return !string.IsNullOrEmpty(singleRole) ? new List<string> { singleRole } : new List<string>();
        }
        
        var roles = rolesString.Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(r => r.Trim())
            .ToList();
        
        System.Console.WriteLine($"[GetUserRolesAsync] Parsed roles: {string.Join(", ", roles)}");
        return roles;
    }

    /// <summary>
    /// Storage is read again on every call, so the result follows the current stored roles. The
    /// role check is case-insensitive.
    /// </summary>
    private async Task<bool> HasRoleAsync(string role)
    {
        var roles = await GetUserRolesAsync();
        return roles.Contains(role, StringComparer.OrdinalIgnoreCase);
    }


}
