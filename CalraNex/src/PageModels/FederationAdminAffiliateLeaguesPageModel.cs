/*
 * Backs a view where the user picks an affiliate, sees that affiliate's active leagues filtered by
 * search text and sorted by a chosen option, and deletes leagues that have no members.
 * LoadAffiliatesCommand reads the signed-in email to set CurrentMemberId, then builds a
 * de-duplicated, name-ordered affiliate list from SQLite. Setting SelectedAffiliate starts a
 * league load that fills _allLeagues, each league with its member list. ApplyFilterAndSort
 * rebuilds FilteredLeagues from _allLeagues whenever the search text, sort index, league set or
 * selection changes. Deletion removes the league from SQLite first, records a pending
 * SqliteEntityUpdate, and tries the SQL Server delete only when connectivity reports online.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using CalraNex.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CalraNex.PageModels;

public class FederationAdminAffiliateLeaguesPageModel : INotifyPropertyChanged
{
	private readonly ISqliteAffiliateLeagueService _sqliteAffiliateLeagueService;
	private readonly ISqliteAffiliateLeagueMemberService _sqliteAffiliateLeagueMemberService;
	private readonly ISqliteAffiliateAdminService _sqliteAffiliateAdminService;
	private readonly ISqliteAssociationFederationAffiliateService _sqliteAssociationFederationAffiliateService;
	private readonly ISqlServerAffiliateLeagueService _sqlServerAffiliateLeagueService;
	private readonly IConnectivityService _connectivityService;
	private readonly ISqliteEntityUpdateService _sqliteEntityUpdateService;
	private readonly ISqliteCurrentSeasonMemberService _sqliteCurrentSeasonMemberService;
	private readonly IAlertService _alertService;
	private List<AffiliateItem> _affiliates = new();
	private AffiliateItem? _selectedAffiliate;
	private string _searchText = string.Empty;
	/// <summary>
	/// -1 means no sort option is chosen, so ApplyFilterAndSort takes its default branch and keeps
	/// the load order.
	/// </summary>
	private int _selectedSortIndex = -1;
	/// <summary>
	/// Holds every loaded league for the selected affiliate; the view binds to FilteredLeagues,
	/// which is rebuilt from this set rather than edited in place.
	/// </summary>
	private ObservableCollection<LeagueItem> _allLeagues = new();
	private ObservableCollection<LeagueItem> _filteredLeagues = new();
	private bool _isBusy;
	private int _currentMemberId;

	public event PropertyChangedEventHandler? PropertyChanged;

	public List<AffiliateItem> Affiliates
	{
		get => _affiliates;
		private set
		{
			_affiliates = value;
			OnPropertyChanged();
		}
	}

	public bool IsAffiliateSelected => _selectedAffiliate is not null;

	public AffiliateItem? SelectedAffiliate
	{
		get => _selectedAffiliate;
		set
		{
			// AffiliateItem does not override Equals, so this is a reference check; reassigning
			// the same instance does not trigger a reload.
			if (_selectedAffiliate != value)
			{
				_selectedAffiliate = value;
				OnPropertyChanged();
				OnPropertyChanged(nameof(IsAffiliateSelected));
				if (value is not null)
				{
					// Not awaited; LoadAffiliateLeaguesAsync catches its own exceptions and
					// manages IsBusy.
					_ = LoadAffiliateLeaguesAsync(value.AssociationFederationAffiliateId);
				}
				else
				{
					// Clearing the selection empties the source set, and the filter pass then
					// empties FilteredLeagues.
					_allLeagues = new ObservableCollection<LeagueItem>();
					ApplyFilterAndSort();
				}
			}
		}
	}

	public string SearchText
	{
		get => _searchText;
		set
		{
			if (_searchText != value)
			{
				_searchText = value;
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

	public ObservableCollection<LeagueItem> FilteredLeagues
	{
		get => _filteredLeagues;
		private set
		{
			_filteredLeagues = value;
			OnPropertyChanged();
		}
	}

	public bool IsBusy
	{
		get => _isBusy;
		private set
		{
			_isBusy = value;
			OnPropertyChanged();
		}
	}

	public int CurrentMemberId
	{
		get => _currentMemberId;
		private set
		{
			_currentMemberId = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// The positions here must match the cases 0 to 3 in ApplyFilterAndSort, so reorder both
	/// together.
	/// </summary>
	public string[] SortOptions { get; } =
	{
		"Name (A-Z)", "Name (Z-A)", "Active First", "Inactive First"
	};

	public ICommand LoadAffiliatesCommand { get; }
	public ICommand DeleteLeagueCommand { get; }

	public FederationAdminAffiliateLeaguesPageModel(
		ISqliteAffiliateLeagueService sqliteAffiliateLeagueService,
		ISqliteAffiliateLeagueMemberService sqliteAffiliateLeagueMemberService,
		ISqliteAffiliateAdminService sqliteAffiliateAdminService,
		ISqliteAssociationFederationAffiliateService sqliteAssociationFederationAffiliateService,
		ISqlServerAffiliateLeagueService sqlServerAffiliateLeagueService,
		IConnectivityService connectivityService,
		ISqliteEntityUpdateService sqliteEntityUpdateService,
		ISqliteCurrentSeasonMemberService sqliteCurrentSeasonMemberService,
		IAlertService alertService)
	{
		_sqliteAffiliateLeagueService = sqliteAffiliateLeagueService;
		_sqliteAffiliateLeagueMemberService = sqliteAffiliateLeagueMemberService;
		_sqliteAffiliateAdminService = sqliteAffiliateAdminService;
		_sqliteAssociationFederationAffiliateService = sqliteAssociationFederationAffiliateService;
		_sqlServerAffiliateLeagueService = sqlServerAffiliateLeagueService;
		_connectivityService = connectivityService;
		_sqliteEntityUpdateService = sqliteEntityUpdateService;

		LoadAffiliatesCommand = new Command(async () => await LoadAffiliatesAsync());
		// The CanExecute predicate enables delete only for leagues with no members; a null
		// parameter gives false.
		DeleteLeagueCommand = new Command<LeagueItem>(async league => await DeleteLeagueAsync(league), league => league?.HasNoMembers == true);
		_sqliteCurrentSeasonMemberService = sqliteCurrentSeasonMemberService;
		_alertService = alertService;
	}

	private async Task LoadAffiliatesAsync()
	{
		try
		{
			IsBusy = true;

			// If no email is stored, or no member matches it, CurrentMemberId keeps its previous
			// value (0 at first).
			var loggedInEmail = await SecureStorage.GetAsync("auth_email");
			if (!string.IsNullOrEmpty(loggedInEmail))
			{
				var member = await _sqliteCurrentSeasonMemberService.GetByEmailAsync(loggedInEmail).ConfigureAwait(false);
				if (member is not null) CurrentMemberId = member.MemberId;
			}

			var associations = await _sqliteAssociationFederationAffiliateService
				.GetSqliteAssociationFederationAffiliatesAsync().ConfigureAwait(false);

			// Rows can repeat an affiliate id, so they are grouped and the first row's name is
			// used; for example two rows with id 5 produce one item, and a null name becomes
			// "Unnamed Affiliate".
			Affiliates = associations
				.GroupBy(a => a.AssociationFederationAffiliateId)
				.Select(g => new AffiliateItem
				{
					AssociationFederationAffiliateId = g.Key,
					AffiliateName = g.First().Name ?? "Unnamed Affiliate"
				})
				.OrderBy(a => a.AffiliateName)
				.ToList();
		}
		catch (Exception ex)
		{
			System.Console.WriteLine($"Error loading affiliates: {ex.Message}");
			// On any failure the picker is emptied rather than left showing stale affiliates;
			// IsBusy is still reset in finally.
			Affiliates = new List<AffiliateItem>();
		}
		finally { IsBusy = false; }
	}

	private async Task LoadAffiliateLeaguesAsync(int associationFederationAffiliateId)
	{
		try
		{
			IsBusy = true;

			var leagues = await _sqliteAffiliateLeagueService
				.GetSqliteAffiliateLeaguesFromSqliteAsync(associationFederationAffiliateId)
				.ConfigureAwait(false);

			// Inactive leagues are dropped here, so every LeagueItem built below has IsActive
			// true, and sort options 2 and 3 both end up ordering by name ascending.
			var activeLeagues = leagues.Where(l => l.IsActive);

			// Index records each league's position in load order, before any filtering or sorting.
			int index = 0;
			var leagueItems = new List<LeagueItem>();
			foreach (var league in activeLeagues)
			{
				// Members are fetched one query per active league, inside the loop.
				var members = await _sqliteAffiliateLeagueMemberService
					.GetSqliteAffiliateLeagueMembersFromSqliteAsync(league.AffiliateLeagueV1Id)
					.ConfigureAwait(false);

				// A null member list becomes an empty collection, and a null MemberId becomes 0,
				// so HasNoMembers and the bindings never see null.
				leagueItems.Add(new LeagueItem
				{
					Index = index++,
					LeagueId = league.LeagueId,
					AffiliateLeagueV1Id = league.AffiliateLeagueV1Id,
					LeagueName = league.AffiliateLeagueName ?? "Unnamed League",
					GenderId = league.GenderId,
					GenderName = GetGenderName(league.GenderId),
					DateFrom = league.AffiliateLeagueDateFrom,
					DateTo = league.AffiliatLeagueDateTo,
					IsActive = league.IsActive,
					CalendarSeasonId = league.CalendarSeasonId,
					AssociationFederationAffiliateId = league.AssociationFederationAffiliateId,
					Members = members != null
						? new ObservableCollection<LeagueMemberItem>(members.Select(m => new LeagueMemberItem
						{
							AffiliateLeagueMemberV1Id = m.AffiliateLeagueMemberV1Id,
							MemberId = m.MemberId ?? 0,
							FullName = m.FullName,
							MemberCode = m.MemberCode ?? string.Empty,
							Email = m.Email ?? string.Empty,
							PlayerNumber = m.PlayerNumber,
							IsCaptain = m.IsCaptain,
							IsViceCaptain = m.IsViceCaptain,
							IsActive = m.IsActive
						}))
						: new ObservableCollection<LeagueMemberItem>()
				});
			}

			// The source set is replaced as a whole and not mutated, so the filter pass sees a
			// complete list.
			_allLeagues = new ObservableCollection<LeagueItem>(leagueItems);
			ApplyFilterAndSort();
		}
		catch (Exception ex)
		{
			System.Console.WriteLine($"Error loading leagues: {ex.Message}");
			_allLeagues = new ObservableCollection<LeagueItem>();
			ApplyFilterAndSort();
		}
		finally { IsBusy = false; }
	}

	private async Task DeleteLeagueAsync(LeagueItem league)
	{
		// Repeats the CanExecute rule, because the method can run without the command's check.
		if (!league.HasNoMembers) return;
		if (!await ConfirmDeleteLeagueAsync(league.LeagueName)) return;

		IsBusy = true;

		// Always delete locally first
		await _sqliteAffiliateLeagueService.DeleteSqliteAffiliateLeagueAsync(league.AffiliateLeagueV1Id)
			.ConfigureAwait(false);

		// Track the change
		var sqliteEntiyUpdates = new SqliteEntityUpdate
		{
			EntityUpdated = "AffiliateLeague",
			EntityUpdateDateTime = DateTime.UtcNow,
			IsSyncToSqlServerSuccess = null
		};

		// The update record is saved with IsSyncToSqlServerSuccess null, which marks the change as
		// not yet synced.
		try
		{
			await _sqliteEntityUpdateService.AddAsync(sqliteEntiyUpdates).ConfigureAwait(false);

			// Try SQL Server if online, silently fail if not
			if (_connectivityService.IsOnline)
			{
				try
				{
					// The server row is identified by league id, gender, season, name and
					// affiliate id rather than by the local AffiliateLeagueV1Id.
					await _sqlServerAffiliateLeagueService.DeleteSqlServerAffiliateLeagueAsync(
						league.LeagueId, league.GenderId, league.CalendarSeasonId,
						league.LeagueName, league.AssociationFederationAffiliateId)
						.ConfigureAwait(false);

					// UpdateAsync marks the record as synced once the server delete has returned.
					await _sqliteEntityUpdateService.UpdateAsync(sqliteEntiyUpdates).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					// Keep IsSyncToSqlServerSuccess = null (will retry on next sync)
					System.Console.WriteLine($"SQL Server delete failed (will retry later): {ex.Message}");
				}
			}

			// Removal from the source set is skipped if recording the update throws.
			_allLeagues.Remove(league);
		}
		catch (Exception ex)
		{
			System.Console.WriteLine($"Error deleting league: {ex.Message}");
			await ShowDeleteErrorAsync();
		}
		finally
		{
			// Runs in finally so FilteredLeagues reflects the list after either outcome.
			ApplyFilterAndSort();
			IsBusy = false;
		}
	}

	/// <summary>
	/// Dialogs are marshalled to the main thread because earlier awaits use ConfigureAwait(false)
	/// and may resume on a background thread.
	/// </summary>
	private Task<bool> ConfirmDeleteLeagueAsync(string leagueName)
		=> MainThread.InvokeOnMainThreadAsync(()
			=> _alertService.ConfirmAsync(
				"Delete League",
				$"Are you sure you want to delete '{leagueName}'? This cannot be undone.",
				"Delete",
				"Cancel"));

	private Task ShowDeleteErrorAsync()
		=> MainThread.InvokeOnMainThreadAsync(()
			=> _alertService.ShowAsync("Error", "Failed to delete the league. Please try again.", "OK"));

	private void ApplyFilterAndSort()
	{
		var filtered = _allLeagues.AsEnumerable();

		// Both sides are lower-cased, so matching ignores case and hits either the league name or
		// the gender name; for example "fem" matches GenderName "Female".
		if (!string.IsNullOrWhiteSpace(SearchText))
		{
			var searchLower = SearchText.ToLower();
			filtered = filtered.Where(l =>
				l.LeagueName.ToLower().Contains(searchLower) ||
				l.GenderName.ToLower().Contains(searchLower));
		}

		// For example, with leagues "B" and "A", index 0 gives A then B, index 1 gives B then A,
		// and -1 keeps B then A.
		filtered = SelectedSortIndex switch
		{
			0 => filtered.OrderBy(l => l.LeagueName),
			1 => filtered.OrderByDescending(l => l.LeagueName),
			2 => filtered.OrderByDescending(l => l.IsActive).ThenBy(l => l.LeagueName),
			3 => filtered.OrderBy(l => l.IsActive).ThenBy(l => l.LeagueName),
			_ => filtered
		};

		FilteredLeagues = new ObservableCollection<LeagueItem>(filtered);
	}

	/// <summary>
	/// Only ids 1 to 3 have names; any other id, including 0, shows as "Unknown".
	/// </summary>
	private static string GetGenderName(int genderId) => genderId switch
	{
		1 => "Female",
		2 => "Male",
		3 => "Mixed",
		_ => "Unknown"
	};

	protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
		=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

public class AffiliateItem
{
	/// <summary>Key used to query leagues/members from SQLite (association_federation_affiliate_id)</summary>
	public int AssociationFederationAffiliateId { get; set; }
	public string AffiliateName { get; set; } = string.Empty;

	/// <summary>
	/// Returns the name so controls that display items through ToString show the affiliate name.
	/// </summary>
	public override string ToString() => AffiliateName;
}
