/*
 * Builds the page's XAML layout and binds it to the supplied model.
 */
using CalraNex.PageModels;

namespace CalraNex.Pages;

public partial class ManageMetaPage : ContentPage
{
    public ManageMetaPage(ManageMetaPageModel model)
    {
        InitializeComponent();
        BindingContext = model;
    }
}
