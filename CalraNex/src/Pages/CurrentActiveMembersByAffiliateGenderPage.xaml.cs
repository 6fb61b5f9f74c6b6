/*
 * Lists an affiliate's current-season members of one gender who are not yet in the affiliate
 * league, and adds chosen members to the league. LoadMembersAsync reads league and affiliate
 * members from SQLite, drops those already in the league, and puts the rest into Members. Each
 * replacement of Members rebuilds FilteredMembers from SearchText and SelectedSortIndex. Members
 * are added through the AssignSelectedMembersToTeam command or a MemberSelectedMessage. Both paths
 * save rows locally with SyncRequired set, log an entity update, push the batch to SQL Server when
 * online, and clear SyncRequired only when that push succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using CalraNex.Models;
using CalraNex.PageModels;
using CalraNex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace CalraNex.Pages;

/// <summary>
/// Lists the current-season members of an affiliate for a given gender who are
/// not yet members of the affiliate league, and adds selected members to the league.
///
/// Data flow:
///   SqliteAffiliateMemberService  →  display
///   Added members  →  SqliteAffiliateLeagueMemberService  →  SQL Server (when online)
/// </summary>
public partial class CurrentActiveMembersByAffiliateGenderPageModel : ObservableObject, IRecipient<MemberSelectedMessage>
{
	private readonly ISqliteAffiliateLeagueMemberService _sqliteAffiliateLeagueMemberService;
	private readonly ISqliteAffiliateMemberService _sqliteAffiliateMemberService;
	private readonly ICurrentSessionService _currentSessionService;
	private readonly ISqliteEntityUpdateService _sqliteEntityUpdateService;
	private readonly IConnectivityService _connectivityService;
	private readonly ISqlServerAffiliateLeagueMemberService _sqlServerAffiliateLeagueMemberService;
	private readonly IAlertService _alertService;

	[ObservableProperty]
	private int _associationFederationAffiliateId;

	[ObservableProperty]
	private int _genderId;

	/// <summary>
	/// Hand-written rather than generated so that setting it clears the load cache, because every
	/// row built by LoadMembersAsync copies this id.
	/// </summary>
	private int _affiliateLeagueV1Id;

	public int AffiliateLeagueV1Id
	{
		get => _affiliateLeagueV1Id;
		set { if (SetProperty(ref _affiliateLeagueV1Id, value)) InvalidateCache(); }
	}

	// -----------------------------------------------------------------------
	// Cache fields — reset whenever AssociationFederationAffiliateId or
	// GenderId changes.  -1 = no valid cache.
	// -----------------------------------------------------------------------

	private int _cachedAssociationFederationAffiliateId = -1;
	private int _cachedGenderId                         = -1;

	// -----------------------------------------------------------------------
	// Page header properties
	// -----------------------------------------------------------------------

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(PageTitle))]
	[NotifyPropertyChangedFor(nameof(GenderLabel))]
	private string _affiliateLeagueName = string.Empty;

	// -----------------------------------------------------------------------
	// Member list
	// -----------------------------------------------------------------------

	[ObservableProperty]
	private ObservableCollection<SqliteAffiliateLeagueMember> _members = new();

	// -----------------------------------------------------------------------
	// Member selection for "Add Team Member" flow
	// -----------------------------------------------------------------------

	private List<SqliteAffiliateLeagueMember> _selectedMembers = new();

	/// <summary>
	/// Replace the list instead of changing it in place: only the setter raises change events for
	/// HasSelection and SelectionCountLabel.
	/// </summary>
	public List<SqliteAffiliateLeagueMember> SelectedMembers
	{
		get => _selectedMembers;
		set
		{
			_selectedMembers = value;
			OnPropertyChanged(nameof(SelectedMembers));
			OnPropertyChanged(nameof(HasSelection));
			OnPropertyChanged(nameof(SelectionCountLabel));
		}
	}

	// -----------------------------------------------------------------------
	// Search / Sort
	// -----------------------------------------------------------------------

	private string _searchText = string.Empty;
	public string SearchText
	{
		get => _searchText;
		// Each actual change of the text rebuilds FilteredMembers straight away; setting the same
		// value does nothing.
		set { if (SetProperty(ref _searchText, value)) ApplyFilterAndSort(); }
	}

	/// <summary>
	/// The order of these labels must match the cases in ApplyFilterAndSort: index 0 is the default
	/// surname-then-name ascending sort.
	/// </summary>
	public string[] SortOptions { get; } = { "Name (A-Z)", "Name (Z-A)", "Code (A-Z)", "Code (Z-A)" };

	private int _selectedSortIndex;
	public int SelectedSortIndex
	{
		get => _selectedSortIndex;
		set { if (SetProperty(ref _selectedSortIndex, value)) ApplyFilterAndSort(); }
	}

	private ObservableCollection<SqliteAffiliateLeagueMember> _filteredMembers = new();
	public ObservableCollection<SqliteAffiliateLeagueMember> FilteredMembers
	{
		get => _filteredMembers;
		// MemberCountLabel is derived from this collection, so its change event is raised by hand
		// with every new collection.
		private set { SetProperty(ref _filteredMembers, value); OnPropertyChanged(nameof(MemberCountLabel)); }
	}

	public bool HasSelection => SelectedMembers.Count > 0;

	public string SelectionCountLabel =>
		SelectedMembers.Count <= 0 ? string.Empty : $"{SelectedMembers.Count} member(s) selected";

	[ObservableProperty]
	private bool _isBusy;

	/// <summary>
	/// Not generated, so each place that sets IsBusy also raises the change event for IsNotBusy.
	/// </summary>
	public bool IsNotBusy => !IsBusy;

	// -----------------------------------------------------------------------
	// Computed display properties
	// -----------------------------------------------------------------------

	public string PageTitle => $"{AffiliateLeagueName} Members";

	/// <summary>
	/// Any id other than 1 or 2, including 0, shows "All Genders".
	/// </summary>
	public string GenderLabel => GenderId switch
	{
		1 => "Female",
		2 => "Male",
		_ => "All Genders"
	};

	public string MemberCountLabel => $"{FilteredMembers.Count} active member(s)";

	// -----------------------------------------------------------------------
	// Constructor
	// -----------------------------------------------------------------------

	public CurrentActiveMembersByAffiliateGenderPageModel(
		ISqliteAffiliateLeagueMemberService sqliteAffiliateLeagueMemberService,
		ISqliteAffiliateMemberService sqliteAffiliateMemberService,
		ICurrentSessionService currentSessionService,
		ISqliteEntityUpdateService sqliteEntityUpdateService,
		IConnectivityService connectivityService,
		ISqlServerAffiliateLeagueMemberService sqlServerAffiliateLeagueMemberService,
		IAlertService alertService)
	{
		_sqliteAffiliateLeagueMemberService  = sqliteAffiliateLeagueMemberService;
		_sqliteAffiliateMemberService        = sqliteAffiliateMemberService;
		_currentSessionService               = currentSessionService;
		_sqliteEntityUpdateService           = sqliteEntityUpdateService;
		_connectivityService                 = connectivityService;
		_sqlServerAffiliateLeagueMemberService = sqlServerAffiliateLeagueMemberService;
		_alertService                        = alertService;

		// The default messenger holds this model through a weak reference, and registration covers
		// the IRecipient<MemberSelectedMessage> interface, so messages reach Receive.
		WeakReferenceMessenger.Default.Register(this);
	}

	public void Receive(MemberSelectedMessage message)
	{
		// The add runs without being awaited, so Receive returns at once and the caller does not
		// wait for the database or network work.
		_ = AddReceivedMembersAsync(message.SelectedMembers);
	}

	/// <summary>
	/// The new league rows come from message data rather than from Members; matching rows in
	/// Members are found by AffiliateMemberV1Id and removed only at the end.
	/// </summary>
	private async Task AddReceivedMembersAsync(System.Collections.Generic.IReadOnlyList<SqliteCurrentSeasonMember> selectedMembers)
	{
		var sqlServerMembers = new List<SqlServerAffiliateLeagueMember>();
		var membersToRemove = new List<SqliteAffiliateLeagueMember>();
		var savedLocalMembers = new List<SqliteAffiliateLeagueMember>();

		foreach (var selected in selectedMembers)
		{
			var newMember = new SqliteAffiliateLeagueMember
			{
				AffiliateLeagueV1Id             = AffiliateLeagueV1Id,
				AssociationFederationAffiliateId = AssociationFederationAffiliateId,
				AffiliateMemberV1Id              = selected.AffiliateMemberV1Id ?? 0,
				MemberId                         = selected.MemberId,
				Name                            = selected.Name,
				Surname                         = selected.Surname,
				Email                           = selected.Email,
				MemberCode                      = selected.MemberCode,
				IsActive                        = selected.IsActive ?? true,
				GenderId                        = GenderId,
				AffiliateLeagueName             = AffiliateLeagueName,
				CalendarSeasonId                = selected.CalendarSeasonId,
				SyncRequired                    = true
			};

			// Each row is saved locally before any remote call, so a failed or offline sync leaves
			// it stored with SyncRequired true.
			await _sqliteAffiliateLeagueMemberService.AddAsync(newMember);
			savedLocalMembers.Add(newMember);
			sqlServerMembers.Add(ToSqlServerMember(newMember));

			// A null AffiliateMemberV1Id on the incoming member matches nothing here, so no
			// displayed row is removed for it.
			var existingSelected = Members.FirstOrDefault(m => m.AffiliateMemberV1Id == selected.AffiliateMemberV1Id);
			if (existingSelected is not null)
				membersToRemove.Add(existingSelected);
		}

		// IsSyncToSqlServerSuccess stays null unless the remote push below succeeds. Being
		// offline, a false result or an exception all leave it null.
		var entityUpdate = new SqliteEntityUpdate
		{
			EntityUpdated                = nameof(WelvaDor.Data.EntityUpdateType.AffiliateLeagueMember).ToString(),
			EntityUpdateDateTime         = DateTime.UtcNow,
			IsSyncToSqlServerSuccess     = null
		};
		// After ConfigureAwait(false) the rest of the method may run off the UI thread, which is
		// why collection changes are later sent to the main thread.
		await _sqliteEntityUpdateService.AddAsync(entityUpdate).ConfigureAwait(false);

		// The remote push is skipped when the device is offline, when offline mode is forced, or
		// when the batch is empty.
		if (_connectivityService.IsOnline && !_connectivityService.IsOfflineForced && sqlServerMembers.Count > 0)
		{
			try
			{
				var syncSuccess = await _sqlServerAffiliateLeagueMemberService
					.AddSqlServerAffiliateLeagueMembersAsync(sqlServerMembers)
					.ConfigureAwait(false);

				if (syncSuccess)
				{
					entityUpdate.IsSyncToSqlServerSuccess = true;
					await _sqliteEntityUpdateService.UpdateAsync(entityUpdate).ConfigureAwait(false);

					// Only rows saved in this call are marked as synced; their SyncRequired is
					// cleared locally one at a time.
					foreach (var savedMember in savedLocalMembers)
					{
						savedMember.SyncRequired = false;
						await _sqliteAffiliateLeagueMemberService.UpdateAsync(savedMember).ConfigureAwait(false);
					}
				}
				else
				{
					Console.WriteLine("[AddReceivedMembersAsync] Remote sync returned false — SyncRequired remains true for retry.");
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("SQL Server sync failed (will retry later): " + ex.Message);
			}
		}

		// Removing items does not trigger OnMembersChanged, so the filtered view is rebuilt here
		// explicitly.
		await MainThread.InvokeOnMainThreadAsync(() =>
		{
			foreach (var memberToRemove in membersToRemove)
				Members.Remove(memberToRemove);

			ApplyFilterAndSort();
		});
	}

	// -----------------------------------------------------------------------
	// Load
	// -----------------------------------------------------------------------

	public async Task LoadMembersAsync()
	{
		// An id of 0 means no affiliate is set. The IsBusy check stops a load from starting while
		// another load or an add is running.
		if (AssociationFederationAffiliateId == 0 || IsBusy) return;

		// Return early when both parameters match the last successful load.

		if (_cachedAssociationFederationAffiliateId == AssociationFederationAffiliateId
			&& _cachedGenderId == GenderId)
			return;

		IsBusy = true;
		OnPropertyChanged(nameof(IsNotBusy));

		try
		{
			var affiliateMembersAlreadyInLeague = await _sqliteAffiliateLeagueMemberService
				.GetSqliteAffiliateLeagueMembersFromSqliteAsync(
					AssociationFederationAffiliateId,
					GenderId,
					_currentSessionService.CurrentCalendarSeasonId)
				.ConfigureAwait(false);

			// Affiliate members whose AffiliateMemberV1Id already appears in the league list are
			// left out. The rest are sorted by surname, then name, and turned into unsaved league
			// rows that carry the current league id and name.
			IEnumerable<SqliteAffiliateLeagueMember> association =
				_sqliteAffiliateMemberService
				.GetSqliteAffiliateMembersFromSqliteAsync(
					AssociationFederationAffiliateId,
					GenderId,
					_currentSessionService.CurrentCalendarSeasonId)
				.Result
				.Where(m => !affiliateMembersAlreadyInLeague.Any(al =>
					al.AffiliateMemberV1Id == m.AffiliateMemberV1Id))
				.OrderBy(m => m.Surname)
				.ThenBy(m => m.Name)
				.Select(m => new SqliteAffiliateLeagueMember
				{
					AffiliateLeagueV1Id             = AffiliateLeagueV1Id,
					AssociationFederationAffiliateId = AssociationFederationAffiliateId,
					AffiliateMemberV1Id              = m.AffiliateMemberV1Id ?? 0,
					MemberId                         = m.MemberId,
					Name                            = m.Name,
					Surname                         = m.Surname,
					Email                           = m.Email,
					MemberCode                      = m.MemberCode,
					IsActive                        = m.IsActive ?? true,
					GenderId                        = GenderId,
					AffiliateLeagueName             = AffiliateLeagueName,
					CalendarSeasonId                = m.CalendarSeasonId
				});

			// Replacing the collection runs OnMembersChanged, which refreshes FilteredMembers.
			Members = new ObservableCollection<SqliteAffiliateLeagueMember>(association);

			// The cache keys are stored only after a successful load; an exception skips this, so
			// the next call loads again.
			_cachedGenderId = GenderId;
			_cachedAssociationFederationAffiliateId = AssociationFederationAffiliateId;
		}
		finally
		{
			IsBusy = false;
			OnPropertyChanged(nameof(IsNotBusy));
		}
	}

	// -----------------------------------------------------------------------
	// Commands
	// -----------------------------------------------------------------------

	[RelayCommand]
	private async Task AssignSelectedMembersToTeamAsync()
	{
		// An empty selection does nothing and does not toggle IsBusy.
		if (SelectedMembers.Count == 0)
			return;

		IsBusy = true;
		OnPropertyChanged(nameof(IsNotBusy));

		try
		{
			var sqlServerMembers = new List<SqlServerAffiliateLeagueMember>();
			// A copy is taken so that removing items from Members inside the loop cannot disturb
			// the list being walked.
			var membersToSync = SelectedMembers.ToList();

			foreach (var member in membersToSync)
			{
				member.SyncRequired = true;
				// The selected objects are the same instances held in Members, so they are saved
				// as-is and Remove finds them by reference.
				await _sqliteAffiliateLeagueMemberService.AddAsync(member);
				Members.Remove(member);
				sqlServerMembers.Add(ToSqlServerMember(member));
			}

			var entityUpdate = new SqliteEntityUpdate
			{
				EntityUpdated            = nameof(WelvaDor.Data.EntityUpdateType.AffiliateLeagueMember).ToString(),
				EntityUpdateDateTime     = DateTime.UtcNow,
				IsSyncToSqlServerSuccess = null
			};
			await _sqliteEntityUpdateService.AddAsync(entityUpdate).ConfigureAwait(false);

			if (_connectivityService.IsOnline && !_connectivityService.IsOfflineForced && sqlServerMembers.Count > 0)
			{
				try
				{
					var syncSuccess = await _sqlServerAffiliateLeagueMemberService
						.AddSqlServerAffiliateLeagueMembersAsync(sqlServerMembers)
						.ConfigureAwait(false);

					if (syncSuccess)
					{
						entityUpdate.IsSyncToSqlServerSuccess = true;
						await _sqliteEntityUpdateService.UpdateAsync(entityUpdate).ConfigureAwait(false);

						foreach (var member in membersToSync)
						{
							member.SyncRequired = false;
							await _sqliteAffiliateLeagueMemberService.UpdateAsync(member).ConfigureAwait(false);
						}
					}
					else
					{
						Console.WriteLine("[AssignSelectedMembersToTeamAsync] Remote sync returned false — SyncRequired remains true for retry.");
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine("SQL Server sync failed (will retry later): " + ex.Message);
				}
			}

			// A new empty list clears the selection and raises its change events; the rebuild
			// after it reflects the rows removed above.
			SelectedMembers = new List<SqliteAffiliateLeagueMember>();
			ApplyFilterAndSort();
		}
		catch (Exception ex)
		{
			await _alertService.ShowAsync("Error", "Failed to add member(s): " + ex.Message, "OK");
		}
		finally
		{
			IsBusy = false;
			OnPropertyChanged(nameof(IsNotBusy));
		}
	}

	[RelayCommand]
	private async Task CancelAsync()
	{
		// ".." returns to the previous page in the Shell navigation stack.
		await Shell.Current.GoToAsync("..");
	}

	/// <summary>
	/// Copies the local row field by field for the SQL Server model. PlayerNumber becomes its
	/// string form, or stays null. The start date is the current UTC time at conversion, not a
	/// value taken from the row.
	/// </summary>
	private static SqlServerAffiliateLeagueMember ToSqlServerMember(SqliteAffiliateLeagueMember member)
	{
		return new SqlServerAffiliateLeagueMember
		{
			AffiliateLeagueV1Id = member.AffiliateLeagueV1Id,
			AffiliateMemberV1Id = member.AffiliateMemberV1Id,
			MemberId = member.MemberId,
			AssociationFederationAffiliateId = member.AssociationFederationAffiliateId,
			CalendarSeasonId = member.CalendarSeasonId,
			GenderId = member.GenderId,
			LeagueId = member.LeagueId,
			AffiliateLeagueName = member.AffiliateLeagueName,
			MemberCode = member.MemberCode,
			Name = member.Name,
			Surname = member.Surname,
			Email = member.Email,
			IsActive = member.IsActive,
			IsCaptain = member.IsCaptain,
			IsViceCaptain = member.IsViceCaptain,
			PlayerNumber = member.PlayerNumber?.ToString(),
			AffiliateLeagueMemberDateFrom = DateTime.UtcNow,
			AffiliateLeagueMemberDateTo = member.AffiliateLeagueMemberDateTo
		};
	}

	/// <summary>
	/// Builds a new FilteredMembers from Members on every call rather than changing the current
	/// one. Example: a SearchText of " SMI " becomes "smi" and matches "Smith" in the name, surname
	/// or code. A null field counts as no match.
	/// </summary>
	private void ApplyFilterAndSort()
	{
		IEnumerable<SqliteAffiliateLeagueMember> query = Members.AsEnumerable();

		if (!string.IsNullOrWhiteSpace(SearchText))
		{
			var lower = SearchText.Trim().ToLowerInvariant();
			query = query.Where(m =>
				(m.Name?.ToLowerInvariant().Contains(lower) ?? false) ||
				(m.Surname?.ToLowerInvariant().Contains(lower) ?? false) ||
				(m.MemberCode?.ToLowerInvariant().Contains(lower) ?? false));
		}

		// Index 1 sorts surname then name descending, 2 and 3 sort by MemberCode, and any other
		// index, such as -1, falls back to surname then name ascending.
		query = SelectedSortIndex switch
		{
			1 => query.OrderByDescending(m => m.Surname).ThenByDescending(m => m.Name),
			2 => query.OrderBy(m => m.MemberCode),
			3 => query.OrderByDescending(m => m.MemberCode),
			_ => query.OrderBy(m => m.Surname).ThenBy(m => m.Name),
		};

		FilteredMembers = new ObservableCollection<SqliteAffiliateLeagueMember>(query);
	}

	/// <summary>
	/// Resets the cache keys so the next <see cref="LoadMembersAsync"/> call
	/// always hits the database.
	/// </summary>
	private void InvalidateCache()
	{
		_cachedAssociationFederationAffiliateId = -1;
		_cachedGenderId                         = -1;
	}

	partial void OnAssociationFederationAffiliateIdChanged(int value) => InvalidateCache();
	partial void OnGenderIdChanged(int value) => InvalidateCache();
	/// <summary>
	/// The league name is copied into every loaded row, so changing it also forces a fresh load.
	/// </summary>
	partial void OnAffiliateLeagueNameChanged(string value) => InvalidateCache();

	/// <summary>
	/// Runs only when Members is replaced as a whole, not when items are added or removed.
	/// </summary>
	partial void OnMembersChanged(ObservableCollection<SqliteAffiliateLeagueMember> value) => ApplyFilterAndSort();
}
