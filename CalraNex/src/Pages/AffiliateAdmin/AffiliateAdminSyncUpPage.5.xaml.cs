/*
 * Sets up the affiliate admin sync-up page: it loads the XAML layout, binds it to a
 * FederationAdminSyncUpPageModel obtained through GetViewModel, then applies the current language.
 */
using CalraNex.PageModels;
using CalraNex.Resources.Langauge;
using CalraNex.Service;
using CalraNex.Util;
using WelvaDor.Data.Models.PageModels;
using WelvaDor.Data.Models.Sqlite;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Microsoft.Extensions.DependencyInjection;

namespace CalraNex.Pages.AffiliateAdmin;

public partial class AffiliateAdminSyncUpPage : ContentPage
{
    public AffiliateAdminSyncUpPage()
    {
        InitializeComponent();
        // The context is set after InitializeComponent, so the XAML bindings resolve against the
        // controls that call has just created.
        BindingContext = this.GetViewModel<FederationAdminSyncUpPageModel>();
        CultureHandler.ApplyLanguage();
    }
}
