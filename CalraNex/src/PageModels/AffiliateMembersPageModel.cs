/*
 * Drives the member list screen. LoadMembersAsync reads current-season members for the affiliate
 * IDs passed to SetAdminAffiliateIds and maps them into MemberItem rows held in _allMembers.
 * ApplyFilterAndSort derives FilteredMembers from that master list and runs again whenever
 * SearchText or SelectedSortIndex changes; each run replaces FilteredMembers with a new collection
 * and renumbers Index. Tapping a row builds the detail page model from this model's own service
 * instances, loads the member and its league history, then pushes the detail page.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.Interfaces;
using CalraNex.Services;

namespace CalraNex.PageModels;

public class MemberItem
{
    public int MemberId { get; set; }
    /// <summary>
    /// Overwritten with the row's position on every ApplyFilterAndSort run.
    /// </summary>
    public int Index { get; set; }
    public string FullName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Affiliate { get; set; } = string.Empty;
    public string League { get; set; } = string.Empty;
    public string MemberNumber { get; set; } = string.Empty;
    public string IdNumber { get; set; } = string.Empty;
    public string Cellphone { get; set; } = string.Empty;
    public string Gender { get; set; } = string.Empty;
    /// <summary>
    /// Takes the first letters of at most the first two words, so "ab cd ef" gives "AC". The detail
    /// page's first-and-last rule gives "AE" for the same name. A blank name gives "?".
    /// </summary>
    public string Initials => string.IsNullOrWhiteSpace(FullName)
        ? "?"
        : string.Concat(FullName.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Where(s => s.Length > 0)
            .Take(2)
            .Select(s => char.ToUpper(s[0])));
}

public class AffiliateMembersPageModel : INotifyPropertyChanged
{
    private readonly ISqliteCurrentSeasonMemberService _sqliteCurrentSeasonMemberService;
    private readonly ISqliteAffiliateLeagueMemberService _sqliteAffiliateLeagueMemberService;
    private readonly ISqliteEntityUpdateService _sqliteEntityUpdateService;
    private readonly IDataSyncUpService _dataSyncUpService;
    private readonly IAlertService _alertService;
    public event PropertyChangedEventHandler PropertyChanged;

    private string _searchText = string.Empty;
    public string SearchText
    {
        get => _searchText;
        set { if (_searchText != value) { _searchText = value; OnPropertyChanged(nameof(SearchText)); ApplyFilterAndSort(); } }
    }

    /// <summary>
    /// -1 means no sort has been chosen. It falls to the default branch in ApplyFilterAndSort,
    /// which sorts by name ascending.
    /// </summary>
    private int _selectedSortIndex = -1;
    public int SelectedSortIndex
    {
        get => _selectedSortIndex;
        set { if (_selectedSortIndex != value) { _selectedSortIndex = value; OnPropertyChanged(nameof(SelectedSortIndex)); ApplyFilterAndSort(); } }
    }

    /// <summary>
    /// Starts empty. SetAdminAffiliateIds must be called before LoadDataCommand runs for the query
    /// to receive the intended IDs.
    /// </summary>
    private List<int> _adminAffiliateIds = new();
    /// <summary>
    /// The master list, rebuilt by each successful load. FilteredMembers is always a separate
    /// collection built from it.
    /// </summary>
    private ObservableCollection<MemberItem> _allMembers = new();
    private ObservableCollection<MemberItem> _filteredMembers = new();
    public ObservableCollection<MemberItem> FilteredMembers
    {
        get => _filteredMembers;
        set { _filteredMembers = value; OnPropertyChanged(nameof(FilteredMembers)); }
    }

    public ICommand LoadDataCommand { get; }
    public ICommand MemberTappedCommand { get; }

    public AffiliateMembersPageModel(
        ISqliteCurrentSeasonMemberService sqliteCurrentSeasonMemberService,
        ISqliteAffiliateLeagueMemberService sqliteAffiliateLeagueMemberService,
        ISqliteEntityUpdateService sqliteEntityUpdateService,
        IDataSyncUpService dataSyncUpService,
        IAlertService alertService)
    {
        _sqliteCurrentSeasonMemberService = sqliteCurrentSeasonMemberService;
        _sqliteAffiliateLeagueMemberService = sqliteAffiliateLeagueMemberService;
        _sqliteEntityUpdateService = sqliteEntityUpdateService;
        _dataSyncUpService = dataSyncUpService;
        _alertService = alertService;

        LoadDataCommand = new Command(async () => await LoadMembersAsync());
        MemberTappedCommand = new Command<MemberItem>(async member => await OnMemberTapped(member));
    }

    /// <summary>
    /// The adminAffiliateIds argument is stored as the scope used by LoadMembersAsync.
    /// </summary>
    public void SetAdminAffiliateIds(List<int> adminAffiliateIds)
    {
        _adminAffiliateIds = adminAffiliateIds;
    }

    private async Task LoadMembersAsync()
    {
        try
        {
            var members = await _sqliteCurrentSeasonMemberService.GetSqliteCurrentSeasonMembersAsync(_adminAffiliateIds);
            // A null result returns early and leaves both lists as they were.
            if (members == null) return;

            // Null text fields become empty strings, so the Contains calls in ApplyFilterAndSort
            // never receive null.
            _allMembers = new ObservableCollection<MemberItem>(
                members.Select(member => new MemberItem
                {
                    MemberId = member.MemberId,
                    FullName = member.MemberFullname ?? string.Empty,
                    Email = member.Email ?? string.Empty,
                    Affiliate = member.AffiliateName ?? string.Empty,
                    MemberNumber = member.MemberCode ?? string.Empty,
                    IdNumber = member.IdNumber ?? string.Empty,
                    Cellphone = member.Cellphone ?? string.Empty
                }));

            ApplyFilterAndSort();
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error loading members: " + ex.Message);
            // On error both lists are emptied rather than left holding earlier data.
            _allMembers = new ObservableCollection<MemberItem>();
            FilteredMembers = new ObservableCollection<MemberItem>();
        }
    }

    private async Task OnMemberTapped(MemberItem member)
    {
        // Null taps are ignored.
        if (member == null) return;

        var detailsPage = new Pages.AffiliateAdmin.AffiliateMemberDetailsPage();
        var viewModel = new AffiliateMemberDetailsPageModel(
            _sqliteCurrentSeasonMemberService,
            _sqliteAffiliateLeagueMemberService,
            _sqliteEntityUpdateService,
            _dataSyncUpService,
            _alertService);

        viewModel.LoadMember(member);
        // LoadMember must come first, because the history lookup uses the MemberId it sets.
        // History is awaited before the push, so the page is bound to a model that already holds
        // its data.
        await viewModel.LoadLeagueHistoryAsync();

        detailsPage.BindingContext = viewModel;
        await Shell.Current.Navigation.PushAsync(detailsPage);
    }

    private void ApplyFilterAndSort()
    {
        // A blank search keeps every member. Otherwise a row stays if its name, email, affiliate
        // or member number contains the text, ignoring case. ID number and cellphone are not
        // searched.
        var filtered = string.IsNullOrWhiteSpace(SearchText)
            ? _allMembers
            : _allMembers.Where(m =>
                m.FullName.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                m.Email.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                m.Affiliate.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                m.MemberNumber.Contains(SearchText, StringComparison.OrdinalIgnoreCase));

        // Values pair up as ascending then descending: 0 and 1 sort by name, 2 and 3 by email, 4
        // and 5 by affiliate with name ascending as the tie-break, and 6 and 7 by member number.
        // Any other value, including -1, sorts by name ascending.
        var sorted = SelectedSortIndex switch
        {
            0 => filtered.OrderBy(m => m.FullName),
            1 => filtered.OrderByDescending(m => m.FullName),
            2 => filtered.OrderBy(m => m.Email),
            3 => filtered.OrderByDescending(m => m.Email),
            4 => filtered.OrderBy(m => m.Affiliate).ThenBy(m => m.FullName),
            5 => filtered.OrderByDescending(m => m.Affiliate).ThenBy(m => m.FullName),
            6 => filtered.OrderBy(m => m.MemberNumber),
            7 => filtered.OrderByDescending(m => m.MemberNumber),
            _ => filtered.OrderBy(m => m.FullName)
        };

        var list = sorted.ToList();
        // Index is the zero-based display order. It is written onto the shared MemberItem objects,
        // so the same items in _allMembers carry it too.
        for (int i = 0; i < list.Count; i++)
            list[i].Index = i;

        FilteredMembers = new ObservableCollection<MemberItem>(list);
    }

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
