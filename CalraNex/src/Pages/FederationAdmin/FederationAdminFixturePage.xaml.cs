/*
 * Shows a fixture screen bound to its injected view model, which is initialised on each navigation
 * and keeps the message list scrolled to its newest entry.
 */
namespace CalraNex.Pages.FederationAdmin;

public partial class FederationAdminFixturePage : ContentPage
{
    private readonly ViewModels.FederationAdmin.FederationAdminFixtureViewModel _viewModel;

    public FederationAdminFixturePage(
        ViewModels.FederationAdmin.FederationAdminFixtureViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = viewModel;
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // The handler is attached only after this await, so messages added during initialisation
        // cause no scrolling.
        await _viewModel.InitialiseAsync();

        // Auto-scroll to latest message
        _viewModel.Messages.CollectionChanged += (_, _) =>
        {
            // The ^1 index would throw on an empty collection, for example after a Clear raises
            // CollectionChanged.
            if (_viewModel.Messages.Count > 0)
                MessagesCollection.ScrollTo(
                    _viewModel.Messages[^1],
                    animate: true);
        };
    }
}
