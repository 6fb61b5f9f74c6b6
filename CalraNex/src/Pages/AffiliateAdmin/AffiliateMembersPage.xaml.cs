/*
 * Hosts the affiliate members view, binding it to a page model built from the injected data, sync
 * and alert services. Each time the page appears, it reads a comma-separated list of affiliate ids
 * from secure storage, parses them to integers and gives them to the model before running its load
 * command.
 */
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using CalraNex.Services;

namespace CalraNex.Pages.AffiliateAdmin;

public partial class AffiliateMembersPage : ContentPage
{
    public AffiliateMembersPage(ISqliteCurrentSeasonMemberService sqliteCurrentSeasonMemberService,
        ISqliteAffiliateLeagueMemberService sqliteAffiliateLeagueMemberService,
        ISqliteEntityUpdateService sqliteEntityUpdateService,
        IDataSyncUpService dataSyncUpService,
        IAlertService alertService)
    {
        InitializeComponent();
        var viewModel = new PageModels.AffiliateMembersPageModel(
            sqliteCurrentSeasonMemberService,
            sqliteAffiliateLeagueMemberService,
            sqliteEntityUpdateService,
            dataSyncUpService,
            alertService);
        BindingContext = viewModel;

        NavigationPage.SetHasBackButton(this, false);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (BindingContext is PageModels.AffiliateMembersPageModel viewModel)
        {
            string adminIdsStr = await Microsoft.Maui.Storage.SecureStorage.GetAsync("admin_affiliate_ids");
            var adminIds = new List<int>();
            // When the key is absent or empty, the model still receives an empty list.
            if (!string.IsNullOrEmpty(adminIdsStr))
            {
                foreach (var idStr in adminIdsStr.Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    // For example, "3, 7,,x" keeps 3 and 7: empty entries are removed, spaces are
                    // trimmed, and "x" fails to parse and is skipped.
                    if (int.TryParse(idStr.Trim(), out int aid))
                    {
                        adminIds.Add(aid);
                    }
                }
            }

            viewModel.SetAdminAffiliateIds(adminIds);
            viewModel.LoadDataCommand.Execute(null);
        }
    }
}
