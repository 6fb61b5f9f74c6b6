/*
 * Backs a multi-select picker of federation officials for one affiliate. LoadAsync reads officials
 * from the local SQLite service and falls back to the server load when none are stored. It then
 * clears any earlier selection, replaces _allItems on the dispatcher, rebuilds VirtualMembers
 * through ApplySortAndFilter and raises ItemsReloaded. The filter and sort properties only store
 * values and notify, so the view must call ApplyFilter to rebuild the visible list.
 * OfficialSelectedCommand sends the ticked officials, with the affiliate id and name, through
 * WeakReferenceMessenger and then navigates back.
 */
using CalraNex.Models;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace CalraNex.PageModels
{
    public class FederationAffiliateAdminMemberSelectOfficialPageModel : INotifyPropertyChanged
    {
        private readonly ISqliteFederationOfficialService _officialService;
        private readonly IAlertService _alertService;
        private string _filterText = string.Empty;
        private bool _isChecking;
        /// <summary>
        /// Unfiltered result of the last load. ApplyFilter always rebuilds from this list, so
        /// clearing the filters restores every official without going back to the database.
        /// </summary>
        private List<SqliteFederationOfficial> _allItems = new();
        // Track which officials are currently ticked — a running list, not a single nullable.
        private List<SqliteFederationOfficial> _selectedItems = new();
        private int _associationFederationAffiliateId;
        private string _affiliateName = string.Empty;
        private bool _filterUmpire;
        private bool _filterTechTable;
        private int _selectedSortIndex;

        public event PropertyChangedEventHandler? PropertyChanged;
        public event EventHandler? ItemsReloaded;

        public ObservableCollection<SqliteFederationOfficial> VirtualMembers { get; } = new();
        public List<string> SortOptions { get; } = new() { "Surname", "Name", "Role" };

        public string FilterText
        {
            get => _filterText;
            // Setting this does not refresh the list by itself; the visible rows change only when
            // ApplyFilter runs.
            set { _filterText = value; OnPropertyChanged(); }
        }

        public bool FilterUmpire
        {
            get => _filterUmpire;
            set { _filterUmpire = value; OnPropertyChanged(); }
        }

        public bool FilterTechTable
        {
            get => _filterTechTable;
            set { _filterTechTable = value; OnPropertyChanged(); }
        }

        public int SelectedSortIndex
        {
            get => _selectedSortIndex;
            set { _selectedSortIndex = value; OnPropertyChanged(); }
        }

        public bool IsChecking
        {
            get => _isChecking;
            set
            {
                _isChecking = value;
                OnPropertyChanged();
                // IsBusy reads the same field, so it is notified here to keep both bindings in
                // step.
                OnPropertyChanged(nameof(IsBusy));
            }
        }
        public bool IsBusy => _isChecking;

        /// <summary>
        /// Counts the filtered rows on screen, not _allItems. For example, with 40 officials loaded
        /// and 3 matching the filter, this gives "3 officials". It is only re-notified by
        /// ApplyFilter and by a load.
        /// </summary>
        public string MemberCountLabel => VirtualMembers.Count == 1
            ? "1 official"
            : $"{VirtualMembers.Count} officials";

        // How many officials are currently tapped — used to show a live count.
        public int SelectedCount => _selectedItems.Count;

        public bool HasSelection => _selectedItems.Count > 0;

        // "X officials selected" — empty string when nothing is tapped so the label
        // stays hidden rather than showing a confusing "0 selected" message.
        public string SelectionCountLabel => _selectedItems.Count switch
        {
            0 => string.Empty,
            1 => "1 official selected",
            _ => $"{_selectedItems.Count} officials selected"
        };

        // Button label reflects the current selection count.
        public string AddButtonText => _selectedItems.Count switch
        {
            0 => "Add Selected",
            1 => "1 Official Selected",
            _ => $"{_selectedItems.Count} Officials Selected"
        };

        // The full list of officials currently selected — read by the page when the button is tapped.
        public IReadOnlyList<SqliteFederationOfficial> SelectedOfficials => _selectedItems.AsReadOnly();

        // Replaces the whole selection with the given list.
        public List<SqliteFederationOfficial> SelectedOfficialsList
        {
            set
            {
                // The given list becomes the selection itself, so later Select, Deselect and
                // Toggle calls change that same list. It must not be null, because every count
                // property reads it.
                _selectedItems = value;
                NotifySelection();
            }
        }

        // Adds an official to the selection if it isn't already selected.
        public void Select(SqliteFederationOfficial official)
        {
            // Contains uses the official type's equality, which prevents duplicates. Notifications
            // are raised even when the official was already selected.
            if (!_selectedItems.Contains(official))
                _selectedItems.Add(official);

            NotifySelection();
        }

        public void Deselect(SqliteFederationOfficial official)
        {
            // Removing an official that is not selected changes nothing, but the labels are still
            // notified.
            _selectedItems.Remove(official);
            NotifySelection();
        }

        // Treats the tap as a toggle: adds the official if it wasn't selected,
        // or removes it if it was.
        public void ToggleSelection(SqliteFederationOfficial official)
        {
            if (_selectedItems.Contains(official))
                _selectedItems.Remove(official);
            else
                _selectedItems.Add(official);

            NotifySelection();
        }

        /// <summary>
        /// AddButtonText, HasSelection, SelectionCountLabel and SelectedCount are all computed from
        /// _selectedItems, so each one must be raised after any change to the selection.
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
            set { _associationFederationAffiliateId = value; OnPropertyChanged(); }
        }

        public string AffiliateName
        {
            get => _affiliateName;
            set { _affiliateName = value; OnPropertyChanged(); }
        }

        public ICommand RefreshCommand { get; }
        public ICommand OfficialSelectedCommand { get; }
        public ICommand CancelCommand { get; }

        public FederationAffiliateAdminMemberSelectOfficialPageModel(
            ISqliteFederationOfficialService officialService,
            IAlertService alertService)
        {
            _officialService = officialService;
            _alertService = alertService;

            // Exceptions from loading are caught inside LoadAsync, so the async lambda does not
            // surface them.
            RefreshCommand = new Command(async () => await LoadAsync());
            OfficialSelectedCommand = new AsyncRelayCommand(OnOfficialSelected);
            // Cancel navigates back without sending a message, so the parent page receives no
            // officials.
            CancelCommand = new AsyncRelayCommand(async () =>
                await Shell.Current.GoToAsync(".."));
        }

        public async Task InitialiseAsync()
        {
            await LoadAsync();
        }

        private async Task LoadAsync()
        {
            // Stays true for the whole load and is reset in the finally block, even when loading
            // fails.
            IsChecking = true;
            // The text filter is cleared on every load by writing the field and notifying, so the
            // bound entry empties too. The role flags and sort index are kept and still apply to
            // the new list.
            _filterText = string.Empty;
            OnPropertyChanged(nameof(FilterText));

            try
            {
                // Always read officials from local SQLite so the picker works entirely
                // offline.
                var officials = (await _officialService.GetSqliteFederationOfficialsAsync()).ToList();

                // Only an empty local result triggers the server fetch. If that fetch fails, an
                // alert is shown and loading carries on with the empty list, so the page shows "0
                // officials" instead of stopping.
                if (officials.Count == 0)
                {
                    // Falls back to pulling from SQL Server if SQLite is still empty.
                    Console.WriteLine("[FederationAffiliateAdminMemberSelectPageModel] No officials in SQLite — fetching from server.");
                    try
                    {
                        var fromServer = (await _officialService.LoadSqliteFederationOfficialsFromSqlServerAsync()).ToList();
                        officials = fromServer;
                        Console.WriteLine($"[FederationAffiliateAdminMemberSelectPageModel] Server returned {officials.Count} officials.");
                    }
                    catch (Exception serverEx)
                    {
                        Console.WriteLine($"[FederationAffiliateAdminMemberSelectPageModel] Server fetch failed: {serverEx.Message}");
                        await _alertService.ShowAsync("Server Error",
                            $"Could not load officials from server:\n{serverEx.Message}", "OK");
                    }
                }

                Console.WriteLine($"[FederationAffiliateAdminMemberSelectPageModel] Total officials to display: {officials.Count}.");

                // Reset selection for each new page visit.
                _selectedItems.Clear();
                // The selection is reset before the list is replaced, so ticks never refer to rows
                // from an earlier visit.
                OnPropertyChanged(nameof(AddButtonText));
                OnPropertyChanged(nameof(HasSelection));
                OnPropertyChanged(nameof(SelectionCountLabel));

                // VirtualMembers is bound to the UI, so it is rebuilt on the dispatcher. Dispatch
                // queues the work, so it can run after the finally block has cleared IsChecking.
                // When Application.Current is null, the list is not replaced.
                Application.Current?.Dispatcher.Dispatch(() =>
                {
                    _allItems = officials;
                    VirtualMembers.Clear();
                    foreach (var o in ApplySortAndFilter(_allItems))
                        VirtualMembers.Add(o);
                    OnPropertyChanged(nameof(MemberCountLabel));

                    // Raised only after the rows are rebuilt, so handlers see the new list.
                    ItemsReloaded?.Invoke(this, EventArgs.Empty);
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading officials: {ex.Message}");
                await _alertService.ShowAsync("Error", "Failed to load officials.", "OK");
            }
            finally
            {
                IsChecking = false;
            }
        }

        private async Task OnOfficialSelected()
        {
            // With nothing ticked, no message is sent and the page stays open.
            if (_selectedItems.Count == 0) return;

            try
            {
                // Send the entire selected batch to the parent detail page.
                // Using AsReadOnly so the receiving page can't accidentally modify it.
                WeakReferenceMessenger.Default.Send(
                    new FederationOfficialSelectedMessage(
                        _selectedItems.AsReadOnly(),
                        _associationFederationAffiliateId,
                        _affiliateName));

                // WeakReferenceMessenger delivers to registered recipients during Send, so the
                // parent has the batch before this page is popped. The read-only view wraps
                // _selectedItems itself, so recipients see any later change to the selection.
                await Shell.Current.GoToAsync("..");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Navigation error: {ex.Message}");
                await _alertService.ShowAsync("Error", ex.Message, "OK");
            }
        }


        /// <summary>
        /// Changes the bound collection, so it must run on the UI thread. It reads whatever filter
        /// flags, text and sort index are set at that moment.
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
            // When neither role box is ticked, every official passes. When one or both are ticked,
            // the roles are combined with OR. For example, with only Umpire ticked, just officials
            // whose IsUmpire is true pass; a null IsUmpire is excluded by the == true test.
            bool bothUnchecked = !_filterUmpire && !_filterTechTable;

            var filtered = source.Where(o =>
                bothUnchecked ||
                (_filterUmpire && o.IsUmpire == true) ||
                (_filterTechTable && o.IsTechTable == true));

            // Case-insensitive substring match on name, surname or email, with null fields treated
            // as empty. For example, "van" matches the surname "Van Wyk".
            if (!string.IsNullOrWhiteSpace(_filterText))
            {
                filtered = filtered.Where(o =>
                    (o.MemberName ?? string.Empty).Contains(_filterText, StringComparison.OrdinalIgnoreCase) ||
                    (o.MemberSurname ?? string.Empty).Contains(_filterText, StringComparison.OrdinalIgnoreCase) ||
                    (o.MemberEmail ?? string.Empty).Contains(_filterText, StringComparison.OrdinalIgnoreCase));
            }

            // The index follows the positions in SortOptions: 0 Surname, 1 Name, 2 Role, and any
            // other value falls back to surname order. The role sort labels every official whose
            // IsTechTable is not true as "Umpire", so "Tech Table" officials come first.
            return _selectedSortIndex switch
            {
                1 => filtered.OrderBy(o => o.MemberName).ThenBy(o => o.MemberSurname),
                2 => filtered.OrderBy(o => o.IsTechTable == true ? "Tech Table" : "Umpire")
                              .ThenBy(o => o.MemberSurname),
                _ => filtered.OrderBy(o => o.MemberSurname).ThenBy(o => o.MemberName)
            };
        }

        /// <summary>
        /// No equality check, so every call raises the event.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
