/*
 * Shows current members for one affiliate and gender: Shell navigation query values pass through
 * write-only properties into the injected page model, which shares state with the view as its
 * binding context, loads members whenever the page appears, and receives the collection view's
 * selection.
 */
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Pages;

[QueryProperty(nameof(AssociationFederationAffiliateId), "associationFederationAffiliateId")]
[QueryProperty(nameof(GenderId), "genderId")]
public partial class CurrentMembersByAffiliateGenderPage : ContentPage
{
    private readonly CurrentMembersByAffiliateGenderPageModel _model;

    public CurrentMembersByAffiliateGenderPage(
        CurrentMembersByAffiliateGenderPageModel model)
    {
        InitializeComponent();

        _model = model;
        BindingContext = _model;
    }

    public int AssociationFederationAffiliateId
    {
        set => _model.AssociationFederationAffiliateId = value;
    }


    public int GenderId
    {
        set => _model.GenderId = value;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so returning to the page reloads the members.
        await _model.LoadMembersAsync();
    }

    private void OnMembersSelectionChanged(
        object? sender,
        SelectionChangedEventArgs e)
    {
        // Builds a new list on each change, and the cast expects every selected item to be a
        // SqliteCurrentSeasonMember.
        _model.SelectedMembers = MembersCollectionView
            .SelectedItems
            .Cast<SqliteCurrentSeasonMember>()
            .ToList();
    }
}
