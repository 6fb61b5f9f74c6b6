/*
 * Page whose XAML bindings resolve against the page model passed into its constructor.
 */
using CalraNex.PageModels;

namespace CalraNex.Pages;

public partial class VerifyResetOtpPage : ContentPage
{
    public VerifyResetOtpPage(VerifyResetOtpPageModel model)
    {
        InitializeComponent();
        BindingContext = model;
    }
}
