/*
 * Code-behind for a MAUI page listing affiliate league members. The constructor builds an
 * AffiliateLeaguePageModel from the injected services and binds it. Each time the page appears, it
 * reads the signed-in email from SecureStorage, finds which affiliates that user administers,
 * passes those ids to the model and then runs its load command. Completing a player-number Entry
 * sends that row's item to the model's save command.
 */
using CalraNex.PageModels;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.SqlServer.Interface;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Models.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using CalraNex.Services;

namespace CalraNex.Pages.AffiliateAdmin;

public partial class AffiliateLeaguePage : ContentPage
{
    /// <summary>
    /// Kept on the page as well as given to the model, because OnAppearing queries admin affiliates
    /// itself before loading.
    /// </summary>
    private readonly ISqliteAffiliateAdminService _sqliteAffiliateAdminService;

    public AffiliateLeaguePage(
        ISqliteAffiliateLeagueService sqliteAffiliateLeagueService,
        ISqliteAffiliateLeagueMemberService sqliteAffiliateLeagueMemberService,
        ISqliteAffiliateAdminService sqliteAffiliateAdminService,
        ISqliteCurrentSeasonMemberService sqliteCurrentSeasonMemberService,
        ISqlServerAffiliateLeagueMemberService sqlServerAffiliateLeagueMemberService,
        IConnectivityService connectivityService,
        ISqliteEntityUpdateService sqliteEntityUpdateService,
        IAlertService alertService,
        IConfiguration configuration)
    {
        InitializeComponent();
        _sqliteAffiliateAdminService = sqliteAffiliateAdminService;
        BindingContext = new AffiliateLeaguePageModel(
            sqliteAffiliateLeagueService,
            sqliteAffiliateLeagueMemberService,
            sqliteAffiliateAdminService,
            sqliteCurrentSeasonMemberService,
            sqlServerAffiliateLeagueMemberService,
            connectivityService,
            sqliteEntityUpdateService,
            alertService,
            configuration);
        NavigationPage.SetHasBackButton(this, false);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (BindingContext is not AffiliateLeaguePageModel viewModel)
            return;

        try
        {
            // Get logged-in user's email from SecureStorage
            var email = await SecureStorage.GetAsync("auth_email");
            // Falls back to a second key when the first is missing or blank; if both are blank,
            // the id list stays empty instead of failing.
            if (string.IsNullOrWhiteSpace(email))
                email = await SecureStorage.GetAsync("LoggedInEmail");

            var adminAffiliateIds = new List<int>();
            if (!string.IsNullOrWhiteSpace(email))
            {
                var adminAffiliates = await _sqliteAffiliateAdminService.GetSqliteAdminAffiliatesByUserAsync(email);
                adminAffiliateIds = adminAffiliates.Select(x => x.AssociationFederationAffiliateId).ToList();
            }

            // The ids are handed over before the load command executes, so the model already holds
            // them when loading starts.
            viewModel.SetAdminAffiliateIds(adminAffiliateIds);
            if (viewModel.LoadDataCommand is Command loadCmd)
                loadCmd.Execute(null);
        }
        catch (Exception ex)
        {
            // Errors from storage or the lookup are logged and shown through the model, since they
            // cannot escape this async void override to a caller.
            Console.WriteLine($"[AffiliateLeaguePage] OnAppearing error: {ex.Message}");
            viewModel.SetLoadError("Could not load teams. Please try again.");
        }
    }

    private void OnPlayerNumberCompleted(object? sender, EventArgs e)
    {
        // Each Entry's BindingContext is its row's LeagueMemberItem; the save runs only when
        // sender, row and page model all have the expected types.
        if (sender is Entry entry && entry.BindingContext is LeagueMemberItem memberItem && BindingContext is AffiliateLeaguePageModel vm)
        {
            vm.SavePlayerNumberCommand.Execute(memberItem);
        }
    }
}
