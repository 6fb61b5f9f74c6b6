/*
 * A MAUI page takes its page model through the constructor and binds it, then runs the model's
 * appearing command whenever the page is shown.
 */
using CalraNex.PageModels;
using Microsoft.Maui.Controls;
namespace CalraNex.Pages.AffiliateAdmin;

public partial class AffiliateAdminMembersPage : ContentPage
{
    public AffiliateAdminMembersPage(AffiliateAdminMembersPageModel model)
    {
        InitializeComponent();
        BindingContext = model;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The type check skips the command if the binding context was replaced by something else,
        // and CanExecute lets the model decline.
        if (BindingContext is AffiliateAdminMembersPageModel vm
            && vm.AppearingCommand.CanExecute(null))
        {
            vm.AppearingCommand.Execute(null);
        }
    }

}
