/*
 * Keeps a searchable, filterable, sortable list of officials from the tech-table admin official
 * service, joined by member id with current-season members for display. The bound filtered list is
 * rebuilt after each load or remove and each change of search text, sort index or filter flag.
 * Compared with the federation admin page model, it has no loading flag or tap navigation and
 * always sorts, by full name by default. On receiving selected members it stores them with the
 * message's umpire and tech table flags, refreshes from the server when online, and then reloads.
 * InitialiseAsync must run first so the session's season is known.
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
using Microsoft.Maui.Networking;

namespace CalraNex.PageModels.TechTableAdmin
{
public class TechTableAdminOfficialPageModel : INotifyPropertyChanged, CommunityToolkit.Mvvm.Messaging.IRecipient<CalraNex.Models.FederationOfficialMemberSelectedMessage>
    {
        private readonly ISqliteTechTableAdminOfficialService _sqliteTechTableAdminOfficialService;
        private readonly ISqliteCurrentSeasonMemberService _sqliteCurrentSeasonMemberService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IAlertService _alertService;

        private string _searchText = string.Empty;
        /// <summary>
        /// The start value is -1, which here still sorts by full name ascending, the same as index
        /// 0.
        /// </summary>
        private int _selectedSortIndex = -1;
        private bool _filterByIsUmpire = false;
        private bool _filterByIsTechTable = false;

        /// <summary>
        /// Master list from the last load, minus removed items. A load replaces it wholesale, a
        /// remove edits it in place, and it is never bound directly.
        /// </summary>
        private ObservableCollection<FederationOfficialItem> _allOfficials = new();
        private ObservableCollection<FederationOfficialItem> _filteredOfficials = new();

        public event PropertyChangedEventHandler? PropertyChanged;

        public string SearchText
        {
            get => _searchText;
            // The equality guard keeps a repeated assignment from raising PropertyChanged or
            // rebuilding the list. The other filter and sort setters use the same guard.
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
            // Every filter pass assigns a new collection here, so this setter raises
            // PropertyChanged and the view rebinds.
            set { _filteredOfficials = value; OnPropertyChanged(nameof(FilteredOfficials)); }
        }

        public ICommand LoadDataCommand { get; }
        public ICommand AddOfficialCommand { get; }
        public ICommand RemoveOfficialCommand { get; }

        public TechTableAdminOfficialPageModel(
            ISqliteTechTableAdminOfficialService sqliteTechTableAdminOfficialService,
            ISqliteCurrentSeasonMemberService sqliteCurrentSeasonMemberService,
            ICurrentSessionService currentSessionService,
            IAlertService alertService)
        {
            _sqliteTechTableAdminOfficialService = sqliteTechTableAdminOfficialService;
            _sqliteCurrentSeasonMemberService = sqliteCurrentSeasonMemberService;
            _currentSessionService = currentSessionService;
            _alertService = alertService;

            // Command runs these lambdas without awaiting them, so each target method handles its
            // own exceptions. Unlike the federation page, this model has no tap command.
            LoadDataCommand = new Command(async () => await LoadOfficialsAsync());
            AddOfficialCommand = new Command(async () => await OnAddOfficialAsync());
            RemoveOfficialCommand = new Command<FederationOfficialItem>(async (item) => await RemoveOfficialAsync(item));

            // The add command navigates to the same route as the federation page, and both models
            // register for this message type. Any live instance of either model therefore handles
            // each selection.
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
            // There is no loading flag here. The awaits use ConfigureAwait(false), so only the
            // final list update is posted back to the main thread.
            try
            {
                var seasonId = _currentSessionService.CurrentCalendarSeasonId;

                IEnumerable<SqliteFederationOfficial> officials;
                // A season id of zero or less loads every stored official instead of one season's.
                if (seasonId > 0)
                {
                    officials = await _sqliteTechTableAdminOfficialService
                        .GetSqliteTechTableAdminOfficialsBySeasonAsync(seasonId)
                        .ConfigureAwait(false);
                }
                else
                {
                    officials = await _sqliteTechTableAdminOfficialService
                        .GetSqliteTechTableAdminOfficialsAsync()
                        .ConfigureAwait(false);
                }

                var members = await _sqliteCurrentSeasonMemberService
                    .GetSqliteCurrentSeasonMembersAsync()
                    .ConfigureAwait(false);
                // Materialised once because the per-official lookup below scans this list for each
                // official.
                var allMembers = members.ToList();

                int index = 0;
                var items = officials.Select(o =>
                {
                    // Members without an id never match, the first match wins, and member stays
                    // null when none match.
                    var member = allMembers.FirstOrDefault(m =>
                        m.FederationMemberV1Id.HasValue &&
                        m.FederationMemberV1Id.Value == o.FederationMemberV1Id);

                    // Names are tried in this order: member full name, member name parts, the
                    // official's full name, the official's name parts, then "Member {id}". Member
                    // Name "Ann" with empty Surname trims to "Ann".
                    string fullName = !string.IsNullOrWhiteSpace(member?.MemberFullname)
                        ? member.MemberFullname!
                        : (member != null && (!string.IsNullOrWhiteSpace(member.Name) || !string.IsNullOrWhiteSpace(member.Surname))
                            ? (member.Name + " " + member.Surname).Trim()
                            : !string.IsNullOrWhiteSpace(o.MemberFullname)
                                ? o.MemberFullname!
                                : !string.IsNullOrWhiteSpace(o.MemberName) || !string.IsNullOrWhiteSpace(o.MemberSurname)
                                    ? $"{o.MemberName} {o.MemberSurname}".Trim()
                                    : $"Member {o.FederationMemberV1Id}");

                    // Name and Surname are not set here, because sorting uses FullName. Email,
                    // code and affiliate fall back to empty strings so the search can lower them.
                    return new FederationOfficialItem
                    {
                        Index = index++,
                        FederationOfficialId = o.FederationOfficialId,
                        FederationMemberV1Id = o.FederationMemberV1Id,
                        MemberEmail = o.MemberEmail ?? member?.Email ?? string.Empty,
                        FullName = fullName,
                        MemberCode = member?.MemberCode ?? string.Empty,
                        AffiliateName = member?.AffiliateName ?? string.Empty,
                        IsUmpire = o.IsUmpire ?? false,
                        IsTechTable = o.IsTechTable ?? false,
                        OfficialTypeId = o.OfficialTypeId ?? 0
                    };
                }).ToList();

                // The master and filtered lists feed bindings, so they are replaced together on
                // the main thread.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    _allOfficials = new ObservableCollection<FederationOfficialItem>(items);
                    ApplyFilterAndSort();
                });
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the previously shown list stays as it was.
                Console.WriteLine($"Error loading officials: {ex.Message}");
            }
        }

        private void ApplyFilterAndSort()
        {
            // The filters chain lazily over the master list and are materialised once at the end.
            IEnumerable<FederationOfficialItem> filtered = _allOfficials;

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // Both sides are lowered with the current culture, so the match is a
                // case-insensitive substring test on name, code, affiliate or email.
                // Whitespace-only text applies no filter.
                var lower = SearchText.ToLower();
                filtered = filtered.Where(o =>
                    o.FullName.ToLower().Contains(lower) ||
                    o.MemberCode.ToLower().Contains(lower) ||
                    o.AffiliateName.ToLower().Contains(lower) ||
                    o.MemberEmail.ToLower().Contains(lower));
            }

            // With both flags set, only officials who are both umpire and tech table remain.
            if (FilterByIsUmpire)
                filtered = filtered.Where(o => o.IsUmpire);

            if (FilterByIsTechTable)
                filtered = filtered.Where(o => o.IsTechTable);

            // Every index sorts. Index 1 gives FullName descending, and 2 gives affiliate then
            // FullName. Index 0 and any other value, including -1, give FullName ascending, with
            // placeholder names such as "Member 7" sorting as plain text among the rest.
            filtered = SelectedSortIndex switch
            {
                0 => filtered.OrderBy(o => o.FullName),
                1 => filtered.OrderByDescending(o => o.FullName),
                2 => filtered.OrderBy(o => o.AffiliateName).ThenBy(o => o.FullName),
                _ => filtered.OrderBy(o => o.FullName)
            };

            // A new collection is assigned so the view gets one FilteredOfficials change.
            FilteredOfficials = new ObservableCollection<FederationOfficialItem>(filtered);
        }

        private async Task OnAddOfficialAsync()
        {
            // Nothing changes here; the chosen members arrive through Receive.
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
                // The item is removed from the master list only after the stored delete completes.
                // A failed delete leaves the list unchanged and shows an alert.
                await _sqliteTechTableAdminOfficialService
                    .DeleteSqliteTechTableAdminOfficialsAsync(item.FederationOfficialId)
                    .ConfigureAwait(false);

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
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
        /// This is async void because the IRecipient signature returns void. The whole body sits in
        /// try/catch because the sender cannot observe exceptions.
        /// </summary>
        public async void Receive(FederationOfficialMemberSelectedMessage message)
        {
            try
            {
                // With no current season, the fixed season id 3 is written to the new rows.
                var seasonId = _currentSessionService.CurrentCalendarSeasonId > 0
                    ? _currentSessionService.CurrentCalendarSeasonId
                    : 3;

                // Each member becomes one row with its names and email and SyncRequired set. Every
                // member in one message gets the same umpire and tech table flags from the
                // message. A member without an id is stored as 0, and FederationOfficialId is not
                // set here.
                foreach (var member in message.SelectedMembers)
                {
                    var official = new SqliteFederationOfficial
                    {
                        AssociationFederationId = 1,
                        FederationMemberV1Id    = member.FederationMemberV1Id ?? 0,
                        CalendarSeasonId        = seasonId,
                        OfficialTypeId          = 1,
                        LastChangeDateTime      = DateTime.UtcNow,
                        MemberEmail             = member.Email,
                        MemberName              = member.Name,
                        MemberSurname           = member.Surname,
                        MemberFullname          = member.MemberFullname,
                        IsUmpire                = message.IsUmpire,
                        IsTechTable             = message.IsTechTable,
                        SyncRequired            = true
                    };

                    // Rows are added one at a time, so a failure partway keeps the earlier rows
                    // and skips the sync and reload.
                    await _sqliteTechTableAdminOfficialService
                        .AddSqliteTechTableAdminOfficialAsync(official).ConfigureAwait(false);
                }

                // The server refresh runs only when Connectivity reports Internet access. Its
                // errors are logged and do not stop the local reload or raise an alert.
                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        await _sqliteTechTableAdminOfficialService
                            .LoadSqliteTechTableAdminOfficialsFromSqlServerAsync().ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"[TechTableAdminOfficialPageModel] Online sync error: {ex.Message}");
                    }
                }

                // Reloads from storage so the new rows appear with the season filter and joined
                // member data.
                await LoadOfficialsAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error adding official: {ex.Message}");
                await _alertService.ShowAsync("Error", "Failed to add official.", "OK");
            }
        }

        /// <summary>
        /// The properties here pass nameof explicitly; CallerMemberName only applies when a caller
        /// omits the name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
