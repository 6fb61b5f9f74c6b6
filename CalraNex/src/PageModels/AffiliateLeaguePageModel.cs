/*
 * View model for a page that lists the affiliate leagues (teams) belonging to a set of admin
 * affiliate IDs and lets the user search, sort, inspect and edit them. LoadLeaguesAsync reads
 * leagues and their members from local SQLite into _allLeagues. ApplyFilterAndSort then rebuilds
 * FilteredLeagues from _allLeagues whenever the search text, the sort index or the source list
 * changes. SetAdminAffiliateIds must run before LoadDataCommand, because a load with no IDs yields
 * an empty list. Removing a member and saving a player number both write to SQLite first and add a
 * SqliteEntityUpdate row with a null sync flag. They then push to SQL Server at once when online,
 * and set that flag to true only when the remote call reports success.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using CalraNex.Services;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace CalraNex.PageModels
{
    /// <summary>
    /// Raises change notifications by hand: each setter raises its own name plus any computed flag
    /// (IsEmpty, HasError) that depends on it, because those getters raise nothing themselves.
    /// </summary>
    public class AffiliateLeaguePageModel : INotifyPropertyChanged
    {
        private readonly ISqliteAffiliateLeagueService _sqliteAffiliateLeagueService;
        private readonly ISqliteAffiliateLeagueMemberService _sqliteAffiliateLeagueMemberService;
        private readonly ISqliteAffiliateAdminService _sqliteAffiliateAdminService;
        private readonly ISqliteCurrentSeasonMemberService _sqliteCurrentSeasonMemberService;
        /// <summary>
        /// Used only for the immediate remote delete or upsert; what the page shows always comes
        /// from the SQLite services.
        /// </summary>
        private readonly ISqlServerAffiliateLeagueMemberService _sqlServerAffiliateLeagueMemberService;
        /// <summary>
        /// Read at each write to decide whether to attempt the SQL Server call straight away.
        /// </summary>
        private readonly IConnectivityService _connectivityService;
        private readonly ISqliteEntityUpdateService _sqliteEntityUpdateService;
        private readonly IAlertService _alertService;
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;

        private string _searchText = string.Empty;
        /// <summary>
        /// -1 means no sort chosen: the switch in ApplyFilterAndSort falls to its default arm and
        /// keeps load order.
        /// </summary>
        private int _selectedSortIndex = -1;
        private bool _isLoading;
        /// <summary>
        /// Empty until SetAdminAffiliateIds is called; while empty, LoadLeaguesAsync returns an
        /// empty list without querying.
        /// </summary>
        private List<int> _adminAffiliateIds = new();
        /// <summary>
        /// Unfiltered source list; it is replaced as a whole rather than edited, and every
        /// replacement is followed by ApplyFilterAndSort so FilteredLeagues stays derived from it.
        /// </summary>
        private ObservableCollection<LeagueItem> _allLeagues = new();
        private ObservableCollection<LeagueItem> _filteredLeagues = new();
        private string _errorMessage = string.Empty;

        public event PropertyChangedEventHandler? PropertyChanged;

        public string SearchText
        {
            get => _searchText;
            set
            {
                // The equality guard stops a binding that writes back the same text from
                // re-running the filter and raising events.
                if (_searchText == value) return;
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                ApplyFilterAndSort();
            }
        }

        public int SelectedSortIndex
        {
            get => _selectedSortIndex;
            set
            {
                if (_selectedSortIndex == value) return;
                _selectedSortIndex = value;
                OnPropertyChanged(nameof(SelectedSortIndex));
                // Re-sorts at once; index meanings are in the switch in ApplyFilterAndSort.
                ApplyFilterAndSort();
            }
        }

        public ObservableCollection<LeagueItem> FilteredLeagues
        {
            get => _filteredLeagues;
            set
            {
                _filteredLeagues = value;
                OnPropertyChanged(nameof(FilteredLeagues));
                // IsEmpty reads the filtered count, so a new collection must re-raise it.
                OnPropertyChanged(nameof(IsEmpty));
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
                // IsEmpty also reads IsLoading, so the empty-state view stays hidden while a load
                // runs.
                OnPropertyChanged(nameof(IsEmpty));
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            private set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
                // HasError is computed from _errorMessage and would not refresh without this
                // raise.
                OnPropertyChanged(nameof(HasError));
            }
        }

        public bool HasError => !string.IsNullOrEmpty(_errorMessage);

        /// <summary>
        /// Error takes precedence over empty: a failed load gives IsEmpty false and HasError true,
        /// while a search with no matches and no error gives IsEmpty true.
        /// </summary>
        public bool IsEmpty => !HasError && !IsLoading && _filteredLeagues.Count == 0;

        /// <summary>
        /// Puts the page into the error state from outside. ErrorMessage is set before
        /// ApplyFilterAndSort so that the IsEmpty raised through FilteredLeagues already sees
        /// HasError as true.
        /// </summary>
        public void SetLoadError(string message)
        {
            ErrorMessage = message;
            _allLeagues = new ObservableCollection<LeagueItem>();
            ApplyFilterAndSort();
        }

        public ICommand LoadDataCommand { get; }
        public ICommand LeagueTappedCommand { get; }
        public ICommand AddMemberCommand { get; }
        public ICommand RemoveMemberCommand { get; }
        /// <summary>
        /// Built afresh on each read of the property; the lambda captures no state, so every
        /// instance navigates the same way, passing the league ID as a query parameter.
        /// </summary>
        public ICommand EditLeagueCommand => new Command<int>(async leagueId =>
        {
            await Shell.Current.GoToAsync($"{nameof(Pages.AffiliateAdmin.AffiliateLeagueDetailPage)}?leagueId={leagueId}");
        });
        public ICommand SavePlayerNumberCommand { get; }

        public AffiliateLeaguePageModel(
            ISqliteAffiliateLeagueService sqliteAffiliateLeagueService,
            ISqliteAffiliateLeagueMemberService sqliteAffiliateLeagueMemberService,
            ISqliteAffiliateAdminService sqliteAffiliateAdminService,
            ISqliteCurrentSeasonMemberService sqliteCurrentSeasonMemberService,
            ISqlServerAffiliateLeagueMemberService sqlServerAffiliateLeagueMemberService,
            IConnectivityService connectivityService,
            ISqliteEntityUpdateService sqliteEntityUpdateService,
            IAlertService alertService,
            Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            _sqliteAffiliateLeagueService = sqliteAffiliateLeagueService;
            _sqliteAffiliateLeagueMemberService = sqliteAffiliateLeagueMemberService;
            _sqliteAffiliateAdminService = sqliteAffiliateAdminService;
            _sqliteCurrentSeasonMemberService = sqliteCurrentSeasonMemberService;
            _sqlServerAffiliateLeagueMemberService = sqlServerAffiliateLeagueMemberService;
            _connectivityService = connectivityService;
            _sqliteEntityUpdateService = sqliteEntityUpdateService;
            _alertService = alertService;
            _configuration = configuration;

            // Each command wraps one async method; those methods check for null arguments and
            // catch their own errors.
            LoadDataCommand = new Command(async () => await LoadLeaguesAsync());
            LeagueTappedCommand = new Command<LeagueItem>(async (league) => await OnLeagueTapped(league));
            AddMemberCommand = new Command<LeagueItem>(async (league) => await OnAddMemberTapped(league));
            RemoveMemberCommand = new Command<LeagueMemberItem>(async (member) => await RemoveMemberAsync(member));
            SavePlayerNumberCommand = new Command<LeagueMemberItem>(async (member) => await SavePlayerNumberAsync(member));
        }

        public void SetAdminAffiliateIds(List<int> adminAffiliateIds)
        {
            // A null argument becomes an empty list so LoadLeaguesAsync can call Any() safely; a
            // non-null list is kept as the same instance.
            _adminAffiliateIds = adminAffiliateIds ?? new List<int>();
        }

        private async Task LoadLeaguesAsync()
        {
            // Each load attempt starts clean.
            ErrorMessage = string.Empty;
            // Raising IsLoading also re-raises IsEmpty, hiding the empty state for the duration of
            // the load.
            IsLoading = true;

            try
            {
                // This early return still passes through the finally block, so IsLoading is reset.
                if (!_adminAffiliateIds.Any())
                {
                    _allLeagues = new ObservableCollection<LeagueItem>();
                    ApplyFilterAndSort();
                    return;
                }

                var allLeagues = new List<SqliteAffiliateLeague>();
                // Holds one member lookup per affiliate, reused for every league of that affiliate
                // instead of querying once per league.
                var affiliateMemberCache = new Dictionary<int, List<SqliteAffiliateMember>>();

                foreach (var affiliateId in _adminAffiliateIds)
                {
                    var leagues = await _sqliteAffiliateLeagueService
                        .GetSqliteAffiliateLeaguesFromSqliteAsync(affiliateId)
                        .ConfigureAwait(false);
                    // A null league result adds nothing, and a null member result is stored as an
                    // empty list so the affiliate still has a cache entry.
                    if (leagues != null)
                        allLeagues.AddRange(leagues);

                    var affiliateMembers = await _sqliteCurrentSeasonMemberService
                        .GetSqliteAffiliateMemberAsync(affiliateId)
                        .ConfigureAwait(false);
                    // A repeated affiliate ID reloads and overwrites its cache entry, while its
                    // leagues are appended to allLeagues a second time.
                    affiliateMemberCache[affiliateId] = affiliateMembers?.ToList() ?? new();
                }

                if (allLeagues.Any())
                {
                    // Records load order before any sorting; the default sort arm shows leagues in
                    // this order.
                    int index = 0;
                    var leagueItems = new List<LeagueItem>();

                    foreach (var league in allLeagues)
                    {
                        // Members are fetched one league at a time, so load time grows with the
                        // number of leagues.
                        var members = await _sqliteAffiliateLeagueMemberService
                            .GetSqliteAffiliateLeagueMembersFromSqliteAsync(league.AffiliateLeagueV1Id)
                            .ConfigureAwait(false);

                        // Lookup uses the league's own affiliate ID. If that ID is not among the
                        // queried ones, affiliateMembers stays null and the name falls back to the
                        // stored fields.
                        affiliateMemberCache.TryGetValue(league.AssociationFederationAffiliateId, out var affiliateMembers);

                        // Look up full names from the affiliate member cache first.
                        // Falls back to stored manager/coach fields if no match.
                        string managerName = (league.ManagerMemberId.HasValue && affiliateMembers != null)
                            ? affiliateMembers.FirstOrDefault(m => m.MemberId == league.ManagerMemberId.Value)?.MemberFullname
                              ?? league.ManagerFullname ?? string.Empty
                            : league.ManagerFullname ?? string.Empty;

                        // Same three-step fallback as the manager: for example, CoachMemberId 7
                        // with no cached member 7 and a null CoachFullname gives an empty string.
                        string coachName = (league.CoachMemberId.HasValue && affiliateMembers != null)
                            ? affiliateMembers.FirstOrDefault(m => m.MemberId == league.CoachMemberId.Value)?.MemberFullname
                              ?? league.CoachFullname ?? string.Empty
                            : league.CoachFullname ?? string.Empty;

                        // The "Unnamed League" default keeps LeagueName non-null for ToLower in
                        // the filter. Members are ordered by FullName, and a null MemberId becomes
                        // 0.
                        var leagueItem = new LeagueItem
                        {
                            Index = index++,
                            LeagueId = league.AffiliateLeagueV1Id,
                            LeagueName = league.AffiliateLeagueName ?? "Unnamed League",
                            GenderId = league.GenderId,
                            GenderName = GetGenderName(league.GenderId),
                            DateFrom = league.AffiliateLeagueDateFrom,
                            DateTo = league.AffiliatLeagueDateTo,
                            IsActive = league.IsActive,
                            CalendarSeasonId = league.CalendarSeasonId,
                            AssociationFederationAffiliateId = league.AssociationFederationAffiliateId,
                            ManagerName = managerName,
                            CoachName = coachName,
                            Members = members != null
                                ? new ObservableCollection<LeagueMemberItem>(
                                    members.Select(m => new LeagueMemberItem
                                    {
                                        AffiliateLeagueMemberV1Id = m.AffiliateLeagueMemberV1Id,
                                        AffiliateMemberV1Id = m.AffiliateMemberV1Id,
                                        MemberId = m.MemberId.GetValueOrDefault(),
                                        FirstName = m.Name ?? string.Empty,
                                        Surname = m.Surname ?? string.Empty,
                                        FullName = m.FullName,
                                        MemberCode = m.MemberCode ?? string.Empty,
                                        Email = m.Email ?? string.Empty,
                                        PlayerNumber = m.PlayerNumber,
                                        IsCaptain = m.IsCaptain,
                                        IsViceCaptain = m.IsViceCaptain,
                                        IsActive = m.IsActive
                                    })
                                    .OrderBy(m => m.FullName))
                                : new ObservableCollection<LeagueMemberItem>()
                        };

                        leagueItems.Add(leagueItem);
                    }

                    // The finished list replaces the source, and filtering and sorting are then
                    // applied to it.
                    _allLeagues = new ObservableCollection<LeagueItem>(leagueItems);
                    ApplyFilterAndSort();
                }
                else
                {
                    _allLeagues = new ObservableCollection<LeagueItem>();
                    ApplyFilterAndSort();
                }
            }
            catch (Exception ex)
            {
                // The exception text goes only to the console and the user sees a generic message.
                // The list is cleared so leagues from an earlier load are not shown beneath the
                // error.
                Console.WriteLine($"[AffiliateLeaguePageModel] Error loading leagues: {ex.Message}");
                ErrorMessage = "Could not load teams. Please try again.";
                _allLeagues = new ObservableCollection<LeagueItem>();
                ApplyFilterAndSort();
            }
            finally
            {
                // Runs on every path, including the early return and the catch, so the loading
                // state cannot stick.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Maps gender IDs 1 to 3 to display names and any other value to "Unknown". These names
        /// are also searched by the filter.
        /// </summary>
        private string GetGenderName(int genderId)
        {
            return genderId switch
            {
                1 => "Female",
                2 => "Male",
                3 => "Not Specified",
                _ => "Unknown"
            };
        }

        private void ApplyFilterAndSort()
        {
            IEnumerable<LeagueItem> filtered = _allLeagues;

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // Lower-casing both sides gives a case-insensitive substring match under the
                // current culture. For example, "male" matches both "Male" and "Female" through
                // GenderName.
                var searchLower = SearchText.ToLower();
                filtered = filtered.Where(l =>
                    l.LeagueName.ToLower().Contains(searchLower) ||
                    l.GenderName.ToLower().Contains(searchLower));
            }

            // Index 0 sorts by name A to Z and 1 by name Z to A. Index 2 puts active leagues
            // first, since a descending order on bool puts true first, and index 3 puts inactive
            // first; both then sort by name. Any other value, including -1, keeps load order.
            filtered = SelectedSortIndex switch
            {
                0 => filtered.OrderBy(l => l.LeagueName),
                1 => filtered.OrderByDescending(l => l.LeagueName),
                2 => filtered.OrderByDescending(l => l.IsActive).ThenBy(l => l.LeagueName),
                3 => filtered.OrderBy(l => l.IsActive).ThenBy(l => l.LeagueName),
                _ => filtered
            };

            // Assigning through the property raises FilteredLeagues and IsEmpty.
            FilteredLeagues = new ObservableCollection<LeagueItem>(filtered);
        }

        private async Task OnLeagueTapped(LeagueItem league)
        {
            if (league == null) return;
            // When no main page exists, the tap does nothing; StatusText comes from LeagueItem.
            if (Application.Current?.MainPage != null)
            {
                await _alertService.ShowAsync(
                    "League Details",
                    $"League: {league.LeagueName}\nGender: {league.GenderName}\nStatus: {league.StatusText}",
                    "OK");
            }
        }

        private async Task OnAddMemberTapped(LeagueItem league)
        {
            if (league == null) return;

            // Only the league name is escaped, because it can contain spaces or '&'; the IDs are
            // integers and need no escaping.
            await Shell.Current.GoToAsync(
                $"currentactivemembersbyaffiliatgender" +
                $"?affiliateLeagueV1Id={league.LeagueId}" +
                $"&associationFederationAffiliateId={league.AssociationFederationAffiliateId}" +
                $"&genderId={league.GenderId}" +
                $"&affiliateLeagueName={Uri.EscapeDataString(league.LeagueName)}");
        }

        private async Task RemoveMemberAsync(LeagueMemberItem member)
        {
            if (member == null) return;

            try
            {
                var confirmed = await _alertService.ConfirmAsync(
                    "Remove Member",
                    $"Remove {member.FullName} from this team?",
                    "Remove",
                    "Cancel");

                if (!confirmed) return;

                // Finds the owning league before deleting. When the member is in no loaded league,
                // the local delete still runs but the remote delete and the list removal are
                // skipped.
                var league = _allLeagues.FirstOrDefault(l => l.Members.Contains(member));

                // The local delete comes first and is what the change depends on; any later remote
                // failure leaves the log row's sync flag null.
                await _sqliteAffiliateLeagueMemberService.DeleteAsync(member.AffiliateLeagueMemberV1Id).ConfigureAwait(false);

                // A null IsSyncToSqlServerSuccess marks this change as not yet confirmed on SQL
                // Server.
                var entityUpdate = new SqliteEntityUpdate
                {
                    EntityUpdated = "AffiliateLeagueMember",
                    EntityUpdateDateTime = DateTime.UtcNow,
                    IsSyncToSqlServerSuccess = null
                };
                await _sqliteEntityUpdateService.AddAsync(entityUpdate).ConfigureAwait(false);

                // Sync deletion immediately if online.
                if (_connectivityService.IsOnline && league != null)
                {
                    // The remote delete is keyed on league, affiliate member and season, not on
                    // the local row ID, so a zero in any of them skips it and the log row stays
                    // unconfirmed.
                    if (member.AffiliateMemberV1Id == 0 || league.LeagueId == 0 || league.CalendarSeasonId == 0)
                    {
                        Console.WriteLine(
                            $"[RemoveMember] Skipping remote delete — missing IDs: " +
                            $"AffiliateMemberV1Id={member.AffiliateMemberV1Id}, " +
                            $"LeagueId={league.LeagueId}, " +
                            $"CalendarSeasonId={league.CalendarSeasonId}");
                    }
                    else
                    {
                        try
                        {
                            Console.WriteLine(
                                $"[RemoveMember] Calling remote delete: " +
                                $"affiliateLeagueV1Id={league.LeagueId}, " +
                                $"affiliateMemberV1Id={member.AffiliateMemberV1Id}, " +
                                $"calendarSeasonId={league.CalendarSeasonId}");

                            var remoteDeleted = await _sqlServerAffiliateLeagueMemberService
                                .DeleteSqlServerAffiliateLeagueMemberAsync(league.LeagueId, member.AffiliateMemberV1Id, league.CalendarSeasonId)
                                .ConfigureAwait(false);
                            // A false result leaves the flag null, the same as a skipped call.
                            if (remoteDeleted)
                            {
                                entityUpdate.IsSyncToSqlServerSuccess = true;
                                await _sqliteEntityUpdateService.UpdateAsync(entityUpdate).ConfigureAwait(false);
                            }
                            else
                            {
                                Console.WriteLine(
                                    $"[RemoveMember] Remote delete returned false for " +
                                    $"AffiliateMemberV1Id={member.AffiliateMemberV1Id}");
                            }
                        }
                        catch (Exception syncEx)
                        {
                            // Remote errors are caught here so that the local removal and the list
                            // update below still happen.
                            Console.WriteLine($"[RemoveMember] SQL Server delete failed (will retry later): {syncEx.Message}");
                        }
                    }
                }

                // Earlier awaits use ConfigureAwait(false) and may resume off the UI thread, so
                // the bound collection is changed on the main thread. This runs whether or not the
                // remote delete succeeded.
                await MainThread.InvokeOnMainThreadAsync(() => { league?.Members.Remove(member); });
            }
            catch (Exception ex)
            {
                // Failures in the confirmation, the local delete or the log write reach here; the
                // member stays in the list and the user sees the error.
                await MainThread.InvokeOnMainThreadAsync(() => _alertService.ShowAsync("Error", $"Failed to remove member: {ex.Message}", "OK"));
            }
        }

        private async Task SavePlayerNumberAsync(LeagueMemberItem member)
        {
            if (member == null) return;
            // Skips when the item reports no change, so a save without an edit touches neither
            // database.
            if (!member.HasPlayerNumberChanged) return;

            try
            {
                var entity = await _sqliteAffiliateLeagueMemberService
                    .GetByIdAsync(member.AffiliateLeagueMemberV1Id)
                    .ConfigureAwait(false);

                // When the local row is missing, nothing is saved and the item stays marked as
                // changed.
                if (entity == null) return;

                entity.PlayerNumber = member.PlayerNumber;
                // SyncRequired flags the row as pending for SQL Server and is cleared only after a
                // successful upsert below.
                entity.SyncRequired = true;
                await _sqliteAffiliateLeagueMemberService.UpdateAsync(entity).ConfigureAwait(false);

                // Marked saved once the local write succeeds, before any remote attempt; a remote
                // failure relies on SyncRequired, not on the item, to stay pending.
                member.MarkPlayerNumberSaved();

                // Track the edit so it can be pushed on the next sync
                var entityUpdate = new SqliteEntityUpdate
                {
                    EntityUpdated = "AffiliateLeagueMember",
                    EntityUpdateDateTime = DateTime.UtcNow,
                    IsSyncToSqlServerSuccess = null
                };
                await _sqliteEntityUpdateService.AddAsync(entityUpdate).ConfigureAwait(false);

                // Sync now if online
                if (_connectivityService.IsOnline)
                {
                    try
                    {
                        // The upsert receives the whole row, copied from the freshly updated local
                        // entity, not just the player number.
                        var sqlServerEntity = new SqlServerAffiliateLeagueMember
                        {
                            AffiliateLeagueMemberV1Id = entity.AffiliateLeagueMemberV1Id,
                            AffiliateLeagueV1Id = entity.AffiliateLeagueV1Id,
                            AffiliateMemberV1Id = entity.AffiliateMemberV1Id,
                            AssociationFederationAffiliateId = entity.AssociationFederationAffiliateId,
                            AffiliateLeagueMemberDateFrom = entity.AffiliateLeagueMemberDateFrom,
                            AffiliateLeagueMemberDateTo = entity.AffiliateLeagueMemberDateTo,
                            CalendarSeasonId = entity.CalendarSeasonId,
                            IsCaptain = entity.IsCaptain,
                            IsViceCaptain = entity.IsViceCaptain,
                            PlayerNumber = entity.PlayerNumber,
                            LeagueId = entity.LeagueId,
                            GenderId = entity.GenderId,
                            MemberId = entity.MemberId,
                            MemberCode = entity.MemberCode,
                            Name = entity.Name,
                            Surname = entity.Surname,
                            Email = entity.Email,
                            IsActive = entity.IsActive
                        };

                        // The upsert takes a collection, so the single row is wrapped in a
                        // one-element array.
                        var success = await _sqlServerAffiliateLeagueMemberService
                            .UpsertSqlServerAffiliateLeagueMembersAsync(new[] { sqlServerEntity })
                            .ConfigureAwait(false);

                        if (success)
                        {
                            // Only a true result clears SyncRequired and confirms the log row; a
                            // false result leaves both pending.
                            entity.SyncRequired = false;
                            await _sqliteAffiliateLeagueMemberService.UpdateAsync(entity).ConfigureAwait(false);

                            entityUpdate.IsSyncToSqlServerSuccess = true;
                            await _sqliteEntityUpdateService.UpdateAsync(entityUpdate).ConfigureAwait(false);
                        }
                    }
                    catch (Exception syncEx)
                    {
                        // Remote errors are caught so the local save still stands.
                        Console.WriteLine($"[SavePlayerNumber] SQL Server sync failed (will retry later): {syncEx.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Local failures are only written to the console; unlike RemoveMemberAsync, no
                // alert is shown.
                Console.WriteLine($"[SavePlayerNumber] Failed: {ex.Message}");
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // The null-conditional call means raising with no subscribers does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
