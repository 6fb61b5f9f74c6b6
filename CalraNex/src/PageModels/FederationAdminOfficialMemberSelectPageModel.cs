/*
 * Loads current-season members from the member service, turns them into display items sorted by
 * affiliate, surname and name, and shows them through a filterable observable collection. The user
 * toggles items into a selection list and sets umpire and tech-table flags. Confirming sends a
 * messenger message that carries the matching raw member records and those flags, then navigates
 * back. LoadMembersAsync must run, through InitialiseAsync or RefreshCommand, before filtering or
 * selection can do anything, because both read the lists it fills.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using CalraNex.Models;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace CalraNex.PageModels
{
    /// <summary>
    /// One display row per member. Null source strings become empty, so filtering and FullName
    /// never meet a null.
    /// </summary>
    public class FederationOfficialMemberSelectItem
    {
        public string Name { get; set; } = string.Empty;
        public string Surname { get; set; } = string.Empty;
        public string AffiliateName { get; set; } = string.Empty;
        public string MemberCode { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public int MemberId { get; set; }
        /// <summary>
        /// Trim covers a missing part: Name "Ana" with an empty Surname gives "Ana", not "Ana ".
        /// </summary>
        public string FullName { get => (Name + " " + Surname).Trim(); }

        /// <summary>
        /// Zero when the source value is null (set in LoadMembersAsync).
        /// </summary>
        public int FederationMemberV1Id { get; set; }
    }

    public class FederationAdminOfficialMemberSelectPageModel : INotifyPropertyChanged
    {
        private readonly ISqliteCurrentSeasonMemberService _memberService;
        private readonly IAlertService _alertService;

        public ObservableCollection<FederationOfficialMemberSelectItem> VirtualMembers { get; } = [];

        private string _filterText = string.Empty;
        /// <summary>
        /// Each change rebuilds the visible list at once, except while IsChecking is true, so the
        /// reset done during loading does not filter the old item list.
        /// </summary>
        public string FilterText { get => _filterText; set { _filterText = value; OnPropertyChanged(); if (!_isChecking) ApplyFilter(); } }

        private bool _isChecking;
        public bool IsChecking { get => _isChecking; set { _isChecking = value; OnPropertyChanged(); } }

        private bool _isUmpire;
        public bool IsUmpire { get => _isUmpire; set { _isUmpire = value; OnPropertyChanged(); } }

        private bool _isTechTable;
        public bool IsTechTable { get => _isTechTable; set { _isTechTable = value; OnPropertyChanged(); } }

        public event PropertyChangedEventHandler? PropertyChanged;
        public event EventHandler? MembersReloaded;

        /// <summary>
        /// The source records are kept so that OnMemberSelectedAsync can send them, rather than the
        /// display items, matched by MemberId.
        /// </summary>
        private List<SqliteCurrentSeasonMember> _allRawMembers = [];
        private List<FederationOfficialMemberSelectItem> _allMemberItems = [];
        /// <summary>
        /// Items are selected by reference, so items created by a later load never match earlier
        /// entries. The load therefore clears this list.
        /// </summary>
        private readonly List<FederationOfficialMemberSelectItem> _selectedMembers = [];

        public int SelectedCount => _selectedMembers.Count;
        public IReadOnlyList<FederationOfficialMemberSelectItem> SelectedMembers => _selectedMembers.AsReadOnly();

        /// <summary>
        /// Example: with three items selected the text is "3 Members Selected".
        /// </summary>
        public string AddButtonText => _selectedMembers.Count switch
        {
            0 => "Add Selected",
            1 => "1 Member Selected",
            _ => $"{_selectedMembers.Count} Members Selected",
        };

        public bool HasSelection => _selectedMembers.Count > 0;

        /// <summary>
        /// Counts the visible, filtered list, not every loaded member.
        /// </summary>
        public string MemberCountLabel => VirtualMembers.Count == 1 ? "1 member" : $"{VirtualMembers.Count} members";

        public ICommand RefreshCommand { get; }
        public ICommand MemberSelectedCommand { get; }
        public ICommand ProvisionOfficialCommand { get; }
        public ICommand CancelCommand { get; }

        public FederationAdminOfficialMemberSelectPageModel(ISqliteCurrentSeasonMemberService memberService, IAlertService alertService)
        {
            _memberService = memberService;
            _alertService = alertService;

            RefreshCommand = new Command(async () => { await LoadMembersAsync(); });
            MemberSelectedCommand = new AsyncRelayCommand(OnMemberSelectedAsync);
            ProvisionOfficialCommand = new AsyncRelayCommand(OnProvisionOfficialAsync);
            CancelCommand = new AsyncRelayCommand(() => Shell.Current.GoToAsync(".."));
        }

        public async Task InitialiseAsync()
        {
            await LoadMembersAsync();
        }

        private async Task LoadMembersAsync()
        {
            try
            {
                IsChecking = true;
                // Cleared while IsChecking is true, so the setter skips ApplyFilter.
                FilterText = string.Empty;

                // ConfigureAwait(false) lets the rest of the method run off the UI thread, which
                // is why the collection updates below are dispatched.
                _allRawMembers = (await _memberService.GetSqliteCurrentSeasonMembersAsync().ConfigureAwait(false)).ToList();
                // The selection and the role flags reset on every load, because the new item
                // instances could not match the old selected references.
                _selectedMembers.Clear();
                IsUmpire = false;
                IsTechTable = false;
                OnPropertyChanged(nameof(AddButtonText));

                var items = _allRawMembers.Select(m => new FederationOfficialMemberSelectItem
                {
                    MemberId = m.MemberId,
                    Name = m.Name ?? string.Empty,
                    Surname = m.Surname ?? string.Empty,
                    AffiliateName = m.AffiliateName ?? string.Empty,
                    MemberCode = m.MemberCode ?? string.Empty,
                    Email = m.Email ?? string.Empty,
                    FederationMemberV1Id = m.FederationMemberV1Id ?? 0,
                })
                .OrderBy(m => m.AffiliateName)
                .ThenBy(m => m.Surname)
                .ThenBy(m => m.Name)
                .ToList();

                // Nothing is replaced when Application.Current is null. The dispatched block may
                // also run after the finally block has already set IsChecking to false.
                Application.Current?.Dispatcher.Dispatch(() =>
                {
                    _allMemberItems = items;
                    VirtualMembers.Clear();
                    foreach (var m in _allMemberItems)
                        VirtualMembers.Add(m);
                    OnPropertyChanged(nameof(MemberCountLabel));
                    OnPropertyChanged(nameof(HasSelection));
                    // Raised on the dispatcher, only after the visible collection has been
                    // refilled.
                    MembersReloaded?.Invoke(this, EventArgs.Empty);
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading members: {ex.Message}");
                // Failures are logged and shown. Anything reset before the failure, such as the
                // filter, selection and flags, stays reset.
                await _alertService.ShowAsync("Error", "Failed to load members.", "OK");
            }
            finally
            {
                IsChecking = false;
            }
        }

        public void ToggleSelection(FederationOfficialMemberSelectItem member)
        {
            // Toggling an item that is already selected removes it.
            if (_selectedMembers.Contains(member))
                _selectedMembers.Remove(member);
            else
                _selectedMembers.Add(member);

            OnPropertyChanged(nameof(AddButtonText));
            OnPropertyChanged(nameof(HasSelection));
        }

        public void ApplyFilter()
        {
            var filter = _filterText;
            // Clearing and re-adding raises a collection notification for each item.
            VirtualMembers.Clear();

            // A null, empty or whitespace filter shows every item. Otherwise the match is a
            // case-insensitive substring test on full name, member code, email or affiliate, so
            // "smi" matches a surname of "Smith".
            var filtered = string.IsNullOrWhiteSpace(filter)
                ? _allMemberItems
                : _allMemberItems.Where(m =>
                    m.FullName.Contains(filter, StringComparison.OrdinalIgnoreCase) ||
                    m.MemberCode.Contains(filter, StringComparison.OrdinalIgnoreCase) ||
                    m.Email.Contains(filter, StringComparison.OrdinalIgnoreCase) ||
                    m.AffiliateName.Contains(filter, StringComparison.OrdinalIgnoreCase));

            foreach (var m in filtered)
                VirtualMembers.Add(m);
        }

        /// <summary>
        /// Static because it uses no instance state.
        /// </summary>
        private static async Task OnProvisionOfficialAsync()
        {
            await Shell.Current.GoToAsync("federationadminprovisionofficial");
        }

        private async Task OnMemberSelectedAsync()
        {
            // Does nothing while the selection is empty.
            if (_selectedMembers.Count == 0) return;

            try
            {
                // Matches by MemberId. Any raw record whose MemberId equals a selected item's is
                // sent, including duplicates.
                var selectedIds = _selectedMembers.Select(m => m.MemberId).ToHashSet();
                var selectedRawMembers = _allRawMembers
                    .Where(m => selectedIds.Contains(m.MemberId))
                    .ToList()
                    .AsReadOnly();

                // The message is sent before navigating. If navigation then throws, the message
                // has already gone out.
                WeakReferenceMessenger.Default.Send(
                    new FederationOfficialMemberSelectedMessage(selectedRawMembers, IsUmpire, IsTechTable));
                await Shell.Current.GoToAsync("..");
            }
            catch (Exception navEx)
            {
                Console.WriteLine($"Navigation error: {navEx.Message}");
                await _alertService.ShowAsync("Error", navEx.Message, "OK");
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
