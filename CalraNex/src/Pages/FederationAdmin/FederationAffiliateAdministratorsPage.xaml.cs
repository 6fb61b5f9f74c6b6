/*
 * Binds the page to an injected page model, hides the navigation back button, and runs the model's
 * load command whenever the page appears.
 */
using CalraNex.Models;
using CalraNex.Pages.FederationAdmin;
using CalraNex.PageModels;
using Microsoft.Maui.Controls;

namespace CalraNex.Pages.FederationAdmin;

public partial class FederationAffiliateAdministratorsPage : ContentPage
 {
    private readonly FederationAffiliateAdministratorsPageModel _model;
    public FederationAffiliateAdministratorsPage(FederationAffiliateAdministratorsPageModel model)
    {
        InitializeComponent();
        _model = model;
        BindingContext = _model;

        NavigationPage.SetHasBackButton(this, false);
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // OnAppearing fires on each appearance, so data reloads every time; the load is skipped
        // whenever the command reports it cannot execute.
        if (_model.LoadCommand.CanExecute(null))
        {
            _model.LoadCommand.Execute(null);
        }
    }
}
