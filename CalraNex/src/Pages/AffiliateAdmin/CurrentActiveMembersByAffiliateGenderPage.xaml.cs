
/*
 * Hosts a page whose navigation query values are forwarded into an injected model that also serves
 * as the binding context. Each time the page appears, the model loads members. When it disappears,
 * the model is unregistered from the default weak-reference messenger. Collection view selection
 * changes replace the model's selected-member list.
 */
namespace CalraNex.Pages.AffiliateAdmin;

[QueryProperty(nameof(AffiliateLeagueV1Id), "affiliateLeagueV1Id")]
[QueryProperty(nameof(AssociationFederationAffiliateId), "associationFederationAffiliateId")]
[QueryProperty(nameof(GenderId), "genderId")]
[QueryProperty(nameof(AffiliateLeagueName), "affiliateLeagueName")]
public partial class CurrentActiveMembersByAffiliateGenderPage : ContentPage
{
    /// <summary>
    /// One model instance serves both the XAML bindings and the query setters, so values set from
    /// navigation are visible to bound views.
    /// </summary>
    private readonly CurrentActiveMembersByAffiliateGenderPageModel _model;

    public CurrentActiveMembersByAffiliateGenderPage(
        CurrentActiveMembersByAffiliateGenderPageModel model)
    {
        InitializeComponent();
        _model = model;
        BindingContext = _model;
    }

    /// <summary>
    /// Write-only setters only store the value on the model and trigger no loading.
    /// </summary>
    public int AffiliateLeagueV1Id
    {
        set => _model.AffiliateLeagueV1Id = value;
    }

    public int AssociationFederationAffiliateId
    {
        set => _model.AssociationFederationAffiliateId = value;
    }

    public int GenderId
    {
        set => _model.GenderId = value;
    }

    public string AffiliateLeagueName
    {
        set => _model.AffiliateLeagueName = value;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so returning to the page reloads the members.
        await _model.LoadMembersAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Drops every message registration the model holds on the default messenger, not just one.
        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.UnregisterAll(_model);
    }

    private void OnMembersSelectionChanged(
        object? sender,
        SelectionChangedEventArgs e)
    {
        // Replaces the list with a snapshot of all currently selected items each time. The cast
        // throws if any item is not that member type.
        _model.SelectedMembers =
            ((CollectionView)sender!).SelectedItems
                .Cast<WelvaDor.Data.Models.Sqlite.SqliteAffiliateLeagueMember>()
                .ToList();
    }
}
