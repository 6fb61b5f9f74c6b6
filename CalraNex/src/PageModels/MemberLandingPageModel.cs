/*
 * Loads the signed-in member's profile and per-league match statistics from the local SQLite
 * database, and lets the member edit their cellphone and ID numbers. LoadAsync finds the member by
 * the email held in secure storage, copies the fields into bindable properties, snapshots the
 * editable ones and rebuilds the league table. SaveAsync writes the edits back to the row chosen
 * by the last load and flags it for sync. A SyncCompletedMessage triggers a reload, and IsBusy
 * keeps the two commands from running at once.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CalraNex.Messages;
using CalraNex.Models;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace CalraNex.PageModels;

public partial class MemberLandingPageModel : ObservableObject
{
    /// <summary>
    /// Each operation creates its own short-lived context from this factory and disposes it when
    /// done.
    /// </summary>
    private readonly IDbContextFactory<SqliteDbContext> _dbContextFactory;

    public MemberLandingPageModel(IDbContextFactory<SqliteDbContext> dbContextFactory)
    {
        _dbContextFactory = dbContextFactory;

        // The registration is weak, so it does not keep this page model alive. The reload is
        // marshalled to the main thread because LoadAsync sets bound properties.
        WeakReferenceMessenger.Default.Register<SyncCompletedMessage>(this, async (r, m) =>
        {
            await MainThread.InvokeOnMainThreadAsync(async () => await LoadAsync());
        });
    }

    /// <summary>
    /// Set only when a load finds a member; until then it stays 0, and SaveAsync looks rows up by
    /// this value.
    /// </summary>
    private int _currentMemberId;

    /// <summary>
    /// Save is disabled while busy, so changing this flag must re-query the command.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private bool _isBusy;

    [ObservableProperty]
    private bool _hasStatusMessage;

    [ObservableProperty]
    private bool _isStatusError;

    [ObservableProperty]
    private int _matchesPlayed;

    [ObservableProperty]
    private int _goalsScored;

    [ObservableProperty]
    private int _penaltiesAwarded;

    public string FullName => $"{Name} {Surname}".Trim();

    /// <summary>
    /// Compares against the snapshot taken by the last load or save; only the two editable fields
    /// count.
    /// </summary>
    public bool HasChanges => CellphoneNumber != _originalCellphoneNumber
                           || IdNumber != _originalIdNumber;

    private string _originalCellphoneNumber = string.Empty;
    private string _originalIdNumber = string.Empty;

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _surname = string.Empty;

    [ObservableProperty]
    private string _email = string.Empty;

    [ObservableProperty]
    private string _affiliateName = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChanges))]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string _cellphoneNumber = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChanges))]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string _idNumber = string.Empty;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    public ObservableCollection<LeagueStatRow> LeagueStats { get; } = [];

    [RelayCommand]
    public async Task LoadAsync()
    {
        // A call that arrives during a load or save is dropped, not queued, so a sync message
        // received then causes no reload.
        if (IsBusy) return;
        IsBusy = true;
        HasStatusMessage = false;

        try
        {
            // A missing key becomes an empty string instead of null.
            var loggedInEmail = await SecureStorage.GetAsync("LoggedInEmail") ?? string.Empty;
            var db = await _dbContextFactory.CreateDbContextAsync();
            try
            {
                var member = await db.SqliteCurrentSeasonMembers
                    .FirstOrDefaultAsync(m => m.Email == loggedInEmail);

                // When no member matches, the fields keep their previous values and no status
                // message is shown.
                if (member != null)
                {
                    _currentMemberId = member.MemberId;
                    Name = member.Name ?? string.Empty;
                    Surname = member.Surname ?? string.Empty;
                    Email = member.Email ?? string.Empty;
                    AffiliateName = member.AffiliateName ?? string.Empty;
                    CellphoneNumber = member.Cellphone ?? string.Empty;
                    IdNumber = member.IdNumber ?? string.Empty;
                    // The snapshot is taken after the assignments, so HasChanges is false straight
                    // after a load.
                    _originalCellphoneNumber = CellphoneNumber;
                    _originalIdNumber = IdNumber;

                    await LoadLeagueStatsAsync(db, _currentMemberId);

                    // FullName and HasChanges are computed properties, so their change
                    // notifications must be raised by hand. The originals have also been reset
                    // here.
                    OnPropertyChanged(nameof(FullName));
                    OnPropertyChanged(nameof(HasChanges));
                    SaveCommand.NotifyCanExecuteChanged();
                }
            }
            finally
            {
                // Disposed even when a query throws; the exception then reaches the outer catch.
                await db.DisposeAsync();
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to load profile: {ex.Message}";
            IsStatusError = true;
            HasStatusMessage = true;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task SaveAsync()
    {
        if (IsBusy) return;
        IsBusy = true;
        HasStatusMessage = false;

        try
        {
            var db = await _dbContextFactory.CreateDbContextAsync();
            try
            {
                // If no load has found a member, this looks for id 0; when no row matches, nothing
                // is saved and no message appears.
                var member = await db.SqliteCurrentSeasonMembers
                    .FirstOrDefaultAsync(m => m.MemberId == _currentMemberId);

                if (member != null)
                {
                    member.Cellphone = CellphoneNumber;
                    member.IdNumber = IdNumber;
                    // Marks the row so a later sync pushes the edit.
                    member.SyncRequired = true;
                    await db.SaveChangesAsync();
                    // Rebases the snapshot so HasChanges turns false and Save disables itself
                    // until the next edit.
                    _originalCellphoneNumber = CellphoneNumber;
                    _originalIdNumber = IdNumber;
                    OnPropertyChanged(nameof(HasChanges));
                    SaveCommand.NotifyCanExecuteChanged();
                    StatusMessage = "Profile updated successfully.";
                    IsStatusError = false;
                    HasStatusMessage = true;
                }
            }
            finally
            {
                await db.DisposeAsync();
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to save changes: {ex.Message}";
            IsStatusError = true;
            HasStatusMessage = true;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Requires both an idle page and an unsaved edit.
    /// </summary>
    private bool CanSave() => !IsBusy && HasChanges;

    private async Task LoadLeagueStatsAsync(SqliteDbContext db, int memberId)
    {
        // Counts distinct fixtures per league, so several rows for the same fixture count as one
        // match.
        var matchesByLeague = await db.SqliteFixtureMembers
            .Where(fm => fm.MemberId == memberId)
            .GroupBy(fm => fm.AffiliateLeagueV1Id)
            .Select(g => new { AffiliateLeagueV1Id = g.Key, Matches = g.Select(x => x.FederationFixtureId).Distinct().Count() })
            .ToListAsync();

        // Only events with IsIncrement set are counted. The GoalType values "Goal" and "Penalty"
        // are tallied separately, and other types are ignored.
        var goalsByLeague = await db.SqliteFixtureGoalEvents
            .Where(g => g.MemberId == memberId && g.IsIncrement)
            .GroupBy(g => g.AffiliateLeagueV1Id)
            .Select(g => new
            {
                AffiliateLeagueV1Id = g.Key,
                Goals = g.Count(x => x.GoalType == "Goal"),
                Penalties = g.Count(x => x.GoalType == "Penalty")
            })
            .ToListAsync();

        // Unites the league ids from both queries and drops a null key from the goal groups. For
        // example, matches in leagues 3 and 5 and goals in 5 and 7 give 3, 5 and 7.
        var allLeagueIds = matchesByLeague
            .Select(x => (int?)x.AffiliateLeagueV1Id)
            .Union(goalsByLeague.Select(x => x.AffiliateLeagueV1Id))
            .Where(id => id.HasValue)
            .Select(id => id!.Value)
            .Distinct()
            .ToList();

        // A league id with no name row falls back to a label such as "League 7".
        var leagueNames = await db.SqliteAffiliateLeagues
            .Where(l => allLeagueIds.Contains(l.AffiliateLeagueV1Id))
            .ToDictionaryAsync(l => l.AffiliateLeagueV1Id, l => l.AffiliateLeagueName);

        // A league that appears in only one query gets 0 for the other query's counts. Rows are
        // sorted by the display name.
        var stats = allLeagueIds
            .Select(leagueId => new LeagueStatRow
            {
                LeagueName = leagueNames.TryGetValue(leagueId, out var name) ? name : $"League {leagueId}",
                MatchesPlayed = matchesByLeague.FirstOrDefault(x => x.AffiliateLeagueV1Id == leagueId)?.Matches ?? 0,
                GoalsScored = goalsByLeague.FirstOrDefault(x => x.AffiliateLeagueV1Id == leagueId)?.Goals ?? 0,
                PenaltiesAwarded = goalsByLeague.FirstOrDefault(x => x.AffiliateLeagueV1Id == leagueId)?.Penalties ?? 0
            })
            .OrderBy(r => r.LeagueName)
            .ToList();

        // The collection property is get-only, so it is refilled in place rather than replaced.
        LeagueStats.Clear();
        foreach (var row in stats)
            LeagueStats.Add(row);

        // The totals add up the per-league rows, so goal events with no league id are left out.
        MatchesPlayed = stats.Sum(r => r.MatchesPlayed);
        GoalsScored = stats.Sum(r => r.GoalsScored);
        PenaltiesAwarded = stats.Sum(r => r.PenaltiesAwarded);
    }
}
