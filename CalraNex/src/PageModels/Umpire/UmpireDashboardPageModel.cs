/*
 * Builds an umpire's dashboard for the current calendar season. LoadAsync finds the signed-in
 * member by the email held in secure storage and keeps the season's fixtures where that member is
 * an umpire. It counts those fixtures per league and turns each one into a display item, with
 * score, card, penalty corner and penalty tallies read from the event services. The full item list
 * stays in _allFixtures, and any change to search text, date range or sort index rebuilds
 * FilteredFixtures from it through ApplyFilterAndSort. Loads run at construction, from
 * RefreshCommand and on each SyncCompletedMessage, and a missing season, email or member, or any
 * exception, resets the dashboard to empty.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using CalraNex.Messages;
using CalraNex.Models;
using CalraNex.ViewModels.TechTableAdmin;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Storage;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace CalraNex.PageModels.Umpire;

public class UmpireDashboardPageModel : INotifyPropertyChanged
{
private readonly ISqliteCalendarSeasonService _calendarSeasonService;
private readonly ISqliteFederationFixtureService _fixtureService;
private readonly ISqliteCurrentSeasonMemberService _currentSeasonMemberService;

private readonly ISqliteFixtureGoalEventService _goalEventService;
private readonly ISqliteFixtureCardEventService _cardEventService;
private readonly ISqliteFixturePenaltyCornerEventService _penaltyCornerEventService;
private readonly ISqliteFixturePenaltyEventService _penaltyEventService;
private readonly ISqliteAllCurrentSeasonMemberService _allCurrentSeasonMemberService;

private bool _isBusy;
private int _gamesUmpiredCount;
private int _leagueCount;
private bool _hasLeagueBreakdown;

// Filtering & Sorting State
private List<AdminFixtureItem> _allFixtures = new();
/// <summary>
/// Shown when there is no current season; LoadAsync writes it back on a null season.
/// </summary>
private string _currentSeasonName = "—";
private string _searchText = string.Empty;
/// <summary>
/// Indexes into SortOptions as filled in the constructor, so the two must stay in the same order.
/// </summary>
private int _selectedSortIndex = 1; // Index 1: Date (Latest First)
private DateTime _filterFromDate;
private DateTime _filterToDate;
private ObservableCollection<AdminFixtureItem> _filteredFixtures = new();
private List<string> _sortOptions = new();

public ICommand RefreshCommand { get; }

public bool IsBusy
{
get => _isBusy;
// Re-evaluating CanExecute here greys out RefreshCommand for as long as a load runs; the
// null-conditional covers the constructor, where RefreshCommand is not yet assigned.
private set
{
_isBusy = value;
OnPropertyChanged();
(RefreshCommand as Command)?.ChangeCanExecute();
}
}

public string CurrentSeasonName
{
get => _currentSeasonName;
private set { _currentSeasonName = value; OnPropertyChanged(); }
}

public int GamesUmpiredCount
{
get => _gamesUmpiredCount;
private set { _gamesUmpiredCount = value; OnPropertyChanged(); }
}

public int LeagueCount
{
get => _leagueCount;
private set { _leagueCount = value; OnPropertyChanged(); }
}

public ObservableCollection<UmpireLeagueCount> LeagueBreakdown { get; } = new();

public bool HasLeagueBreakdown
{
get => _hasLeagueBreakdown;
// HasNoLeagueBreakdown is computed from this value, so it has to be raised here as well or
// bindings to it would go stale.
private set 
{ 
_hasLeagueBreakdown = value; 
OnPropertyChanged(); 
OnPropertyChanged(nameof(HasNoLeagueBreakdown)); 
}
}

public bool HasNoLeagueBreakdown => !HasLeagueBreakdown;

// -------------------
// Filtering & Sorting Property Accessors
// -------------------

public string SearchText
{
get => _searchText;
set
{
// Comparing first stops a repeated assignment of the same text from refiltering and re-raising the
// change.
if (_searchText != value)
{
_searchText = value;
OnPropertyChanged();
ApplyFilterAndSort();
}
}
}

public DateTime FilterFromDate
{
get => _filterFromDate;
set
{
if (_filterFromDate != value)
{
_filterFromDate = value;
OnPropertyChanged();
ApplyFilterAndSort();
}
}
}

public DateTime FilterToDate
{
get => _filterToDate;
set
{
if (_filterToDate != value)
{
_filterToDate = value;
OnPropertyChanged();
ApplyFilterAndSort();
}
}
}

public int SelectedSortIndex
{
get => _selectedSortIndex;
set
{
if (_selectedSortIndex != value)
{
_selectedSortIndex = value;
OnPropertyChanged();
ApplyFilterAndSort();
}
}
}

public ObservableCollection<AdminFixtureItem> FilteredFixtures
{
get => _filteredFixtures;
// The collection is replaced, not edited in place, and the two count flags are raised only here,
// so they are accurate only because every update swaps in a new collection.
private set 
{
_filteredFixtures = value;
OnPropertyChanged();
OnPropertyChanged(nameof(HasFilteredFixtures));
OnPropertyChanged(nameof(HasNoFilteredFixtures));
}
}

public List<string> SortOptions
{
get => _sortOptions;
private set 
{
_sortOptions = value;
OnPropertyChanged();
}
}

public bool HasFilteredFixtures => FilteredFixtures.Count > 0;
public bool HasNoFilteredFixtures => FilteredFixtures.Count == 0;

// Constructor
public UmpireDashboardPageModel(
ISqliteCalendarSeasonService calendarSeasonService,
ISqliteFederationFixtureService fixtureService,
ISqliteCurrentSeasonMemberService currentSeasonMemberService,
ISqliteFixtureGoalEventService goalEventService,
ISqliteFixtureCardEventService cardEventService,
ISqliteFixturePenaltyCornerEventService penaltyCornerEventService,
ISqliteFixturePenaltyEventService penaltyEventService,
ISqliteAllCurrentSeasonMemberService allCurrentSeasonMemberService)
{
_calendarSeasonService = calendarSeasonService;
_fixtureService = fixtureService;
_currentSeasonMemberService = currentSeasonMemberService;
_goalEventService = goalEventService;
_cardEventService = cardEventService;
_penaltyCornerEventService = penaltyCornerEventService;
_penaltyEventService = penaltyEventService;
_allCurrentSeasonMemberService = allCurrentSeasonMemberService;

// Initialize default filter parameters (trailing 30 days to next 30 days)
FilterFromDate = DateTime.Today.AddDays(-30);
// Going through the setters also runs ApplyFilterAndSort over the still-empty _allFixtures, so
// FilteredFixtures starts empty until the first load ends.
FilterToDate = DateTime.Today.AddDays(30);

// Initialize sort options
SortOptions = new List<string>
{
"Date (Earliest First)",
"Date (Latest First)",
"League (A-Z)",
"League (Z-A)"
};

// The command can run only while no load is in progress, and the IsBusy setter refreshes that
// check.
RefreshCommand = new Command(async () => await LoadAsync(), () => !IsBusy);

// The messenger holds this recipient weakly, so the subscription alone does not keep the model
// alive; every completed sync reloads on the main thread.
WeakReferenceMessenger.Default.Register<SyncCompletedMessage>(this, async (_, _) => 
{
await MainThread.InvokeOnMainThreadAsync(async () => 
{
await LoadAsync();
});
});

// Fire-and-forget: LoadAsync catches its own exceptions, so none escape from the constructor.
_ = LoadAsync();
}

public async Task LoadAsync()
{
// A second call made while a load runs returns at once instead of starting an overlapping load.
if (IsBusy)
	return;

IsBusy = true;

try
{
var season = await _calendarSeasonService.GetCurrentCalendarSeasonFromSqliteAsync();
// Set before the null check so the placeholder dash appears when there is no season.
CurrentSeasonName = season?.Name ?? "—";

if (season is null)
{
await ClearDashboardAsync();
return;
}

// The email stored under "auth_email" is the only link between the signed-in user and a season
// member.
var authEmail = await SecureStorage.GetAsync("auth_email");
if (string.IsNullOrWhiteSpace(authEmail))
{
await ClearDashboardAsync();
return;
}

var member = await _currentSeasonMemberService.GetByEmailAsync(authEmail);
if (member is null)
{
await ClearDashboardAsync();
return;
}

var allFixturesList = await _fixtureService.GetFederationFixturesByCalendarSeasonAsync(season.CalendarSeasonId);

// Only the first row per FederationFixtureId is kept; for example, three rows with id 42 count as
// one game umpired.
var assignedFixtures = allFixturesList
	.Where(f => IsAssignedToUmpire(f, member))
	.GroupBy(f => f.FederationFixtureId)
	.Select(g => g.First())
	.ToList();

GamesUmpiredCount = assignedFixtures.Count;

// Grouping ignores case, so "Premier" and "premier" merge into a single count. Groups are ordered
// by count, highest first, with ties broken by league name.
var leagueBreakdown = assignedFixtures
	.GroupBy(GetLeagueName, StringComparer.OrdinalIgnoreCase)
	.Select(g => new UmpireLeagueCount
	{
		LeagueName = g.Key,
		Count = g.Count(),
	})
	.OrderByDescending(x => x.Count)
	.ThenBy(x => x.LeagueName)
	.ToList();

LeagueCount = leagueBreakdown.Count;

var allMembersList = await _allCurrentSeasonMemberService.GetAllMembersAsync();
// ToDictionary throws on a repeated MemberId, which sends the load into the catch block and clears
// the dashboard.
var allMembers = allMembersList.ToDictionary(m => m.MemberId);

var items = new List<AdminFixtureItem>();
int index = 0;
// Items are built newest first, and the Index set here is later renumbered by ApplyFilterAndSort
// in display order.
foreach (var f in assignedFixtures.OrderByDescending(f => f.FixtureDateTime))
{
	// Each fixture costs eight awaited service calls, made one after another; a side's score is
	// simply the number of its goal events.
	var homeGoalEvents = await _goalEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: true);
	var awayGoalEvents = await _goalEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: false);
	int homeGoals = homeGoalEvents.Count();
	int awayGoals = awayGoalEvents.Count();

	var homeCardEvents = (await _cardEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: true)).ToList();
	var awayCardEvents = (await _cardEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: false)).ToList();
	// Both sides' cards are merged, since only totals per colour are kept.
	var allCards = homeCardEvents.Concat(awayCardEvents).ToList();

	var homePenaltyCornerEvents = await _penaltyCornerEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: true);
	var awayPenaltyCornerEvents = await _penaltyCornerEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: false);
	int homePenaltyCorners = homePenaltyCornerEvents.Count();
	int awayPenaltyCorners = awayPenaltyCornerEvents.Count();

	var homePenaltyEvents = await _penaltyEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: true);
	var awayPenaltyEvents = await _penaltyEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: false);
	int homePenalties = homePenaltyEvents.Count();
	int awayPenalties = awayPenaltyEvents.Count();

	// The association member id wins over the plain member id for the umpire shown, and a name
	// missing from allMembers becomes an empty string.
	int? homeUmpireId = f.HomeUmpireAssociationMemberId ?? f.HomeUmpireMemberid;
	int? awayUmpireId = f.AwayUmpireAssociationMemberId ?? f.AwayUmpireMemberid;

	string? homeUmpireName = homeUmpireId != null && allMembers.TryGetValue(homeUmpireId.Value, out var homeUmpireMember) 
		? homeUmpireMember.FullName 
		: null;
	string? awayUmpireName = awayUmpireId != null && allMembers.TryGetValue(awayUmpireId.Value, out var awayUmpireMember) 
		? awayUmpireMember.FullName 
		: null;

	// Card colour codes 0, 1 and 2 feed the yellow, green and red totals respectively.
	items.Add(new AdminFixtureItem
	{
		Index = index++,
		FederationFixtureId = f.FederationFixtureId,
		FixtureDateTime = f.FixtureDateTime,
		HomeLeagueName = f.HomeLeagueName ?? string.Empty,
		AwayLeagueName = f.AwayLeagueName ?? string.Empty,
		HomeAffiliateName = f.HomeAffiliateName ?? string.Empty,
		AwayAffiliateName = f.AwayAffiliateName ?? string.Empty,
		FederationFixtureLeagueName = f.FederationFixtureLeagueName ?? string.Empty,
		FederationName = f.FederationName ?? string.Empty,
		Remarks = f.Remarks ?? string.Empty,
		FixtureStatusId = f.FixtureStatusId,
		FixtureStatus = f.FixtureStatus ?? string.Empty,
		HomeScore = homeGoals,
		AwayScore = awayGoals,
		HomeUmpireMemberId = homeUmpireId,
		AwayUmpireMemberId = awayUmpireId,
		HomeUmpireName = homeUmpireName ?? string.Empty,
		AwayUmpireName = awayUmpireName ?? string.Empty,
		TotalYellowCards = allCards.Count(c => c.CardColour == 0),
		TotalGreenCards = allCards.Count(c => c.CardColour == 1),
		TotalRedCards = allCards.Count(c => c.CardColour == 2),
		HomePenaltyCorners = homePenaltyCorners,
		AwayPenaltyCorners = awayPenaltyCorners,
		HomePenalties = homePenalties,
		AwayPenalties = awayPenalties
	});
}

_allFixtures = items;
// The fixture list is published before the league breakdown, so the list can appear before the
// breakdown updates.
ApplyFilterAndSort();

// LeagueBreakdown is a bound collection, so it is only ever changed on the main thread.
await MainThread.InvokeOnMainThreadAsync(() =>
{
	LeagueBreakdown.Clear();
	foreach (var item in leagueBreakdown)
		LeagueBreakdown.Add(item);

	HasLeagueBreakdown = LeagueBreakdown.Count > 0;
});
}
catch (Exception ex)
{
// The error is only written to the console; the finally block still clears IsBusy, so refreshing
// works again afterwards.
Console.WriteLine($"[UmpireDashboard] Load error: {ex}");
await ClearDashboardAsync();
}
finally
{
IsBusy = false;
}
}

/// <summary>
/// Resets counts and lists but leaves CurrentSeasonName as it was, so a missing email or member
/// still shows the season name.
/// </summary>
private async Task ClearDashboardAsync()
{
GamesUmpiredCount = 0;
LeagueCount = 0;
_allFixtures = new List<AdminFixtureItem>();

await MainThread.InvokeOnMainThreadAsync(() =>
{
	LeagueBreakdown.Clear();
	HasLeagueBreakdown = false;
	FilteredFixtures = new ObservableCollection<AdminFixtureItem>();
});
}

/// <summary>
/// Filters and sorts the cached items without touching the database. Dates are compared by day only
/// and both ends are inclusive: with a range of 1 to 31 March, a fixture at 20:00 on 31 March is
/// kept. Search is a case-insensitive substring match on five name fields.
/// </summary>
private void ApplyFilterAndSort()
{
	IEnumerable<AdminFixtureItem> filtered = _allFixtures;

	// 1. Apply Date Range Filter
	filtered = filtered.Where(f =>
		f.FixtureDateTime.Date >= FilterFromDate.Date &&
		f.FixtureDateTime.Date <= FilterToDate.Date);

	// 2. Apply Search Text Filter
	if (!string.IsNullOrWhiteSpace(SearchText))
	{
		// A null league or affiliate name would throw here, and LoadAsync prevents that by storing
		// empty strings instead of nulls.
		var searchLower = SearchText.ToLower();
		filtered = filtered.Where(f =>
			f.HomeLeagueName.ToLower().Contains(searchLower) ||
			f.AwayLeagueName.ToLower().Contains(searchLower) ||
			f.HomeAffiliateName.ToLower().Contains(searchLower) ||
			f.AwayAffiliateName.ToLower().Contains(searchLower) ||
			f.FederationFixtureLeagueName.ToLower().Contains(searchLower));
	}

	// 3. Apply Dropdown Sorting
	filtered = SelectedSortIndex switch
	{
		0 => filtered.OrderBy(f => f.FixtureDateTime),
		1 => filtered.OrderByDescending(f => f.FixtureDateTime),
		2 => filtered.OrderBy(f => f.FederationFixtureLeagueName),
		3 => filtered.OrderByDescending(f => f.FederationFixtureLeagueName),
		_ => filtered
	};

	// 4. Update display collection
	int idx = 0;
	// The query is lazy and only runs inside this callback. Its Select writes the display position
	// into Index on the shared items themselves, counting from 0 in sorted order.
	MainThread.BeginInvokeOnMainThread(() =>
	{
		FilteredFixtures = new ObservableCollection<AdminFixtureItem>(
			filtered.Select(f => { f.Index = idx++; return f; })
		);
	});
}

/// <summary>
/// A fixture matches when any of its four umpire id fields equals the member's MemberId or, if set,
/// their FederationMemberV1Id.
/// </summary>
private static bool IsAssignedToUmpire(SqliteFederationFixture fixture, SqliteCurrentSeasonMember member)
{
var memberIds = new HashSet<int> { member.MemberId };
if (member.FederationMemberV1Id is int federationMemberId) memberIds.Add(federationMemberId);

return (fixture.HomeUmpireMemberid is int homeUmpireMemberId && memberIds.Contains(homeUmpireMemberId))
|| (fixture.AwayUmpireMemberid is int awayUmpireMemberId && memberIds.Contains(awayUmpireMemberId))
|| (fixture.HomeUmpireAssociationMemberId is int homeAssociationUmpireId && memberIds.Contains(homeAssociationUmpireId))
|| (fixture.AwayUmpireAssociationMemberId is int awayAssociationUmpireId && memberIds.Contains(awayAssociationUmpireId));
}

/// <summary>
/// Falls back from the fixture's own league name to the home league, then the away league, and
/// finally to "Unknown League", skipping blank values at each step.
/// </summary>
private static string GetLeagueName(SqliteFederationFixture fixture)
{
if (string.IsNullOrWhiteSpace(fixture.FederationFixtureLeagueName))
return string.IsNullOrWhiteSpace(fixture.HomeLeagueName)
? (string.IsNullOrWhiteSpace(fixture.AwayLeagueName) ? "Unknown League" : fixture.AwayLeagueName!)
: fixture.HomeLeagueName!;

return fixture.FederationFixtureLeagueName!;
}

public event PropertyChangedEventHandler? PropertyChanged;

/// <summary>
/// CallerMemberName fills in the calling property's name, so the setters can call this without
/// arguments.
/// </summary>
private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null) =>
PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
