using CalraNex.Pages;
using CalraNex.PageModels;
using WelvaDor.Data.Constants;
using CalraNex.Services;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Maui.Views;

namespace CalraNex;

public partial class AppShell : Shell
{
	/// <summary>
	/// Builds the flyout for every role the user holds, in a fixed section order, then opens one
	/// start page. Role names are matched ignoring case.
	/// </summary>
	private async Task BuildMultiRoleMenuAsync(List<string> roles, string userEmail)
	{
		var hasAffiliateAdmin = roles.Contains(AuthenticationRole.AffiliateAdmin, StringComparer.OrdinalIgnoreCase);
		var hasTechTable = roles.Contains(AuthenticationRole.TechTable, StringComparer.OrdinalIgnoreCase);
		var hasFederationAdmin = roles.Contains(AuthenticationRole.FederationAdmin, StringComparer.OrdinalIgnoreCase);
		// True only when "Member" is the sole role; any second role, even one unrecognised here,
		// makes this false.
		var hasMemberOnly = roles.Contains("Member", StringComparer.OrdinalIgnoreCase) && roles.Count == 1;
		var hasTechTableAdmin = roles.Contains(AuthenticationRole.TechTableAdmin, StringComparer.OrdinalIgnoreCase);
		var hasTeamManagerCoach = roles.Contains(AuthenticationRole.TeamManagerCoach, StringComparer.OrdinalIgnoreCase);
		var hasUmpireRole = roles.Contains(AuthenticationRole.Umpire, StringComparer.OrdinalIgnoreCase);
		// This lookup is awaited before switching to the main thread, so the menu is built only
		// once the assignment check has finished.
		var isAssignedAsUmpire = await IsUserAssignedAsUmpireAsync(userEmail);
		var shouldShowUmpireMenu = hasUmpireRole || isAssignedAsUmpire;

		// Do UI operations on main thread
		await MainThread.InvokeOnMainThreadAsync(async () =>
		{
			try
			{
				// The menu is cleared first so that calling this again after a role change does
				// not stack a second copy of each role section.
				ClearMenuItems();
				Console.WriteLine("[BuildMultiRoleMenu] Menu items cleared");

				// These two build their role's own menu and clear the flyout first, so they come
				// before the other sections; the member's one also opens the member landing page.
				if (hasMemberOnly)
					await DoMemberMenuAsync(userEmail);

				if (hasFederationAdmin)
					await DoFederationAdministratorMenuAsync(userEmail);

				// Add menu items based on roles
				if (hasTechTable)
					DoTechTableOnlyMenuItems();

				if (hasTechTableAdmin)
					DoTechTableAdminMenuItems();

				if (hasAffiliateAdmin)
					DoAffiliateAdminMenuItems();

				if (hasFederationAdmin)
					DoFederationAdminMenuItems();

				if (hasTeamManagerCoach)
					AddTeamManagerCoachMenuItems();

				if (shouldShowUmpireMenu)
					DoUmpireMenuItems();

				// The flag passed here only decides whether Set OTP is added under Settings; it is
				// true for TechTable users and for anyone shown the umpire menu, whether by role
				// or by assignment.
				AddLoggedInMemberMenuItems(hasTechTable || shouldShowUmpireMenu);

				Console.WriteLine("[BuildMultiRoleMenu] ===== FINAL MENU ITEMS =====");
				foreach (var item in Items)
				{
					Console.WriteLine($"[BuildMultiRoleMenu]   - {item.Title} (Route: {item.Route})");
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine($"[BuildMultiRoleMenu] ERROR building multi-role menu: {ex.Message}");
				Console.WriteLine($"[BuildMultiRoleMenu] Stack trace: {ex.StackTrace}");
			}
		});

		// Navigate to default page
		Console.WriteLine("[BuildMultiRoleMenu] Navigating to default page...");
		// Navigation runs after the menu build even if building threw, because the catch above
		// only logs; the target route may then be missing from the shell.
		if (!hasMemberOnly)
			await NavigateToDefaultPageAsync(roles, shouldShowUmpireMenu);
		Console.WriteLine("[BuildMultiRoleMenu] ===== MENU BUILD COMPLETE =====");
	}

	private void DoTechTableOnlyMenuItems()
	{
		// Records that the Tech Table section was added; set before the item is created, so it is
		// true even if creation throws.
		_hasTechTableInMenu = true;

		// Tech Table FlyoutItem (only visible to users with TechTable role)
		var techTableFlyoutItem = new FlyoutItem
		{
			Title = "Tech Table",
			Icon = CreateFlyoutIcon("\uec52") // Stadium icon
		};

		techTableFlyoutItem.Items.Add(new ShellContent
		{
			Title = "Home",
			Route = "techtablelandingpage",
			Icon = CreateFlyoutIcon("\uf481"), // Home icon
			ContentTemplate = new DataTemplate(() =>
				MauiProgram.ServiceProvider.GetRequiredService<Pages.TechTable.TechTableLandingPage>())
		});

		Items.Add(techTableFlyoutItem);
	}

	private void DoTechTableAdminMenuItems()
	{
		_hasTechTableAdminInMenu = true;

		// Tech Table Admin FlyoutItem (only visible to users with TechTableAdmin role)
		var techTableAdminFlyoutItem = new FlyoutItem
		{
			Title = "Tech Table Admin",
			Icon = CreateFlyoutIcon("\uf777") // Screwdriver/wrench icon for admin
		};

		// This content has its own route, separate from the Tech Table home, so a user holding
		// both TechTable and TechTableAdmin gets two distinct items.
		techTableAdminFlyoutItem.Items.Add(new ShellContent
		{
			Title = "Home",
			Route = "techtableadminlanding",
			Icon = CreateFlyoutIcon("\uf481"), // Home icon
			ContentTemplate = new DataTemplate(() =>
				MauiProgram.ServiceProvider.GetRequiredService<Pages.TechTableAdmin.TechTableAdminLandingPage>())
		});

		Items.Add(techTableAdminFlyoutItem);
	}

	private void DoFederationAdminMenuItems()
	{
		_hasFederationAdminMenu = true;

		// Federation Admin FlyoutItem (only visible to users with FederationAdmin role)
		var federationAdminFlyoutItem = new FlyoutItem
		{
			Title = "Federation Admin",
			Icon = CreateFlyoutIcon("\uf58a") // Building icon for federation admin
		};

		federationAdminFlyoutItem.Items.Add(new ShellContent
		{
			Title = "Home",
			Route = "federationadminlandingpage",
			Icon = CreateFlyoutIcon("\uf481"), // Home icon
			ContentTemplate = new DataTemplate(() =>
				MauiProgram.ServiceProvider.GetRequiredService<Pages.FederationAdmin.FederationAdminLandingPage>())
		});

		Items.Add(federationAdminFlyoutItem);
	}

	private void DoAffiliateAdminMenuItems()
	{
		_hasAffiliateAdminMenu = true;

		// Affiliate Admin FlyoutItem (only visible to users with AffiliateAdmin role)
		var affiliateAdminFlyoutItem = new FlyoutItem
		{
			Title = "Affiliate Admin",
			Icon = CreateFlyoutIcon("\ue24f")
		};

		affiliateAdminFlyoutItem.Items.Add(new ShellContent
		{
			Title = "Home",
			Route = "affiliateadminlandingpage",
			Icon = CreateFlyoutIcon("\uf481"), // Home icon
			ContentTemplate = new DataTemplate(() =>
				MauiProgram.ServiceProvider.GetRequiredService<Pages.AffiliateAdmin.AffiliateAdminLandingPage>())
		});

		Items.Add(affiliateAdminFlyoutItem);
	}

	private void DoUmpireMenuItems()
	{
		_hasUmpireInMenu = true;

		// Umpire FlyoutItem (for users with the Umpire role or assigned as umpire to a fixture)
		var umpireFlyoutItem = new FlyoutItem
		{
			Title = "Umpire",
			Icon = CreateFlyoutIcon("\ue24f")
		};

		umpireFlyoutItem.Items.Add(new ShellContent
		{
			Title = "Home",
			Route = "umpirelanding",
			Icon = CreateFlyoutIcon("\uf481"), // Home icon
			ContentTemplate = new DataTemplate(() =>
				MauiProgram.ServiceProvider.GetRequiredService<Pages.Umpire.UmpireLandingPage>())
		});

		Items.Add(umpireFlyoutItem);
	}

	private void AddTechTableAdminMenuItems()
	{
	}

	private void AddSettingsMenu(bool includeOtp)
	{
		// Check if Settings menu already exists to prevent duplicates
		if (ItemExists("Settings"))
		{
			return;
		}

		// Settings FlyoutItem - contains Change Password, optionally Set OTP, and About
		var settingsMenuItem = new FlyoutItem
		{
			Title = "Settings",
			Icon = CreateFlyoutIcon("\uf6aa") // Gear icon
		};

		// Change Password - added as part of Settings
		_changePasswordShellContent = new ShellContent
		{
			Title = "Change Password",
			Route = "changepassword",
			Icon = CreateFlyoutIcon("\uf4b7"), // Key icon
			ContentTemplate = new DataTemplate(() =>
				MauiProgram.ServiceProvider.GetRequiredService<Pages.ChangePasswordPage>())
		};
		// Shown only while online and not forced offline; the visibility is fixed when Settings is
		// built, so this content is kept in a field where later connectivity changes can reach it.
		Shell.SetFlyoutItemIsVisible(_changePasswordShellContent, _connectivityService.IsOnline && !_connectivityService.IsOfflineForced);
		settingsMenuItem.Items.Add(_changePasswordShellContent);

		// Set OTP (optional)
		if (includeOtp)
		{
			var setOtpContent = new ShellContent
			{
				Title = "Set OTP",
				Route = "setotp",
				Icon = CreateFlyoutIcon("\uE790"),
			ContentTemplate = new DataTemplate(() => {
				// The page and its model are resolved separately and wired here, so the model is
				// the one from the service provider rather than one the page might create.
				var serviceProvider = MauiProgram.ServiceProvider;
				var page = serviceProvider.GetRequiredService<SetOtpPage>();
				var pageModel = serviceProvider.GetRequiredService<SetOtpPageModel>();
				page.BindingContext = pageModel;
				// Initialize asynchronously after page is created
				_ = pageModel.InitializeAsync();
				return page;
			})
			};
			// Same online rule as Change Password; the OTP item is hidden when offline or when
			// offline mode is forced.
			Shell.SetFlyoutItemIsVisible(setOtpContent, _connectivityService.IsOnline && !_connectivityService.IsOfflineForced);
			settingsMenuItem.Items.Add(setOtpContent);
		}

		// About page within Settings
		settingsMenuItem.Items.Add(new ShellContent
		{
			Title = "About",
			Route = "about",
			Icon = CreateFlyoutIcon("\uf4a4"),
			ContentTemplate = new DataTemplate(() =>
				MauiProgram.ServiceProvider.GetRequiredService<Pages.AboutPage>())
		});

		Items.Add(settingsMenuItem);
	}

	private async Task NavigateToDefaultPageAsync(List<string> roles, bool shouldShowUmpireMenu)
	{
		// Navigate to first available page based on roles
		await MainThread.InvokeOnMainThreadAsync(async () =>
		{
			// The order of checks sets priority: TechTableAdmin wins over FederationAdmin, then
			// AffiliateAdmin, then TechTable, then umpire. For example, roles TechTable and
			// TeamManagerCoach open the Tech Table page, not the team manager page.
			if (roles.Contains(AuthenticationRole.TechTableAdmin, StringComparer.OrdinalIgnoreCase))
				await Shell.Current.GoToAsync("//techtableadminlanding");
			else if (roles.Contains(AuthenticationRole.FederationAdmin, StringComparer.OrdinalIgnoreCase))
				await Shell.Current.GoToAsync("//federationadminlandingpage");
			else if (roles.Contains(AuthenticationRole.AffiliateAdmin, StringComparer.OrdinalIgnoreCase))
				await Shell.Current.GoToAsync("//affiliateadminlandingpage");
			else if (roles.Contains(AuthenticationRole.TechTable, StringComparer.OrdinalIgnoreCase))
				await Shell.Current.GoToAsync("//techtablelandingpage");
			else if (shouldShowUmpireMenu)
				await Shell.Current.GoToAsync("//umpirelanding");
			else if (roles.Contains(AuthenticationRole.TeamManagerCoach, StringComparer.OrdinalIgnoreCase) &&
				!roles.Contains(AuthenticationRole.TechTableAdmin, StringComparer.OrdinalIgnoreCase) &&
				!roles.Contains(AuthenticationRole.FederationAdmin, StringComparer.OrdinalIgnoreCase) &&
				!roles.Contains(AuthenticationRole.AffiliateAdmin, StringComparer.OrdinalIgnoreCase) &&
				!roles.Contains(AuthenticationRole.TechTable, StringComparer.OrdinalIgnoreCase) &&
				!roles.Contains(AuthenticationRole.Umpire, StringComparer.OrdinalIgnoreCase))
				await Shell.Current.GoToAsync("//teammanagercoachlanding");
			else
				await Shell.Current.GoToAsync("//main");
		});
	}

	private void AddLoggedInMemberMenuItems(bool includeOtp)
	{
		// League Standings FlyoutItem (only for logged in users)
		if (!ItemExists("League Standings"))
		{
			var standingsFlyoutItem = new FlyoutItem
			{
				Title = "League Standings",
				Icon = CreateFlyoutIcon("\ue45e") // Trophy icon
			};
			standingsFlyoutItem.Items.Add(new ShellContent
			{
				Title = "League Standings",
				Route = "leaguestandings",
				Icon = CreateFlyoutIcon("\ue45e"), // Trophy icon
				ContentTemplate = new DataTemplate(() =>
					MauiProgram.ServiceProvider.GetRequiredService<Pages.Shared.LeagueStandingsPage>())
			});
			Items.Add(standingsFlyoutItem);
		}

		// FIH Rules FlyoutItem (only for logged in users)
		if (!ItemExists("FIH Rules"))
		{
			var fihRulesFlyoutItem = new FlyoutItem
			{
				Title = "FIH Rules",
				Icon = CreateFlyoutIcon("\ue179") // Book/rules icon
			};
			fihRulesFlyoutItem.Items.Add(new ShellContent
			{
				Title = "FIH Rules",
				Route = "fihrulespage",
				Icon = CreateFlyoutIcon("\ue179"), // Book/rules icon
				ContentTemplate = new DataTemplate(() =>
					MauiProgram.ServiceProvider.GetRequiredService<Pages.Shared.FihRulesPage>())
			});
			Items.Add(fihRulesFlyoutItem);
		}

		// Settings menu item (Change Password, Set OTP, About)
		AddSettingsMenu(includeOtp);
	}

	private void AddTeamManagerCoachMenuItems()
	{
		// Team Manager/Coach FlyoutItem (only visible to users with TeamManagerCoach role)
		var teamManagerCoachFlyoutItem = new FlyoutItem
		{
			Title = "Team Manager",
			Icon = CreateFlyoutIcon("\uf5b9") // People group icon
		};

		// The route here matches the one NavigateToDefaultPageAsync uses for team managers.
		teamManagerCoachFlyoutItem.Items.Add(new ShellContent
		{
			Title = "Team Manager",
			Route = "teammanagercoachlanding",
			Icon = CreateFlyoutIcon("\uf5b9"), // People group icon
			ContentTemplate = new DataTemplate(() =>
				MauiProgram.ServiceProvider.GetRequiredService<Pages.TeamManagerCoach.TeamManagerCoachLandingPage>())
		});

		Items.Add(teamManagerCoachFlyoutItem);

		// Fixtures FlyoutItem (for Team Manager/Coach to view fixtures)
		var fixturesFlyoutItem = new FlyoutItem
		{
			Title = "Fixtures",
			Icon = CreateFlyoutIcon("\ue24f") // Calendar alt icon
		};

		fixturesFlyoutItem.Items.Add(new ShellContent
		{
			Title = "Fixtures",
			Route = "teammanagercoachfixtures",
			Icon = CreateFlyoutIcon("\ue24f"), // Calendar alt icon
			ContentTemplate = new DataTemplate(() =>
				MauiProgram.ServiceProvider.GetRequiredService<Pages.Shared.Fixtures.FixturePage>())
		});

		Items.Add(fixturesFlyoutItem);
	}
}
