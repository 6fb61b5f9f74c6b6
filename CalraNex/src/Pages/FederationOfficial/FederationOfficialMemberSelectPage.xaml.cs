/*
 * Shows a member list bound to the injected page model and reloads it each time the page appears;
 * tapping a row toggles that member in the model rather than keeping a list selection.
 */
using CalraNex.PageModels.FederationOfficial;

namespace CalraNex.Pages.FederationOfficial;

public partial class FederationOfficialMemberSelectPage : ContentPage
{
    private readonly FederationOfficialMemberSelectPageModel _model;

    public FederationOfficialMemberSelectPage(FederationOfficialMemberSelectPageModel model)
    {
        InitializeComponent();
        _model = model;
        BindingContext = _model;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _model.InitialiseAsync();
    }

    private void OnMemberSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.FirstOrDefault() is FederationOfficialMemberSelectItem item)
        {
            _model.ToggleSelection(item);
        }

        // Clearing the selection lets the same row be tapped again; the event this raises carries
        // an empty selection, so the pattern match above skips it.
        if (sender is CollectionView cv)
            cv.SelectedItem = null;
    }
}
