namespace CalraNex.Pages;

/// <summary>
/// Its SetOtpPageModel is set as BindingContext and initialised by the shell that creates it.
/// </summary>
public partial class SetOtpPage : ContentPage
{
    public SetOtpPage()
    {
        InitializeComponent();
    }
}
