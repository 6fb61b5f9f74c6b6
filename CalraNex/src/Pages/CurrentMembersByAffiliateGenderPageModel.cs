/*
 * Loads the current-season members not yet in a league for one affiliate and gender, keeps the
 * full sorted list, and exposes a search-filtered copy for the page to bind to.
 * AssociationFederationAffiliateId must be set to a non-zero value before LoadMembersAsync does
 * anything. Loading fills _allMembers and then filters it, and each later SearchText change
 * filters that same cached list again without a new query. Confirming sends the selected members
 * through the weak-reference messenger and then navigates back.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using WelvaDor.Data.Models.Sqlite;
using CalraNex.Models;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;

namespace CalraNex.Pages;

public partial class CurrentMembersByAffiliateGenderPageModel : ObservableObject
{
    private readonly ISqliteCurrentSeasonMemberService _memberService;

    [ObservableProperty] private int _associationFederationAffiliateId;

    [ObservableProperty] private int _genderId;

    [ObservableProperty] private bool _isBusy;

    /// <summary>
    /// Unfiltered result of the last load; the search never changes it.
    /// </summary>
    private List<SqliteCurrentSeasonMember> _allMembers = new List<SqliteCurrentSeasonMember>();

    [ObservableProperty] private string _searchText = string.Empty;

    private List<SqliteCurrentSeasonMember> _selectedMembers = new List<SqliteCurrentSeasonMember>();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MemberCountLabel))]
    private ObservableCollection<SqliteCurrentSeasonMember> _members = new ObservableCollection<SqliteCurrentSeasonMember>();

    /// <summary>
    /// The setter also raises HasSelection, because that property is computed and has no
    /// notification of its own.
    /// </summary>
    public List<SqliteCurrentSeasonMember> SelectedMembers
    {
        get => _selectedMembers;
        set
        {
            _selectedMembers = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasSelection));
        }
    }

    public bool HasSelection => SelectedMembers.Count > 0;

    public string MemberCountLabel => $"{Members.Count} member(s)";

    public CurrentMembersByAffiliateGenderPageModel(ISqliteCurrentSeasonMemberService memberService)
    {
        _memberService = memberService;
    }

    public async Task LoadMembersAsync()
    {
        // A zero affiliate id or a load already running skips the query, so overlapping calls do
        // not run twice.
        if (AssociationFederationAffiliateId == 0 || IsBusy)
        {
            return;
        }

        IsBusy = true;
        try
        {
            var items = await _memberService.GetSqliteCurrentSeasonMembersNotInLeagueAsync(
                AssociationFederationAffiliateId,
                GenderId).ConfigureAwait(false);

            // Sorts by Name and then Surname, so two members both named "Ann" are ordered by
            // surname.
            _allMembers = items
                .OrderBy(m => m.Name)
                .ThenBy(m => m.Surname)
                .ToList();

            ApplyFilter();
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void ApplyFilter()
    {
        // A blank search shows every member. Otherwise a member matches when the text appears,
        // ignoring case, in Name, Surname, MemberCode or Email, and a null field counts as no
        // match.
        var filtered = !string.IsNullOrWhiteSpace(SearchText)
            ? _allMembers.Where(m =>
                (m.Name?.Contains(SearchText, System.StringComparison.OrdinalIgnoreCase) ?? false) ||
                (m.Surname?.Contains(SearchText, System.StringComparison.OrdinalIgnoreCase) ?? false) ||
                (m.MemberCode?.Contains(SearchText, System.StringComparison.OrdinalIgnoreCase) ?? false) ||
                (m.Email?.Contains(SearchText, System.StringComparison.OrdinalIgnoreCase) ?? false))
            : _allMembers;

        // Assigns a new collection instead of changing the old one, so the Members change also
        // refreshes MemberCountLabel.
        Members = new ObservableCollection<SqliteCurrentSeasonMember>(filtered);
    }

    partial void OnSearchTextChanged(string value)
    {
        ApplyFilter();
    }

    [RelayCommand]
    private async Task ConfirmSelectionAsync()
    {
        if (SelectedMembers.Count == 0)
        {
            return;
        }

        // The message is sent before navigating back, so receivers get the selection while this
        // page is still open.
        WeakReferenceMessenger.Default.Send(new MemberSelectedMessage(SelectedMembers));
        await Shell.Current.GoToAsync("..");
    }

    [RelayCommand]
    private async Task CancelAsync()
    {
        await Shell.Current.GoToAsync("..");
    }
}
