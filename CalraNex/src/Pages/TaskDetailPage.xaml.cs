using CalraNex.PageModels;

namespace CalraNex.Pages;

public partial class TaskDetailPage : ContentPage
{
    private readonly TaskDetailPageModel _model;

    public TaskDetailPage(TaskDetailPageModel model)
    {
        InitializeComponent();
        _model = model;
        BindingContext = model;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance and reads the ids the query already set on the model.
        await _model.LoadAsync();
    }
}
