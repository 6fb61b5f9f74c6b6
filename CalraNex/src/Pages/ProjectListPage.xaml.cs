/*
 * Page whose data bindings use the constructor-supplied model.
 */
namespace CalraNex.Pages;

public partial class ProjectListPage
{
    public ProjectListPage(CalraNex.PageModels.ProjectListPageModel model)
    {
        // Set before InitializeComponent, so bindings find the model immediately.
        BindingContext = model;
        InitializeComponent();

    }
}
