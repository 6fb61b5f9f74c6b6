/*
 * Lets the user pick federation officials from a filtered, sorted list and sends the chosen set
 * back through the messenger before navigating back. LoadAsync reads officials from local SQLite
 * and falls back to the server when the local store is empty. It then restores the preselected
 * officials and, on the dispatcher, rebuilds VirtualMembers from _allItems and raises
 * ItemsReloaded. The filter and sort properties only store their values, so the visible list
 * changes only when ApplyFilter or a load runs. Selection methods all end in NotifySelection, and
 * each load resets the selection to the snapshot taken when SelectedOfficialsList was last set.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using CalraNex.Models;
using CalraNex.Services;
using Microsoft.Maui.Controls;

namespace CalraNex.PageModels;

public class TechTableAdminMemberSelectPageModel : INotifyPropertyChanged
{
    private readonly ISqliteFederationOfficialService _officialService;
    private readonly IAlertService _alertService;
    private readonly ILoadingService _loadingService;

    private string _filterText         = string.Empty;
    private bool _isChecking;
    private bool _filterUmpire;
    private bool _filterTechTable;
    private int _selectedSortIndex;

    /// <summary>
    /// _allItems holds the full result of the last load; VirtualMembers holds only the subset that
    /// passes the current filter and sort.
    /// </summary>
    private List<SqliteFederationOfficial> _allItems    = new();
    private List<SqliteFederationOfficial> _selectedItems = new();
    /// <summary>
    /// A snapshot copy, so later selection edits do not change what a reload restores.
    /// </summary>
    private List<SqliteFederationOfficial> _preselectedItems = new();

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Raised inside the dispatched callback after VirtualMembers has been refilled, so handlers
    /// see the new list.
    /// </summary>
    public event EventHandler? ItemsReloaded;

    public ObservableCollection<SqliteFederationOfficial> VirtualMembers { get; } = new();

    /// <summary>
    /// The position of each option is the index ApplySortAndFilter switches on: 0 surname, 1 name,
    /// 2 role.
    /// </summary>
    public List<string> SortOptions { get; } = new()
    {
        "Surname", "Name", "Role"
    };

    /// <summary>
    /// Setting this does not refilter; ApplyFilter has to be called for the list to change.
    /// </summary>
    public string FilterText
    {
        get => _filterText;
        set { _filterText = value; OnPropertyChanged(); }
    }

    public bool FilterUmpire { get => _filterUmpire; set { _filterUmpire = value; OnPropertyChanged(); } }
    public bool FilterTechTable { get => _filterTechTable; set { _filterTechTable = value; OnPropertyChanged(); } }
    public int SelectedSortIndex { get => _selectedSortIndex; set { _selectedSortIndex = value; OnPropertyChanged(); } }

    public bool IsChecking
    {
        get => _isChecking;
        // IsBusy is computed from _isChecking, so both names are raised to keep bindings on either
        // one current.
        set { _isChecking = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsBusy)); }
    }

    public bool IsBusy => _isChecking;

    public int SelectedCount => _selectedItems.Count;
    public bool HasSelection  => _selectedItems.Count > 0;

    /// <summary>
    /// Counts only the displayed officials; for example, 10 loaded with 3 passing the filter gives
    /// "3 officials".
    /// </summary>
    public string MemberCountLabel =>
        VirtualMembers.Count == 1 ? "1 official" : $"{VirtualMembers.Count} officials";

    /// <summary>
    /// Empty at zero so nothing shows; for example, 4 selected gives "4 officials selected".
    /// </summary>
    public string SelectionCountLabel => _selectedItems.Count switch
    {
        0 => string.Empty,
        1 => "1 official selected",
        _ => $"{_selectedItems.Count} officials selected"
    };

    public string AddButtonText => _selectedItems.Count switch
    {
        0 => "Add Selected",
        1 => "1 Official Selected",
        _ => $"{_selectedItems.Count} Officials Selected"
    };

    /// <summary>
    /// AsReadOnly wraps the live list rather than copying it, so later selection changes show
    /// through.
    /// </summary>
    public IReadOnlyList<SqliteFederationOfficial> SelectedOfficials => _selectedItems.AsReadOnly();

    /// <summary>Pre-select officials already in the club (shows checkmarks on load).</summary>
    public List<SqliteFederationOfficial> SelectedOfficialsList
    {
        // Stores the caller's list itself, not a copy, so later Select, Deselect and Toggle calls
        // also change that list. A reload restores the contents it had when assigned.
        set { _selectedItems = value; _preselectedItems = new List<SqliteFederationOfficial>(value); NotifySelection(); }
    }

    /// <summary>
    /// Contains uses the equality of SqliteFederationOfficial, so an official already present is
    /// not added twice.
    /// </summary>
    public void Select(SqliteFederationOfficial official)
    {
        if (!_selectedItems.Contains(official))
            _selectedItems.Add(official);
        NotifySelection();
    }

    /// <summary>
    /// Removing an official that is not selected changes nothing but still raises the
    /// notifications.
    /// </summary>
    public void Deselect(SqliteFederationOfficial official)
    {
        _selectedItems.Remove(official);
        NotifySelection();
    }

    public void ToggleSelection(SqliteFederationOfficial official)
    {
        if (_selectedItems.Contains(official))
            _selectedItems.Remove(official);
        else
            _selectedItems.Add(official);
        NotifySelection();
    }

    /// <summary>
    /// The four raised properties are all derived from _selectedItems.Count, so any change to the
    /// list needs all of them raised.
    /// </summary>
    private void NotifySelection()
    {
        OnPropertyChanged(nameof(AddButtonText));
        OnPropertyChanged(nameof(HasSelection));
        OnPropertyChanged(nameof(SelectionCountLabel));
        OnPropertyChanged(nameof(SelectedCount));
    }

    /// <summary>
    /// Carried unchanged into the FederationOfficialSelectedMessage when the selection is
    /// confirmed.
    /// </summary>
    private int _associationFederationAffiliateId;
    public int AssociationFederationAffiliateId
    {
        get => _associationFederationAffiliateId;
        set { _associationFederationAffiliateId = value; OnPropertyChanged(); }
    }

    private string _affiliateName = string.Empty;
    public string AffiliateName
    {
        get => _affiliateName;
        set { _affiliateName = value; OnPropertyChanged(); }
    }

    public ICommand RefreshCommand { get; }
    public ICommand OfficialSelectedCommand { get; }
    public ICommand CancelCommand { get; }

    public TechTableAdminMemberSelectPageModel(
        ISqliteFederationOfficialService officialService,
        IAlertService alertService,
        ILoadingService loadingService)
    {
        _officialService = officialService;
        _alertService    = alertService;
        _loadingService  = loadingService;

        // LoadAsync catches its own exceptions, so the async lambda in this Command does not let
        // load failures escape.
        RefreshCommand        = new Command(async () => await LoadAsync());
        OfficialSelectedCommand = new AsyncRelayCommand(OnOfficialSelected);
        // ".." pops one page off the Shell navigation stack without sending any message.
        CancelCommand         = new AsyncRelayCommand(async () =>
            await Shell.Current.GoToAsync(".."));
    }

    public async Task InitialiseAsync()
    {
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // The filter text is cleared through the field plus a manual notification, so every fresh
        // load shows the whole list.
        _loadingService.Show("Loading officials...");
        IsChecking = true;
        _filterText = string.Empty;
        OnPropertyChanged(nameof(FilterText));
        try
        {
            var officials = (await _officialService.GetSqliteFederationOfficialsAsync()).ToList();

            if (officials.Count == 0)
            {
                // SQLite empty — first launch, fetch from server
                System.Console.WriteLine("[TechTableAdminMemberSelectPageModel] No officials in SQLite — fetching from server.");
                _loadingService.Show("Fetching from server...");
                try
                {
                    // If the server call throws, officials stays empty; an alert is shown and the
                    // load continues, displaying an empty list.
                    var fromServer = await _officialService.LoadSqliteFederationOfficialsFromSqlServerAsync();
                    officials = fromServer.ToList();
                    System.Console.WriteLine($"[TechTableAdminMemberSelectPageModel] Server returned {officials.Count} officials.");
                }
                catch (Exception serverEx)
                {
                    System.Console.WriteLine($"[TechTableAdminMemberSelectPageModel] Server fetch failed: {serverEx.Message}");
                    await _alertService.ShowAsync("Server Error",
                        $"Could not load officials from server:\n{serverEx.Message}", "OK");
                }
            }
            System.Console.WriteLine($"[TechTableAdminMemberSelectPageModel] Total officials to display: {officials.Count}.");

            // Reset selections to the pre-selection on each fresh load
            _selectedItems.Clear();
            // Clear and AddRange refill the same list object, so a list passed in through
            // SelectedOfficialsList is refilled rather than replaced.
            _selectedItems.AddRange(_preselectedItems);
            OnPropertyChanged(nameof(AddButtonText));
            OnPropertyChanged(nameof(HasSelection));
            OnPropertyChanged(nameof(SelectionCountLabel));

            // The ObservableCollection that views bind to is changed on the UI dispatcher; if
            // Application.Current is null, the list and _allItems are not updated.
            Application.Current?.Dispatcher.Dispatch(() =>
            {
                // _allItems is replaced inside the callback, so ApplyFilter works on whichever
                // load was applied last.
                _allItems = officials;
                VirtualMembers.Clear();
                foreach (var o in ApplySortAndFilter(_allItems))
                    VirtualMembers.Add(o);
                OnPropertyChanged(nameof(MemberCountLabel));
                ItemsReloaded?.Invoke(this, EventArgs.Empty);
            });
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Error loading officials: {ex.Message}");
            await _alertService.ShowAsync("Error", "Failed to load officials.", "OK");
        }
        finally
        {
            IsChecking = false;
            _loadingService.Hide();
        }
    }

    private async Task OnOfficialSelected()
    {
        // Confirming with nothing selected does nothing: no message is sent and there is no
        // navigation.
        if (_selectedItems.Count == 0) return;
        try
        {
            // The message carries a read-only wrapper over _selectedItems rather than a copy, so
            // receivers see the same list this page model holds.
            WeakReferenceMessenger.Default.Send(
                new FederationOfficialSelectedMessage(
                    _selectedItems.AsReadOnly(),
                    _associationFederationAffiliateId,
                    _affiliateName));

            await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Navigation error: {ex.Message}");
            await _alertService.ShowAsync("Error", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Rebuilds VirtualMembers from _allItems without dispatching, so it changes the bound
    /// collection on whatever thread calls it.
    /// </summary>
    public void ApplyFilter()
    {
        VirtualMembers.Clear();
        foreach (var o in ApplySortAndFilter(_allItems))
            VirtualMembers.Add(o);
        OnPropertyChanged(nameof(MemberCountLabel));
    }

    private IEnumerable<SqliteFederationOfficial> ApplySortAndFilter(IEnumerable<SqliteFederationOfficial> source)
    {
        // With neither role box checked, no role filter applies; with both checked, an official
        // passes with either role. Comparing to true makes a null flag count as false.
        var bothUnchecked = !_filterUmpire && !_filterTechTable;

        var result = source.Where(o =>
            bothUnchecked ||
            (_filterUmpire    && o.IsUmpire     == true) ||
            (_filterTechTable && o.IsTechTable  == true));

        // Matching is case-insensitive across name, surname and email, with null fields treated as
        // empty; for example, "smi" matches the surname "Smith".
        if (!string.IsNullOrWhiteSpace(_filterText))
        {
            result = result.Where(o =>
                (o.MemberName    ?? string.Empty).Contains(_filterText, StringComparison.OrdinalIgnoreCase) ||
                (o.MemberSurname ?? string.Empty).Contains(_filterText, StringComparison.OrdinalIgnoreCase) ||
                (o.MemberEmail   ?? string.Empty).Contains(_filterText, StringComparison.OrdinalIgnoreCase));
        }

        // Role sort orders "Tech Table" before "Umpire" alphabetically, and officials with both
        // flags count as Tech Table. Any index other than 1 or 2 falls back to surname then name.
        return _selectedSortIndex switch
        {
            1 => result.OrderBy(o => o.MemberName).ThenBy(o => o.MemberSurname),
            2 => result.OrderBy(o => o.IsTechTable == true ? "Tech Table" : "Umpire").ThenBy(o => o.MemberSurname),
            _ => result.OrderBy(o => o.MemberSurname).ThenBy(o => o.MemberName)
        };
    }

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
