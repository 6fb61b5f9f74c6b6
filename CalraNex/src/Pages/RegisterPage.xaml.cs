/*
 * Registration page code-behind: binds an injected view model and lets taps toggle masking on the
 * password and confirmation entries.
 */
namespace CalraNex.Pages;

public partial class RegisterPage : ContentPage
{
    public RegisterPage(CalraNex.PageModels.RegisterPageModel model)
    {
        InitializeComponent();
        BindingContext = model;
    }

    private void OnPasswordEyeToggled(object sender, TappedEventArgs e)
    {
        PasswordEntry.IsPassword = !PasswordEntry.IsPassword;
        // The glyph is chosen after the flip so it matches the new state; a non-Label sender still
        // toggles masking.
        if (sender is Label label)
            label.Text = PasswordEntry.IsPassword ? "\uE5F2" : "\uE5F5";
    }

    private void OnConfirmPasswordEyeToggled(object sender, TappedEventArgs e)
    {
        ConfirmPasswordEntry.IsPassword = !ConfirmPasswordEntry.IsPassword;
        if (sender is Label label)
            label.Text = ConfirmPasswordEntry.IsPassword ? "\uE5F2" : "\uE5F5";
    }
}
