/*
 * Binds to the federation members page model and awaits its initialisation each time the page
 * appears, after the base OnAppearing has run.
 */
using CalraNex.PageModels;

namespace CalraNex.Pages.FederationAdmin;

public partial class FederationAdminMemberPage : ContentPage
{
    private readonly FederationAdminMembersPageModel _model;

    public FederationAdminMemberPage(FederationAdminMembersPageModel model)
    {
        InitializeComponent();
        _model = model;
        BindingContext = model;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _model.InitialiseAsync();
    }
}
