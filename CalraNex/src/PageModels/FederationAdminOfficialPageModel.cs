/*
 * Keeps a searchable, filterable, sortable list of federation officials for a page. It reads
 * officials from local SQLite services, taking the current season's when one is set and all of
 * them otherwise, and joins them by member id with current-season members to build display items.
 * Those items go into a master collection, and the bound filtered collection is rebuilt from it
 * after each load or remove and each change of search text, sort index or filter flag.
 * InitialiseAsync has to run first so the session's season is known before the query. The add
 * command only navigates to a member selection route; the chosen members come back as a messenger
 * message, which Receive stores before reloading.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using CalraNex.Models;
using CalraNex.Services;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace CalraNex.PageModels
{
public class FederationAdminOfficialPageModel : INotifyPropertyChanged, CommunityToolkit.Mvvm.Messaging.IRecipient<CalraNex.Models.FederationOfficialMemberSelectedMessage>
    {
        private readonly ISqliteFederationOfficialService _sqliteFederationOfficialService;
        private readonly ISqliteCurrentSeasonMemberService _sqliteCurrentSeasonMemberService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IAlertService _alertService;

        private string _searchText = string.Empty;
        /// <summary>
        /// -1 means no sort. ApplyFilterAndSort keeps master order, which is the load order, until
        /// the picker sets 0, 1 or 2.
        /// </summary>
        private int _selectedSortIndex = -1;
        private bool _filterByIsUmpire = false;
        private bool _filterByIsTechTable = false;
        private bool _isLoading = false;

        /// <summary>
        /// Master list from the last load, minus removed items, and never bound directly. A load
        /// replaces it wholesale, while a remove edits it in place.
        /// </summary>
        private ObservableCollection<FederationOfficialItem> _allOfficials = new();
        private ObservableCollection<FederationOfficialItem> _filteredOfficials = new();

        public event PropertyChangedEventHandler? PropertyChanged;

        public string SearchText
        {
            get => _searchText;
            // Each setter skips equal values, so a repeated assignment from a binding neither
            // raises PropertyChanged nor rebuilds the filtered list. The same guard is used by the
            // other three filter and sort properties.
            set { if (_searchText != value) { _searchText = value; OnPropertyChanged(nameof(SearchText)); ApplyFilterAndSort(); } }
        }

        public int SelectedSortIndex
        {
            get => _selectedSortIndex;
            set { if (_selectedSortIndex != value) { _selectedSortIndex = value; OnPropertyChanged(nameof(SelectedSortIndex)); ApplyFilterAndSort(); } }
        }

        public bool FilterByIsUmpire
        {
            get => _filterByIsUmpire;
            set { if (_filterByIsUmpire != value) { _filterByIsUmpire = value; OnPropertyChanged(nameof(FilterByIsUmpire)); ApplyFilterAndSort(); } }
        }

        public bool FilterByIsTechTable
        {
            get => _filterByIsTechTable;
            set { if (_filterByIsTechTable != value) { _filterByIsTechTable = value; OnPropertyChanged(nameof(FilterByIsTechTable)); ApplyFilterAndSort(); } }
        }

        public ObservableCollection<FederationOfficialItem> FilteredOfficials
        {
            get => _filteredOfficials;
            // Each filter pass assigns a new collection here rather than editing the old one, so
            // this setter raises PropertyChanged and the view rebinds.
            set { _filteredOfficials = value; OnPropertyChanged(nameof(FilteredOfficials)); }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
        }

        public ICommand LoadDataCommand { get; }
        public ICommand AddOfficialCommand { get; }
        public ICommand RemoveOfficialCommand { get; }
        public ICommand OfficialTappedCommand { get; }

        public FederationAdminOfficialPageModel(
            ISqliteFederationOfficialService sqliteFederationOfficialService,
            ISqliteCurrentSeasonMemberService sqliteCurrentSeasonMemberService,
            ICurrentSessionService currentSessionService,
            IAlertService alertService)
        {
            _sqliteFederationOfficialService = sqliteFederationOfficialService;
            _sqliteCurrentSeasonMemberService = sqliteCurrentSeasonMemberService;
            _currentSessionService = currentSessionService;
            _alertService = alertService;

            // Command runs these async lambdas without awaiting them, so each target method
            // catches and logs its own exceptions.
            LoadDataCommand = new Command(async () => await LoadOfficialsAsync());
            AddOfficialCommand = new Command(async () => await OnAddOfficialAsync());
            RemoveOfficialCommand = new Command<FederationOfficialItem>(async (item) => await RemoveOfficialAsync(item));
            OfficialTappedCommand = new Command<FederationOfficialItem>(async (item) => await OnOfficialTappedAsync(item));

            // Routes every FederationOfficialMemberSelectedMessage sent through
            // WeakReferenceMessenger.Default to Receive. The weak reference means the messenger
            // does not keep this model alive.
            WeakReferenceMessenger.Default.Register<FederationOfficialMemberSelectedMessage>(this);
        }

        public async Task InitialiseAsync()
        {
            // The session load comes first because LoadOfficialsAsync reads
            // CurrentCalendarSeasonId to choose its query.
            await _currentSessionService.LoadAsync();
            await LoadOfficialsAsync();
        }

        private async Task LoadOfficialsAsync()
        {

            // IsLoading is set on the main thread because the awaits below use
            // ConfigureAwait(false), and the rest of the method may resume on a pool thread.
            await MainThread.InvokeOnMainThreadAsync(() => IsLoading = true);
            try
            {
                var seasonId = _currentSessionService.CurrentCalendarSeasonId;

                IEnumerable<SqliteFederationOfficial> officials;
                // A season id of zero or less means no current season, so every stored official is
                // loaded.
                if (seasonId > 0)
                {
                    officials = await _sqliteFederationOfficialService
                        .GetSqliteFederationOfficialsBySeasonAsync(seasonId)
                        .ConfigureAwait(false);
                }
                else
                {
                    officials = await _sqliteFederationOfficialService
                        .GetSqliteFederationOfficialsAsync()
                        .ConfigureAwait(false);
                }

                var members = await _sqliteCurrentSeasonMemberService
                    .GetSqliteCurrentSeasonMembersAsync()
                    .ConfigureAwait(false);
                // Materialised once so the per-official lookup below does not re-enumerate the
                // service result. That lookup is a linear scan, so its cost grows with officials
                // times members.
                var allMembers = members.ToList();

                int index = 0;
                var items = officials.Select(o =>
                {
                    // Members without a FederationMemberV1Id never match. When several share an
                    // id, the first one wins, and member stays null when none match.
                    var member = allMembers.FirstOrDefault(m =>
                        m.FederationMemberV1Id.HasValue &&
                        m.FederationMemberV1Id.Value == o.FederationMemberV1Id);

                    // Names are tried in this order: member full name, member Name and Surname,
                    // the official's full name, the official's name parts, then a placeholder.
                    // With no member and no names on an official with member id 42, the result is
                    // "Member 42". A member with Name "Ann" and empty Surname gives "Ann " and
                    // then "Ann" after Trim.
                    string fullName = !string.IsNullOrWhiteSpace(member?.MemberFullname)
                        ? member.MemberFullname!
                        : (member != null && (!string.IsNullOrWhiteSpace(member.Name) || !string.IsNullOrWhiteSpace(member.Surname))
                            ? (member.Name + " " + member.Surname).Trim()
                            : !string.IsNullOrWhiteSpace(o.MemberFullname)
                                ? o.MemberFullname!
                                : !string.IsNullOrWhiteSpace(o.MemberName) || !string.IsNullOrWhiteSpace(o.MemberSurname)
                                    ? $"{o.MemberName} {o.MemberSurname}".Trim()
                                    : $"Member {o.FederationMemberV1Id}");

                    // Index is counted as items are projected, and ToList runs the projection
                    // once, so indices run 0 to n-1 in service order. Email prefers the official's
                    // record, while name parts prefer the member's. String fields fall back to
                    // empty strings so ApplyFilterAndSort can call ToLower without null checks.
                    return new FederationOfficialItem
                    {
                        Index = index++,
                        FederationOfficialId = o.FederationOfficialId,
                        FederationMemberV1Id = o.FederationMemberV1Id,
                        Name = member?.Name ?? o.MemberName ?? string.Empty,
                        Surname = member?.Surname ?? o.MemberSurname ?? string.Empty,
                        MemberEmail = o.MemberEmail ?? member?.Email ?? string.Empty,
                        FullName = fullName,
                        MemberCode = member?.MemberCode ?? string.Empty,
                        AffiliateName = member?.AffiliateName ?? string.Empty,
                        IsUmpire = o.IsUmpire ?? false,
                        IsTechTable = o.IsTechTable ?? false,
                        OfficialTypeId = o.OfficialTypeId ?? 0
                    };
                }).ToList();

                // The master list, filtered list and IsLoading feed bound properties, so they
                // change together on the main thread.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    _allOfficials = new ObservableCollection<FederationOfficialItem>(items);
                    ApplyFilterAndSort();
                    IsLoading = false;
                });
            }
            catch (Exception ex)
            {
                // On failure the lists keep their previous contents and only the loading flag is
                // cleared.
                Console.WriteLine($"Error loading officials: {ex.Message}");
                await MainThread.InvokeOnMainThreadAsync(() => IsLoading = false);
            }
        }

        private void ApplyFilterAndSort()
        {
            // The filters chain lazily over the master list, and the final collection is built
            // once at the end.
            IEnumerable<FederationOfficialItem> filtered = _allOfficials;

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // Both sides are lowered with the current culture, giving a case-insensitive
                // substring match on name, member code, affiliate or email. An item matches when
                // any of these contains the text. Whitespace-only text applies no filter.
                var lower = SearchText.ToLower();
                filtered = filtered.Where(o =>
                    o.FullName.ToLower().Contains(lower) ||
                    o.MemberCode.ToLower().Contains(lower) ||
                    o.AffiliateName.ToLower().Contains(lower) ||
                    o.MemberEmail.ToLower().Contains(lower));
            }

            // Both flags narrow the list together, so with both set only officials who are umpire
            // and tech table remain.
            if (FilterByIsUmpire)
                filtered = filtered.Where(o => o.IsUmpire);

            if (FilterByIsTechTable)
                filtered = filtered.Where(o => o.IsTechTable);

            // Index 0 sorts by surname then name, and 1 reverses both keys. Index 2 groups by
            // affiliate, then surname and name. Any other index, including the initial -1, keeps
            // master order.
            filtered = SelectedSortIndex switch
            {
                0 => filtered.OrderBy(o => o.Surname).ThenBy(o => o.Name),
                1 => filtered.OrderByDescending(o => o.Surname).ThenByDescending(o => o.Name),
                2 => filtered.OrderBy(o => o.AffiliateName).ThenBy(o => o.Surname).ThenBy(o => o.Name),
                _ => filtered
            };

            // Assigning a new collection raises a single FilteredOfficials change instead of one
            // notification per item.
            FilteredOfficials = new ObservableCollection<FederationOfficialItem>(filtered);
        }

        private async Task OnOfficialTappedAsync(FederationOfficialItem item)
        {
            if (item == null) return;

            try
            {
                // Only id, name, email, affiliate and member number are carried to the detail
                // page.
                var member = new MemberItem
                {
                    MemberId          = item.FederationMemberV1Id,
                    FullName          = item.FullName,
                    Email             = item.MemberEmail,
                    Affiliate         = item.AffiliateName,
                    MemberNumber      = item.MemberCode
                };

                var navParams = new Dictionary<string, object>
                {
                    { "Member", member }
                };

                // The dictionary is passed as Shell navigation parameters, so the target page gets
                // the MemberItem under the key "Member". Navigation failures are only logged.
                await Shell.Current.GoToAsync("FederationAdminMemberDetailPage", navParams);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Navigation error: {ex.Message}");
            }
        }

        private async Task OnAddOfficialAsync()
        {
            // No list change happens here; selected members arrive later through Receive.
            await Shell.Current.GoToAsync("federationadminofficialmemberselect");
        }

        private async Task RemoveOfficialAsync(FederationOfficialItem item)
        {
            if (item == null) return;

            // Nothing is deleted unless the user confirms.
            bool confirm = await _alertService.ConfirmAsync(
                "Remove Official",
                $"Remove {item.FullName} as a federation official?",
                "Remove",
                "Cancel");

            if (!confirm) return;

            try
            {
                // The stored row is deleted by FederationOfficialId first. The item leaves the
                // master list only after that delete completes, so a failed delete leaves the list
                // unchanged and shows an alert.
                await _sqliteFederationOfficialService
                    .DeleteSqliteFederationOfficialAsync(item.FederationOfficialId)
                    .ConfigureAwait(false);

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // The tapped item comes from FilteredOfficials, which is built from the master
                    // list's own entries.
                    _allOfficials.Remove(item);
                    ApplyFilterAndSort();
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error removing official: {ex.Message}");
                await _alertService.ShowAsync("Error", "Failed to remove official.", "OK");
            }
        }

        /// <summary>
        /// This is async void because the IRecipient signature returns void. The whole body is
        /// wrapped in try/catch, since the sender cannot observe an exception from here.
        /// </summary>
        public async void Receive(FederationOfficialMemberSelectedMessage message)
        {
            try
            {
                // With no current season, the fixed season id 3 is written to the new rows.
                // Meanwhile the reload below lists all seasons.
                var seasonId = _currentSessionService.CurrentCalendarSeasonId > 0
                    ? _currentSessionService.CurrentCalendarSeasonId
                    : 3;

                // A null result from the service is treated as an empty list.
                var existingIds = ((await _sqliteFederationOfficialService
                    .GetSqliteFederationOfficialsAsync()
                    .ConfigureAwait(false)) ?? Enumerable.Empty<SqliteFederationOfficial>()).ToList();
                // New ids are one more than the largest stored id. For ids 4 and 9 the
                // next are 10, 11 and so on. Officials of every season are considered, not
                // only the loaded ones.
                var nextId = existingIds.Any() ? existingIds.Max(o => o.FederationOfficialId) + 1 : 1;

                // Each selected member becomes one row with both flags false and SyncRequired set.
                // A member without an id is stored as 0. Only the email is copied; names come from
                // the member lookup at load time, falling back to "Member {id}".
                foreach (var member in message.SelectedMembers)
                {
                    var official = new SqliteFederationOfficial
                    {
                        FederationOfficialId  = nextId++,
                        AssociationFederationId = 1,
                        FederationMemberV1Id  = member.FederationMemberV1Id ?? 0,
                        CalendarSeasonId      = seasonId,
                        OfficialTypeId        = 1,
                        LastChangeDateTime    = DateTime.UtcNow,
                        MemberEmail           = member.Email,
                        IsUmpire              = false,
                        IsTechTable           = false,
                        SyncRequired          = true
                    };

                    // Rows are added one at a time, so a failure partway leaves the earlier rows
                    // stored and skips the reload.
                    await _sqliteFederationOfficialService
                        .AddSqliteFederationOfficialAsync(official)
                        .ConfigureAwait(false);
                }

                // The list is reloaded from storage rather than appended to, so new rows get the
                // season filter and joined member data.
                await LoadOfficialsAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error adding official: {ex.Message}");
                await _alertService.ShowAsync("Error", "Failed to add official.", "OK");
            }
        }

        /// <summary>
        /// The properties here pass nameof explicitly; CallerMemberName only fills the name when a
        /// caller omits it.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
