/*
 * Binds the forgot-password view to its injected page model, with no further setup.
 */
using CalraNex.PageModels;

namespace CalraNex.Pages;

public partial class ForgotPasswordPage : ContentPage
{
    public ForgotPasswordPage(ForgotPasswordPageModel model)
    {
        InitializeComponent();
        BindingContext = model;
    }
}
