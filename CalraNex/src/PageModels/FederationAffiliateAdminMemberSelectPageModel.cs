/*
 * Page model for picking one or more current-season members from a filterable, sorted list and
 * passing them back to the previous page. LoadAsync fetches the members, clears any selection,
 * then rebuilds VirtualMembers on the UI dispatcher and raises ItemsReloaded. ToggleSelection
 * flips a row wrapper and keeps _selectedItems in step with it. OnMemberSelected sends the chosen
 * members, with the affiliate id and name, through WeakReferenceMessenger and then navigates back.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;
using System.Windows.Input;
using WelvaDor.Data.Services.Interfaces;
using CalraNex.Models;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.PageModels;

/// Row wrapper for multi-select list with CheckBox visual state
public class AffiliateAdminMemberSelectItem : INotifyPropertyChanged
{
    public required SqliteAllCurrentSeasonMember Member { get; init; }
    
    /// <summary>
    /// Null names and surnames become empty strings, so bindings never receive null.
    /// </summary>
    public string Name => Member.Name ?? string.Empty;
    public string Surname => Member.Surname ?? string.Empty;
    public string MemberCode => Member.MemberCode;
    public string Email => Member.Email;

    private bool _isSelected;
    /// <summary>
    /// The setter raises change notices for the three colour properties as well, because they are
    /// computed from IsSelected and would not refresh in the view otherwise.
    /// </summary>
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            _isSelected = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RowBackground)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CheckBoxBackground)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CheckBoxStroke)));
        }
    }

    public string RowBackground => IsSelected ? "#1E3A5F" : "Transparent";
    public string CheckBoxBackground => IsSelected ? "#512BD4" : "Transparent";
    public string CheckBoxStroke => IsSelected ? "#512BD4" : "#6B7280";

    public event PropertyChangedEventHandler? PropertyChanged;
}

public class FederationAffiliateAdminMemberSelectPageModel : INotifyPropertyChanged
{
    private readonly ISqliteCurrentSeasonMemberService _memberService;
    private readonly IAlertService _alertService;

    // Data
    private List<SqliteAllCurrentSeasonMember> _allItems = new();
    private List<AffiliateAdminMemberSelectItem> _selectedItems = new();
    public ObservableCollection<AffiliateAdminMemberSelectItem> VirtualMembers { get; }

    // Filter and sort
    private string _filterText = string.Empty;
    private bool _isChecking;
    /// <summary>
    /// ApplySortAndFilter treats 1 as first name then surname; any other value sorts by surname
    /// then first name.
    /// </summary>
    private int _selectedSortIndex = 0; // 0 = Surname+first name, 1 = first name+surname

    public List<string> SortOptions { get; } = new() { "Surname", "Name" };

    // Navigation state for AssociationFederationAffiliateId and AffiliateName
    private int _associationFederationAffiliateId;
    private string _affiliateName = string.Empty;

    // Commands
    public ICommand RefreshCommand { get; }
    public ICommand MemberSelectedCommand { get; }
    public ICommand ProvisionMemberCommand { get; }
    public ICommand CancelCommand { get; }
    // Properties
    public string FilterText
    {
        get => _filterText;
        // Setting the text does not refilter the list; ApplyFilter has to be called afterwards.
        set { _filterText = value; OnPropertyChanged(); }
    }

    public bool IsChecking
    {
        get => _isChecking;
        set
        {
            _isChecking = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsBusy));
        }
    }

    public bool IsBusy => _isChecking;

    public int SelectedCount => _selectedItems.Count;
    public bool HasSelection => _selectedItems.Count > 0;

    /// <summary>
    /// For example, 0 rows gives "0 members" and 1 row gives "1 member".
    /// </summary>
    public string MemberCountLabel => VirtualMembers.Count == 1
        ? "1 member"
        : $"{VirtualMembers.Count} members";

    /// <summary>
    /// The label is empty when nothing is selected, so the view shows no count text.
    /// </summary>
    public string SelectionCountLabel => _selectedItems.Count switch
    {
        0 => string.Empty,
        1 => "1 member selected",
        _ => $"{_selectedItems.Count} members selected"
    };

    public string AddButtonText => _selectedItems.Count switch
    {
        0 => "Add Selected",
        1 => "1 Member Selected",
        _ => $"{_selectedItems.Count} Members Selected"
    };

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? ItemsReloaded;

    public FederationAffiliateAdminMemberSelectPageModel(
        ISqliteCurrentSeasonMemberService memberService,
        IAlertService alertService)
    {
        _memberService = memberService;
        _alertService = alertService;

        RefreshCommand = new Command(async () => await LoadAsync());
        MemberSelectedCommand = new AsyncRelayCommand(OnMemberSelected);
        ProvisionMemberCommand = new AsyncRelayCommand(OnProvisionMemberAsync);
        CancelCommand = new AsyncRelayCommand(async () => await Shell.Current.GoToAsync(".."));

        VirtualMembers = new ObservableCollection<AffiliateAdminMemberSelectItem>();
    }

    /// <summary>
    /// Entries are removed by Member reference before the add, so a member appears at most once
    /// even if its row wrapper has been recreated. Toggling an unselected row gives a count of 1,
    /// and toggling it again gives 0.
    /// </summary>
    public void ToggleSelection(AffiliateAdminMemberSelectItem item)
    {
        item.IsSelected = !item.IsSelected;
        _selectedItems.RemoveAll(i => ReferenceEquals(i.Member, item.Member));
        if (item.IsSelected)
            _selectedItems.Add(item);

        NotifySelection();
    }

    /// <summary>
    /// Every property computed from _selectedItems is listed here, so each selection change
    /// refreshes all of them together.
    /// </summary>
    private void NotifySelection()
    {
        OnPropertyChanged(nameof(AddButtonText));
        OnPropertyChanged(nameof(HasSelection));
        OnPropertyChanged(nameof(SelectionCountLabel));
        OnPropertyChanged(nameof(SelectedCount));
    }
    public int AssociationFederationAffiliateId
    {
        get => _associationFederationAffiliateId;
        set
        {
            _associationFederationAffiliateId = value;
            OnPropertyChanged();
        }
    }

    public string AffiliateName
    {
        get => _affiliateName;
        set
        {
            _affiliateName = value;
            OnPropertyChanged();
        }
    }

    public async Task InitialiseAsync()
    {
        await LoadAsync();
    }

    /// <summary>
    /// Because of ConfigureAwait(false), the code after the service call may run off the UI thread.
    /// For that reason the collection changes are dispatched to the UI thread. The filter is
    /// cleared first, so a reload always shows every member.
    /// </summary>
    private async Task LoadAsync()
    {
        try
        {
            IsChecking = true;
            _filterText = string.Empty;
            OnPropertyChanged(nameof(FilterText));

            var members = (await _memberService.LoadSqliteAllCurrentSeasonMembersFromSqlServerAsync().ConfigureAwait(false)).ToList();
            // Clear selection on reload
            _selectedItems.Clear();
            NotifySelection();

            // _allItems is replaced inside the dispatched block, so ApplyFilter on the UI thread
            // never sees a list that is only half swapped. ItemsReloaded fires after the rows are
            // in place.
            Application.Current?.Dispatcher.Dispatch(() =>
            {
                _allItems = members;
                VirtualMembers.Clear();
                foreach (var m in ApplySortAndFilter(_allItems))
                    VirtualMembers.Add(new AffiliateAdminMemberSelectItem { Member = m });
                OnPropertyChanged(nameof(MemberCountLabel));
                ItemsReloaded?.Invoke(this, EventArgs.Empty);
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[FederationAffiliateAdminMemberSelectPageModel] Error loading members: {ex.Message}");
            await _alertService.ShowAsync("Error", "Failed to load members.", "OK");
        }
        finally
        {
            IsChecking = false;
        }
    }
    
    /// <summary>
    /// Nothing is sent when the selection is empty. The members go out as a read-only copy in the
    /// order they were selected, so later changes to _selectedItems do not reach receivers.
    /// </summary>
    private async Task OnMemberSelected()
    {
        if (_selectedItems.Count == 0) return;

        try
        {            
            WeakReferenceMessenger.Default.Send(new AffiliateAdminMemberSelectedMessage(
                _selectedItems.Select(i => i.Member).ToList().AsReadOnly(),
                _associationFederationAffiliateId,
                _affiliateName));

            await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Navigation error: {ex.Message}");
            await _alertService.ShowAsync("Error", ex.Message, "OK");
        }
    }

    private static async Task OnProvisionMemberAsync()
    {
        await Shell.Current.GoToAsync("federationadminprovisionmember");
    }

    /// <summary>
    /// Each rebuild creates fresh row wrappers, and MemberCountLabel is raised because the visible
    /// count may have changed.
    /// </summary>
    public void ApplyFilter()
    {
        Application.Current?.Dispatcher.Dispatch(() =>
        {
            VirtualMembers.Clear();
            foreach (var m in ApplySortAndFilter(_allItems))
                VirtualMembers.Add(new AffiliateAdminMemberSelectItem { Member = m });
            OnPropertyChanged(nameof(MemberCountLabel));
        });
    }

    /// <summary>
    /// A member matches when the filter text appears, ignoring case, in its name, surname, email,
    /// member code or affiliate name; null fields count as empty. For example, "smi" matches the
    /// surname "Smith". A blank or whitespace-only filter keeps every member.
    /// </summary>
    private IEnumerable<SqliteAllCurrentSeasonMember> ApplySortAndFilter(IEnumerable<SqliteAllCurrentSeasonMember> source)
    {
        var query = source.AsEnumerable();

        if (!string.IsNullOrWhiteSpace(_filterText))
            query = query.Where(m =>
                (m.Name ?? string.Empty).Contains(_filterText, StringComparison.OrdinalIgnoreCase) ||
                (m.Surname ?? string.Empty).Contains(_filterText, StringComparison.OrdinalIgnoreCase) ||
                (m.Email ?? string.Empty).Contains(_filterText, StringComparison.OrdinalIgnoreCase) ||
                (m.MemberCode ?? string.Empty).Contains(_filterText, StringComparison.OrdinalIgnoreCase) ||
                (m.AffiliateName ?? string.Empty).Contains(_filterText, StringComparison.OrdinalIgnoreCase));

        // The ordering uses the default string comparer on the raw property values, with the
        // second key breaking ties on the first.
        return _selectedSortIndex == 1
            ? query.OrderBy(m => m.Name).ThenBy(m => m.Surname)
            : query.OrderBy(m => m.Surname).ThenBy(m => m.Name);
    }

    /// <summary>
    /// With CallerMemberName, calls from a setter pass that property's name on their own.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
