/*
 * Builds the project detail page and binds its XAML to the injected page model.
 */
using CalraNex.PageModels;

namespace CalraNex.Pages;

public partial class ProjectDetailPage : ContentPage
{
    public ProjectDetailPage(ProjectDetailPageModel model)
    {
        InitializeComponent();
        BindingContext = model;
    }
}
