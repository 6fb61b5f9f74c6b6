/*
 * Builds a multi-select list of current-season members that can be picked as federation officials
 * and hands the chosen members back to the calling page. LoadMembersAsync fills the raw member
 * list, the sorted display rows and a map of role flags for members who are already officials.
 * ApplyFilter narrows the display rows by those roles and by free text. ToggleSelection keeps a
 * selection list that is separate from the visible rows. OnMemberSelectedAsync turns the selection
 * back into full member records, sends them in a WeakReferenceMessenger message with the chosen
 * role flags and navigates back. A load must finish before the list shows any rows, and IsChecking
 * holds back re-filtering while a load is running.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using WelvaDor.Data.Models;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services;
using WelvaDor.Data.Services.Interfaces;
using CalraNex.Models;
using System.Runtime.CompilerServices;

namespace CalraNex.PageModels.FederationOfficial;

/// <summary>
/// One display row in the picker. Of its properties, only IsSelected raises change notifications;
/// the others are set once when the row is built.
/// </summary>
public class FederationOfficialMemberSelectItem : INotifyPropertyChanged
{
    public string Name { get; set; } = string.Empty;
    public string Surname { get; set; } = string.Empty;
    public int MemberId { get; set; }
    /// <summary>
    /// Trim drops the gap when one part is empty: Name "Ann" with Surname "" gives "Ann", not "Ann
    /// ".
    /// </summary>
    public string FullName => $"{Name} {Surname}".Trim();
    public string MemberCode { get; set; }
    public string AffiliateName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public int FederationMemberV1Id { get; set; }

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        // Raises notifications for the three colour properties as well, because they are computed
        // from IsSelected and bound views would not restyle otherwise. It raises them even when
        // the value does not change.
        set
        {
            _isSelected = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RowBackground)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CheckBoxBackground)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CheckBoxStroke)));
        }
    }

    /// <summary>
    /// Colours are returned as strings for the view to bind to.
    /// </summary>
    public string RowBackground => IsSelected ? "#1E3A5F" : "Transparent";
    public string CheckBoxBackground => IsSelected ? "#512BD4" : "Transparent";
    public string CheckBoxStroke => IsSelected ? "#512BD4" : "#6B7280";

    public event PropertyChangedEventHandler? PropertyChanged;
}

public class FederationOfficialMemberSelectPageModel : INotifyPropertyChanged
{
    private readonly ISqliteCurrentSeasonMemberService _memberService;
    private readonly IAlertService _alertService;
    private readonly ISqliteFederationOfficialService _sqliteFederationOfficialService;

    private string _filterText = string.Empty;
    /// <summary>
    /// Full records kept so a selection can be mapped back to every member field when it is
    /// confirmed.
    /// </summary>
    private List<SqliteAllCurrentSeasonMember> _allRawMembers = new();
    private List<FederationOfficialMemberSelectItem> _allMemberItems = new();
    /// <summary>
    /// Separate from VirtualMembers, so a selected member stays selected when a filter hides its
    /// row.
    /// </summary>
    private List<FederationOfficialMemberSelectItem> _selectedMembers = new();
    private bool _isChecking;
    private bool _isUmpire;
    private bool _isTechTable;
    /// <summary>
    /// Keyed by MemberId and holding each member's existing official roles; ApplyFilter reads it to
    /// hide members who already hold the checked roles.
    /// </summary>
    private Dictionary<int, (bool IsUmpire, bool IsTechTable)> _existingOfficialRoles = new();

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Raised after the reloaded rows have been published on the UI thread.
    /// </summary>
    public event EventHandler? MembersReloaded;

    public ObservableCollection<FederationOfficialMemberSelectItem> VirtualMembers { get; } = new();

    public string FilterText
    {
        get => _filterText;
        set
        {
            _filterText = value;
            OnPropertyChanged(nameof(FilterText));
            // Re-filters on every keystroke, except while a load is running; the load refreshes
            // the list itself at the end.
            if (!_isChecking) ApplyFilter();
        }
    }

    /// <summary>
    /// Guard flag: while true, changes to the filter text and role flags do not rebuild the list.
    /// </summary>
    public bool IsChecking
    {
        get => _isChecking;
        set
        {
            _isChecking = value;
            OnPropertyChanged(nameof(IsChecking));
        }
    }

    public bool IsUmpire
    {
        get => _isUmpire;
        set
        {
            // The equality check stops a redundant re-filter when the value is set to what it
            // already is.
            if (_isUmpire != value)
            {
                _isUmpire = value;
                OnPropertyChanged(nameof(IsUmpire));
                if (!_isChecking) ApplyFilter();
            }
        }
    }

    public bool IsTechTable
    {
        get => _isTechTable;
        set
        {
            if (_isTechTable != value)
            {
                _isTechTable = value;
                OnPropertyChanged(nameof(IsTechTable));
                if (!_isChecking) ApplyFilter();
            }
        }
    }

    public int SelectedCount => _selectedMembers.Count;
    public IReadOnlyList<FederationOfficialMemberSelectItem> SelectedMembers =>
        _selectedMembers.AsReadOnly();

    /// <summary>
    /// Example: with 3 members selected this gives "3 Members Selected"; with none it gives "Add
    /// Selected".
    /// </summary>
    public string AddButtonText => _selectedMembers.Count switch
    {
        0 => "Add Selected",
        1 => "1 Member Selected",
        _ => $"{_selectedMembers.Count} Members Selected"
    };

    public bool HasSelection => _selectedMembers.Count > 0;

    /// <summary>
    /// Counts the rows that pass the current filters, not the selection.
    /// </summary>
    public string MemberCountLabel => VirtualMembers.Count == 1
        ? "1 member"
        : $"{VirtualMembers.Count} members";

    public ICommand RefreshCommand { get; }
    public ICommand MemberSelectedCommand { get; }
    public ICommand ProvisionOfficialCommand { get; }
    public ICommand CancelCommand { get; }

    public FederationOfficialMemberSelectPageModel(
        ISqliteCurrentSeasonMemberService memberService,
        IAlertService alertService,
        ISqliteFederationOfficialService sqliteFederationOfficialService)
    {
        _memberService = memberService;
        _alertService = alertService;
        _sqliteFederationOfficialService = sqliteFederationOfficialService;

        // The refresh always reloads from the member service and clears the current selection and
        // role flags.
        RefreshCommand = new Command(async () => await LoadMembersAsync());
        MemberSelectedCommand = new AsyncRelayCommand(OnMemberSelectedAsync);
        ProvisionOfficialCommand = new AsyncRelayCommand(OnProvisionOfficialAsync);
        CancelCommand = new AsyncRelayCommand(() => Shell.Current.GoToAsync(".."));
    }

    /// <summary>
    /// Must be called before the page shows rows, because the constructor loads nothing.
    /// </summary>
    public async Task InitialiseAsync() => await LoadMembersAsync();

    private async Task LoadMembersAsync()
    {
        try
        {
            IsChecking = true;
            // Written to the field directly so the FilterText setter does not start a filter over
            // the old rows.
            _filterText = string.Empty;
            OnPropertyChanged(nameof(FilterText));

            // ConfigureAwait(false) lets the rest of the method continue off the UI thread, which
            // is why VirtualMembers is only rebuilt inside the Dispatch call below.
            var allMembers = await _memberService.LoadSqliteAllCurrentSeasonMembersFromSqlServerAsync().ConfigureAwait(false);
            var allRawMembers = allMembers.ToList();
            _allRawMembers = allRawMembers;
            _selectedMembers.Clear();
            // IsChecking is already true here, so resetting the role flags does not trigger
            // ApplyFilter.
            IsUmpire = false;
            IsTechTable = false;
            OnPropertyChanged(nameof(AddButtonText));

            // Load existing SQLite officials and their role flags for the role filter
            var existingOfficials = await _sqliteFederationOfficialService.GetSqliteFederationOfficialsAsync();
            // Rows with a null or zero MemberId are ignored, and a member's rows are combined with
            // "any": if member 7 has one umpire row and one tech-table row, the entry is (true,
            // true).
            _existingOfficialRoles = existingOfficials
                .Where(o => o.MemberId != null && o.MemberId != 0)
                .GroupBy(o => o.MemberId!.Value)
                .ToDictionary(g => g.Key, g => (IsUmpire: g.Any(o => o.IsUmpire == true), IsTechTable: g.Any(o => o.IsTechTable == true)));

            // Null strings become empty so the Contains calls in ApplyFilter do not hit null. Rows
            // are ordered by Name, then Surname.
            var items = allRawMembers.Select(m => new FederationOfficialMemberSelectItem
            {
                MemberId = m.MemberId,
                Name = m.Name ?? string.Empty,
                Surname = m.Surname ?? string.Empty,
                AffiliateName = m.AffiliateName ?? string.Empty,
                MemberCode = m.MemberCode ?? string.Empty,
                Email = m.Email ?? string.Empty,
                FederationMemberV1Id = m.FederationMemberV1Id ?? 0
            }).OrderBy(m => m.Name).ThenBy(m => m.Surname).ToList();

            // Runs on the UI thread because it replaces the rows that VirtualMembers is built from
            // and changes that bound collection.
            Application.Current?.Dispatcher.Dispatch(() =>
            {
                _allMemberItems = items;
                // ApplyFilter rebuilds VirtualMembers and raises MemberCountLabel.
                ApplyFilter();
                OnPropertyChanged(nameof(HasSelection));
                MembersReloaded?.Invoke(this, EventArgs.Empty);
            });
        }
        catch (Exception ex)
        {
            // A failed load is reported with an alert; the existing lists are kept.
            Console.WriteLine($"Error loading members: {ex.Message}");
            await _alertService.ShowAsync("Error", "Failed to load members.", "OK");
        }
        finally
        {
            // Runs even after an error, so filtering does not stay blocked.
            IsChecking = false;
        }
    }

    public void ToggleSelection(FederationOfficialMemberSelectItem member)
    {
        // Flips the row's own flag first, then adds the same instance to the selection list or
        // removes it, keeping the two in step.
        member.IsSelected = !member.IsSelected;
        if (member.IsSelected)
            _selectedMembers.Add(member);
        else
            _selectedMembers.Remove(member);

        OnPropertyChanged(nameof(AddButtonText));
        OnPropertyChanged(nameof(HasSelection));
        OnPropertyChanged(nameof(MemberCountLabel));
    }

    public void ApplyFilter()
    {
        var text = _filterText;
        // Rebuilds the visible list from scratch, so every call reflects the current text and role
        // flags.
        VirtualMembers.Clear();

        IEnumerable<FederationOfficialMemberSelectItem> items = _allMemberItems;

        // Apply role filter — exclude existing officials who already hold the checked role(s);
        // with no role checked, every existing official is excluded.
        items = items.Where(m =>
        {
            // Members who are not yet officials always pass the role filter.
            if (!_existingOfficialRoles.TryGetValue(m.MemberId, out var roles)) return true;

            bool exclusiveCombo = _isUmpire && _isTechTable;

            // Trace for an existing official with roles (true, false): umpire only checked gives
            // false (hidden); tech table only checked gives true; both checked gives true because
            // they lack the tech-table role.
            return _isUmpire switch
            {
                true when !_isTechTable => !roles.IsUmpire,   // only umpire checked → exclude existing umpires
                false when _isTechTable => !roles.IsTechTable, // only tech table checked → exclude existing tech tables
                _ => exclusiveCombo && (!roles.IsUmpire || !roles.IsTechTable)
                // both checked → exclude those already covering both roles
            };
        });

        // Text matching is case-insensitive across name, member code, email and affiliate; blank
        // or whitespace text skips this step.
        if (!string.IsNullOrWhiteSpace(text))
        {
            items = items.Where(m =>
                m.FullName.Contains(text, StringComparison.OrdinalIgnoreCase) ||
                m.MemberCode.Contains(text, StringComparison.OrdinalIgnoreCase) ||
                m.Email.Contains(text, StringComparison.OrdinalIgnoreCase) ||
                m.AffiliateName.Contains(text, StringComparison.OrdinalIgnoreCase));
        }

        foreach (var item in items)
            VirtualMembers.Add(item);

        OnPropertyChanged(nameof(MemberCountLabel));
    }

    private static async Task OnProvisionOfficialAsync() =>
        await Shell.Current.GoToAsync("federationadminprovisionofficial");

    private async Task OnMemberSelectedAsync()
    {
        // Confirming with nothing selected does nothing, and no message is sent.
        if (_selectedMembers.Count == 0)
        {
            return;
        }
        try
        {
            // Matching is by MemberId against the raw list, so every raw record that shares a
            // selected id is included.
            var selectedIds = _selectedMembers.Select(m => m.MemberId).ToHashSet();

            var selectedRawMembers = _allRawMembers
                .Where(r => selectedIds.Contains(r.MemberId))
                .Select(m => new SqliteCurrentSeasonMember
                {
                    MemberId = m.MemberId,
                    Name = m.Name,
                    Surname = m.Surname,
                    Email = m.Email,
                    Cellphone = m.Cellphone,
                    IdNumber = m.IdNumber,
                    IsActive = m.IsActive,
                    GenderId = m.GenderId,
                    AssociationFederationAffiliateId = m.AssociationFederationAffiliateId,
                    MemberCode = m.MemberCode,
                    MemberName = m.MemberName,
                    MemberSurname = m.MemberSurname,
                    MemberEmail = m.MemberEmail,
                    MemberFullname = m.MemberFullname,
                    FederationMemberV1Id = m.FederationMemberV1Id,
                    AffiliateMemberV1Id = m.AffiliateMemberV1Id,
                    AssociationFederationId = m.AssociationFederationId,
                    CalendarSeasonId = m.CalendarSeasonId,
                    SyncRequired = m.SyncRequired,
                    IsSyncToSqlServerSuccess = m.IsSyncToSqlServerSuccess,
                }).ToList().AsReadOnly();

            // The message carries the role flags as they stand when the user confirms, not as they
            // were when each member was picked.
            WeakReferenceMessenger.Default.Send(
                new FederationOfficialMemberSelectedMessage(selectedRawMembers, IsUmpire, IsTechTable));
            // Navigation happens only after the message is sent, so the receiving page gets the
            // members before it reappears.
            await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Navigation error: {ex.Message}");
            // Shows the exception's own message, and the page stays open.
            await _alertService.ShowAsync("Error", ex.Message, "OK");
        }
    }

    /// <summary>
    /// CallerMemberName fills in the calling property's name when no name is passed.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
