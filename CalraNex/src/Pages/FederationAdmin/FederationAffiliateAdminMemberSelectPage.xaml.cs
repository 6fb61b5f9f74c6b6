/*
 * Lets the user pick members for one affiliate. The affiliate's id and name come in through the
 * query attributes. The filter entry and the member list pass their changes on to the model. The
 * model is initialised again each time the page appears.
 */
using CalraNex.PageModels;

namespace CalraNex.Pages.FederationAdmin;

public partial class FederationAffiliateAdminMemberSelectPage : ContentPage, IQueryAttributable
{
    private readonly FederationAffiliateAdminMemberSelectPageModel _model;

    public FederationAffiliateAdminMemberSelectPage(FederationAffiliateAdminMemberSelectPageModel model)
    {
        InitializeComponent();
        _model = model;
        BindingContext = model;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _model.InitialiseAsync();
    }

    /// <summary>
    /// The affiliate arrives as query attributes; its name is URL-encoded.
    /// </summary>
    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // A missing or non-numeric id leaves the model's earlier value in place.
        if (query.TryGetValue("associationFederationAffiliateId", out var id) && int.TryParse(id?.ToString(), out var affiliateId))
            _model.AssociationFederationAffiliateId = affiliateId;
        // Example: "North%20Club" becomes "North Club"; a null value becomes an empty name.
        if (query.TryGetValue("affiliateName", out var name))
            _model.AffiliateName = Uri.UnescapeDataString(name?.ToString() ?? string.Empty);
    }

    private void OnFilterTextChanged(object? sender, TextChangedEventArgs e)
    {
        // The filter text is set first, because ApplyFilter reads it from the model.
        _model.FilterText = e.NewTextValue ?? string.Empty;
        _model.ApplyFilter();
    }

    private void OnMemberSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Setting SelectedItem to null below raises this handler again with an empty selection;
        // FirstOrDefault then gives null, the type test fails and nothing is toggled.
        if (e.CurrentSelection.FirstOrDefault() is AffiliateAdminMemberSelectItem item)
            _model.ToggleSelection(item);

        // Clearing lets the same row be tapped again to toggle it back.
        if (sender is CollectionView cv)
            cv.SelectedItem = null;
    }
}
