/*
 * Sets up the tech-table scorecard view model and runs the chakka lifecycle. The constructor
 * stores the injected services, subscribes to connectivity changes, and wires each event
 * collection so its empty-state flags (and, for goals, the home and away scores) follow the
 * collection. EnsureFixtureChakkaAsync first adds any missing timestamp columns to the SQLite
 * chakka table, then loads or creates the fixture's chakka row, clears any stored "Active" status
 * and copies the start and end times into the view model. StartChakkaAsync records a chakka start,
 * starts the timer, moves an early-status fixture to status 3, saves, logs an entity update and
 * tries an immediate sync when online. Two further helpers add sign-off and walk-over columns to
 * the fixtures table, using the same read-columns-then-alter pattern.
 */
using System.Collections.ObjectModel;
using CalraNex.Graphics;
using CalraNex.Models;
using Microsoft.EntityFrameworkCore;
using WelvaDor.Data.Context;
using WelvaDor.Data.Constants;
using WelvaDor.Data.Models;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services;
using WelvaDor.Data.Services.SqlServer.Interface;
using WelvaDor.Data.Services.Sqlite.Interface;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalraNex.Services;
using CalraNex.Services.Interfaces;
using CalraNex.Services.Sync;

namespace CalraNex.ViewModels.TechTable;

public partial class TechTableFixtureScorecardViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Created once with the view model and never replaced, so anything bound to it keeps the same
    /// instance.
    /// </summary>
    public Graphics.AlmetorTimerDrawable TimerDrawable { get; } = new();

    /// <summary>
    /// Plain lists: adding or removing items raises no collection-change notification, unlike the
    /// ObservableCollection properties below.
    /// </summary>
    public List<SqliteGoalType> GoalTypes { get; } = [];
    public List<SqliteCardOffence> CardOffences { get; } = [];
    public List<SqliteFederationOfficial> Officials { get; } = [];
    public List<SqliteFixtureMember> HomeMembers { get; } = [];
    public List<SqliteFixtureMember> AwayMembers { get; } = [];
    public List<string> UmpireNames { get; } = [];

    /// <summary>
    /// The constructor hooks CollectionChanged on each of these, so the derived HasNo.../Has...
    /// flags and the scores refresh on every add, remove or clear.
    /// </summary>
    public ObservableCollection<GoalEventEntry> HomeGoalEvents { get; } = [];
    public ObservableCollection<GoalEventEntry> AwayGoalEvents { get; } = [];
    public ObservableCollection<CardEventEntry> HomeCardEvents { get; } = [];
    public ObservableCollection<CardEventEntry> AwayCardEvents { get; } = [];
    public ObservableCollection<SuspensionTimer> ActiveSuspensions { get; } = [];
    public ObservableCollection<PenaltyCornerEntry> HomePenaltyCornerEvents { get; } = [];
    public ObservableCollection<PenaltyCornerEntry> AwayPenaltyCornerEvents { get; } = [];
    public ObservableCollection<PenaltyStrokeEntry> HomePenaltyStrokeEvents { get; } = [];
    public ObservableCollection<PenaltyStrokeEntry> AwayPenaltyStrokeEvents { get; } = [];

    /// <summary>
    /// The generated StatusMessage property also raises a change for HasStatusMessage, so the two
    /// never get out of step in bindings.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasStatusMessage))]
    private string _statusMessage = string.Empty;

    /// <summary>
    /// Each entry's Role label is fixed at construction, and the properties are get-only, so the
    /// same five instances live as long as the view model.
    /// </summary>
    public SignOffEntry Umpire1SignOff { get; } = new() { Role = "Umpire 1" };
    public SignOffEntry Umpire2SignOff { get; } = new() { Role = "Umpire 2" };
    public SignOffEntry HomeCoachSignOff { get; } = new() { Role = "Home Coach/Manager" };
    public SignOffEntry AwayCoachSignOff { get; } = new() { Role = "Away Coach/Manager" };
    public SignOffEntry TechTableSignOff { get; } = new() { Role = "Tech Table Official" };

    /// <summary>
    /// Defaults to 15 minutes; the field is not readonly, so it can be changed after construction.
    /// </summary>
    private TimeSpan _chakkaDuration = TimeSpan.FromMinutes(15);

    public TechTableFixtureScorecardViewModel(
        ISqliteFederationFixtureService fixtureService,
        ISqliteCalendarSeasonService calendarSeasonService,
        ISqliteFixtureMemberService fixtureMemberService,
        IDbContextFactory<SqliteDbContext> dbContextFactory,
        ISqlServerFixtureGoalEventService sqlServerFixtureGoalEventService,
        ISqliteFixtureGoalEventService sqliteFixtureGoalEventService,
        ISqliteFixturePenaltyCornerEventService sqlitePenaltyCornerService,
        ISqlServerFixturePenaltyCornerEventService sqlServerPenaltyCornerService,
        ISqliteFixturePenaltyStrokeEventService sqlitePenaltyStrokeService,
        ISqlServerFixturePenaltyStrokeEventService sqlServerPenaltyStrokeService,
        ISqliteFixtureCardEventService sqliteCardEventService,
        ISqlServerFixtureCardEventService sqlServerCardEventService,
        MapperService mapperService,
        ISqliteGoalTypeService goalTypeService,
        ISqliteCardOffenceService cardOffenceService,
        IScorecardPdfService pdfService,
        ISqliteEntityUpdateService sqliteEntityUpdateService,
        ISqliteFeatureflagService featureflagService,
        IConnectivityService connectivityService,
        IDataSyncUpService dataSyncUpService,
        DataSyncFacade dataSyncFacade,
        WelvaDor.Data.Services.Interfaces.IAlertService alertService,
        ISqliteMemberOtpService memberOtpService,
        ISqliteFederationOfficialService federationOfficialService)
    {
        _featureflagService = featureflagService;
        _fixtureService = fixtureService;
        _calendarSeasonService = calendarSeasonService;
        _fixtureMemberService = fixtureMemberService;
        _dbContextFactory = dbContextFactory;
        _sqlServerFixtureGoalEventService = sqlServerFixtureGoalEventService;
        _sqliteFixtureGoalEventService = sqliteFixtureGoalEventService;
        _sqlitePenaltyCornerService = sqlitePenaltyCornerService;
        _sqlServerPenaltyCornerService = sqlServerPenaltyCornerService;
        _sqlitePenaltyStrokeService = sqlitePenaltyStrokeService;
        _sqlServerPenaltyStrokeService = sqlServerPenaltyStrokeService;
        _sqliteCardEventService = sqliteCardEventService;
        _sqlServerCardEventService = sqlServerCardEventService;
        _mapperService = mapperService;
        _goalTypeService = goalTypeService;
        _cardOffenceService = cardOffenceService;
        _pdfService = pdfService;
        _sqliteEntityUpdateService = sqliteEntityUpdateService;
        _connectivityService = connectivityService;
        _dataSyncUpService = dataSyncUpService;
        _dataSyncFacade = dataSyncFacade;
        _alertService = alertService;
        _memberOtpService = memberOtpService;
        _federationOfficialService = federationOfficialService;
        // While this subscription is in place, the connectivity service's event keeps a reference
        // to this instance.
        _connectivityService.ConnectivityChanged += OnConnectivityChanged;
        // The score is simply the number of goal entries. For example, three entries give
        // HomeScore 3, and removing one drops it to 2, so a score can only change through this
        // collection.
        HomeGoalEvents.CollectionChanged += (_, _) => { OnPropertyChanged(nameof(HasNoHomeGoalEvents)); HomeScore = HomeGoalEvents.Count; OnPropertyChanged(nameof(HomeScore)); };
        AwayGoalEvents.CollectionChanged += (_, _) => { OnPropertyChanged(nameof(HasNoAwayGoalEvents)); AwayScore = AwayGoalEvents.Count; OnPropertyChanged(nameof(AwayScore)); };
        // Card, suspension, corner and stroke collections only refresh their empty or active flags
        // and do not affect any score.
        HomeCardEvents.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasNoHomeCardEvents));
        AwayCardEvents.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasNoAwayCardEvents));
        ActiveSuspensions.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasActiveSuspensions));
        HomePenaltyCornerEvents.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasNoHomePenaltyCorners));
        AwayPenaltyCornerEvents.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasNoAwayPenaltyCorners));
        HomePenaltyStrokeEvents.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasNoHomePenaltyStrokes));
        AwayPenaltyStrokeEvents.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasNoAwayPenaltyStrokes));
    }

    /// <summary>
    /// Loads this fixture's chakka row, creating it if absent, and resets the in-memory chakka
    /// state from it. After this runs, no chakka is marked active.
    /// </summary>
    private async Task EnsureFixtureChakkaAsync(int fixtureId)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();

        // Must run before the query below, because the query reads the mapped timestamp columns
        // and SQLite rejects a select that names a column the table lacks.
        await EnsureChakkaTimestampColumnsAsync(db).ConfigureAwait(false);

        var chakka = await db.SqliteFederationFixtureChakkas
            .FirstOrDefaultAsync(c => c.FederationFixtureId == fixtureId);

        // A new row is saved straight away, so later loads and StartChakkaAsync find it instead of
        // adding a second one.
        if (chakka == null)
        {
            chakka = new SqliteFederationFixtureChakka
            {
                FederationFixtureId = fixtureId
            };
            db.SqliteFederationFixtureChakkas.Add(chakka);
            await db.SaveChangesAsync();
        }

        // Any status still stored as "Active" is cleared so no chakka loads as running with no
        // timer behind it. Start and end timestamps are kept, so a chakka with a start but no end
        // shows its start time while not being active.
        var needsCorrection = false;
        if (chakka.ChakkaOneStatus == "Active")
        {
            chakka.ChakkaOneStatus = null;
            needsCorrection = true;
        }

        if (chakka.ChakkaTwoStatus == "Active")
        {
            chakka.ChakkaTwoStatus = null;
            needsCorrection = true;
        }

        if (chakka.ChakkaThreeStatus == "Active")
        {
            chakka.ChakkaThreeStatus = null;
            needsCorrection = true;
        }

        if (chakka.ChakkaFourStatus == "Active")
        {
            chakka.ChakkaFourStatus = null;
            needsCorrection = true;
        }

        // A save happens only when at least one status was cleared, which avoids a write on a
        // normal load.
        if (needsCorrection)
        {
            await db.SaveChangesAsync();
        }

        // These flags are set false regardless of the stored data; only StartChakkaAsync sets one
        // back to true.
        IsChakkaOneActive = false;
        IsChakkaTwoActive = false;
        IsChakkaThreeActive = false;
        IsChakkaFourActive = false;

        ChakkaOneStartedAt = chakka.ChakkaOneStartedAt;
        ChakkaOneEndedAt = chakka.ChakkaOneEndedAt;
        ChakkaTwoStartedAt = chakka.ChakkaTwoStartedAt;
        ChakkaTwoEndedAt = chakka.ChakkaTwoEndedAt;
        ChakkaThreeStartedAt = chakka.ChakkaThreeStartedAt;
        ChakkaThreeEndedAt = chakka.ChakkaThreeEndedAt;
        ChakkaFourStartedAt = chakka.ChakkaFourStartedAt;
        ChakkaFourEndedAt = chakka.ChakkaFourEndedAt;

        // The Q…Text properties are raised by hand because they are derived from the timestamp
        // properties set just above.
        OnPropertyChanged(nameof(Q1StartedText));
        OnPropertyChanged(nameof(Q1EndedText));
        OnPropertyChanged(nameof(Q2StartedText));
        OnPropertyChanged(nameof(Q2EndedText));
        OnPropertyChanged(nameof(Q3StartedText));
        OnPropertyChanged(nameof(Q3EndedText));
        OnPropertyChanged(nameof(Q4StartedText));
        OnPropertyChanged(nameof(Q4EndedText));
    }

    /// <summary>
    /// Checks the chakka table's actual columns and adds each missing timestamp column. Running it
    /// again adds nothing, since existing columns are skipped.
    /// </summary>
    private static async Task EnsureChakkaTimestampColumnsAsync(SqliteDbContext db)
    {
        // Required for device installs where migrations may not have been applied.
        var columns = new[]
        {
            "ChakkaOneStartedAt",
            "ChakkaOneEndedAt",
            "ChakkaTwoStartedAt",
            "ChakkaTwoEndedAt",
            "ChakkaThreeStartedAt",
            "ChakkaThreeEndedAt",
            "ChakkaFourStartedAt",
            "ChakkaFourEndedAt"
        };

        var conn = db.Database.GetDbConnection();
        await conn.OpenAsync();
        try
        {
            // Matching ignores case, as SQLite treats column names case-insensitively, so a column
            // stored with different casing is not added twice.
            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            await using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "PRAGMA table_info(SqliteFederationFixtureChakkas);";
                await using var reader = await cmd.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    existing.Add(reader.GetString(1));
                }
            }

            foreach (var column in columns)
            {
                if (existing.Contains(column)) continue;

                await using var cmd = conn.CreateCommand();
                // The table name comes from nameof and the column from the fixed array, so no
                // outside input reaches this SQL. Existing rows get NULL in the new TEXT column.
                cmd.CommandText = $"ALTER TABLE {nameof(SqliteDbContext.SqliteFederationFixtureChakkas)} ADD COLUMN {column} TEXT NULL;";
                await cmd.ExecuteNonQueryAsync();
            }
        }
        finally
        {
            await conn.CloseAsync();
        }
    }

    /// <summary>
    /// Adds any missing sign-off columns to the fixtures table, following the same steps as the
    /// chakka column helper.
    /// </summary>
    private static async Task EnsureUmpireSignOffColumnsAsync(SqliteDbContext db)
    {
        var columns = new[]
        {
            "HomeUmpireSignedOff",
            "HomeUmpireSignOffTimestamp",
            "HomeUmpireSignOffName",
            "HomeUmpireSignOffRemark",
            "AwayUmpireSignedOff",
            "AwayUmpireSignOffTimestamp",
            "AwayUmpireSignOffName",
            "AwayUmpireSignOffRemark",
            "HomeCoachSignedOff",
            "HomeCoachSignOffTimestamp",
            "HomeCoachSignOffName",
            "HomeCoachSignOffRemark",
            "AwayCoachSignedOff",
            "AwayCoachSignOffTimestamp",
            "AwayCoachSignOffName",
            "AwayCoachSignOffRemark",
            "TechTableSignedOff",
            "TechTableSignOffTimestamp",
            "TechTableSignOffName",
            "TechTableSignOffRemark"
        };

        var conn = db.Database.GetDbConnection();
        await conn.OpenAsync();
        try
        {
            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            await using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "PRAGMA table_info(SqliteFederationFixtures);";
                await using var reader = await cmd.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    existing.Add(reader.GetString(1));
                }
            }

            foreach (var column in columns)
            {
                if (existing.Contains(column)) continue;

                await using var cmd = conn.CreateCommand();
                // Only the four-word names ending in "SignedOff" become flags. For example,
                // "HomeUmpireSignedOff" gets INTEGER NOT NULL DEFAULT 0, while
                // "HomeUmpireSignOffTimestamp" contains "SignOff" rather than "SignedOff" and gets
                // TEXT NULL. SQLite needs a default when adding a NOT NULL column to a table that
                // has rows.
                var type = column.Contains("SignedOff") && !column.Contains("Timestamp") && !column.Contains("Name") && !column.Contains("Remark")
                    ? "INTEGER NOT NULL DEFAULT 0"
                    : "TEXT NULL";
                cmd.CommandText = $"ALTER TABLE {nameof(SqliteDbContext.SqliteFederationFixtures)} ADD COLUMN {column} {type};";
                await cmd.ExecuteNonQueryAsync();
            }
        }
        finally
        {
            await conn.CloseAsync();
        }
    }
    
    /// <summary>
    /// Adds any missing walk-over columns to the fixtures table, grouping them by the SQL type each
    /// needs.
    /// </summary>
    private static async Task EnsureWalkOverColumnsAsync(SqliteDbContext db)
    {
        var conn = db.Database.GetDbConnection();
        await conn.OpenAsync();
        try
        {
            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            await using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "PRAGMA table_info(SqliteFederationFixtures);";
                await using var reader = await cmd.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    existing.Add(reader.GetString(1));
                }
            }

            var boolCols = new[] { "IsWalkOver" };
            var intCols  = new[] { "WalkOverWinnerAffiliateLeagueId" };
            var textCols = new[] { "WalkOverWinnerName" };

            foreach (var col in boolCols)
            {
                if (existing.Contains(col)) continue;
                await using var cmd = conn.CreateCommand();
                // The DEFAULT 0 lets SQLite add this NOT NULL column to existing rows, which then
                // read as not walked over.
                cmd.CommandText = $"ALTER TABLE {nameof(SqliteDbContext.SqliteFederationFixtures)} ADD COLUMN {col} INTEGER NOT NULL DEFAULT 0;";
                await cmd.ExecuteNonQueryAsync();
            }

            foreach (var col in intCols)
            {
                if (existing.Contains(col)) continue;
                await using var cmd = conn.CreateCommand();
                cmd.CommandText = $"ALTER TABLE {nameof(SqliteDbContext.SqliteFederationFixtures)} ADD COLUMN {col} INTEGER NULL;";
                await cmd.ExecuteNonQueryAsync();
            }

            foreach (var col in textCols)
            {
                if (existing.Contains(col)) continue;
                await using var cmd = conn.CreateCommand();
                cmd.CommandText = $"ALTER TABLE {nameof(SqliteDbContext.SqliteFederationFixtures)} ADD COLUMN {col} TEXT NULL;";
                await cmd.ExecuteNonQueryAsync();
            }
        }
        finally
        {
            await conn.CloseAsync();
        }
    }

    /// <summary>
    /// The generated StartChakkaCommand passes the chakka number as a string from the view.
    /// </summary>
    [RelayCommand]
    private async Task StartChakkaAsync(string chakkaParam)
    {
        // A parameter that is not a number is ignored silently, with no status message.
        if (!int.TryParse(chakkaParam, out var chakkaNumber)) return;
        // A FixtureId of zero or less means no fixture is loaded, so nothing is read or written.
        if (FixtureId <= 0)
        {
            StatusMessage = "Fixture not loaded yet. Please wait and try again.";
            return;
        }

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var chakka = await db.SqliteFederationFixtureChakkas
            .FirstOrDefaultAsync(c => c.FederationFixtureId == FixtureId);

        // A row created here is only tracked; it is written by the SaveChangesAsync further down,
        // or not at all if the switch returns early.
        if (chakka == null)
        {
            chakka = new SqliteFederationFixtureChakka { FederationFixtureId = FixtureId };
            db.SqliteFederationFixtureChakkas.Add(chakka);
        }

        // A chakka starts only if it is not already active and has not ended. For example,
        // starting chakka 2 after it has ended, or passing 5, falls to default and returns with
        // nothing saved and no timer started.
        switch (chakkaNumber)
        {
            case 1 when !IsChakkaOneActive && ChakkaOneEndedAt == null:
                chakka.ChakkaOneStatus = "Active";
                // The start time is local time, while the entity-update record below uses UTC.
                chakka.ChakkaOneStartedAt = DateTime.Now;
                IsChakkaOneActive = true;
                ChakkaOneStartedAt = chakka.ChakkaOneStartedAt;
                OnPropertyChanged(nameof(Q1StartedText));
                break;
            case 2 when !IsChakkaTwoActive && ChakkaTwoEndedAt == null:
                chakka.ChakkaTwoStatus = "Active";
                chakka.ChakkaTwoStartedAt = DateTime.Now;
                IsChakkaTwoActive = true;
                ChakkaTwoStartedAt = chakka.ChakkaTwoStartedAt;
                OnPropertyChanged(nameof(Q2StartedText));
                break;
            case 3 when !IsChakkaThreeActive && ChakkaThreeEndedAt == null:
                chakka.ChakkaThreeStatus = "Active";
                chakka.ChakkaThreeStartedAt = DateTime.Now;
                IsChakkaThreeActive = true;
                ChakkaThreeStartedAt = chakka.ChakkaThreeStartedAt;
                OnPropertyChanged(nameof(Q3StartedText));
                break;
            case 4 when !IsChakkaFourActive && ChakkaFourEndedAt == null:
                chakka.ChakkaFourStatus = "Active";
                chakka.ChakkaFourStartedAt = DateTime.Now;
                IsChakkaFourActive = true;
                ChakkaFourStartedAt = chakka.ChakkaFourStartedAt;
                OnPropertyChanged(nameof(Q4StartedText));
                break;
            default:
                return;
        }

        // The timer is started before the save below, so it keeps running even if the save throws.
        _activeChakkaNumber = chakkaNumber;
        StartChakkaTimer();

        SqliteFederationFixture? statusUpdatedFixture = null;
        // Only a null status or one below 3 is moved to 3, "In Progress". For example, status 2
        // becomes 3, while a fixture already at 3 or above is left alone, so later chakkas do not
        // re-mark it for sync.
        if (Fixture != null &&
            (Fixture.FixtureStatusId is null or < 3))
        {
            // The fixture is read through the same context, so its status change and the chakka
            // start are saved together.
            var fixtureEntity = await db.SqliteFederationFixtures
                .FirstOrDefaultAsync(f => f.FederationFixtureId == Fixture.FederationFixtureId);
            if (fixtureEntity != null)
            {
                fixtureEntity.FixtureStatusId = 3;
                fixtureEntity.FixtureStatus = "In Progress";
                // Marks the fixture as needing upload, so it can be synced later if the immediate
                // sync below does not happen.
                fixtureEntity.SyncRequired = true;
                Fixture = fixtureEntity; // keep in-memory reference in sync
                statusUpdatedFixture = fixtureEntity;
            }
        }

        // This single save writes both the chakka start and any fixture status change.
        await db.SaveChangesAsync();

        // The update record and the sync attempt happen only when the fixture status was changed
        // in this call.
        if (statusUpdatedFixture != null)
        {
            await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
            {
                EntityUpdated = nameof(SqliteFederationFixture),
                EntityUpdateDateTime = DateTime.UtcNow,
                IsSyncToSqlServerSuccess = false
            });

            // This reads the platform Connectivity API directly rather than the injected
            // connectivity service.
            if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                // Any sync failure is swallowed, but the saved SyncRequired flag and the update
                // record with IsSyncToSqlServerSuccess false remain in place.
                try
                {
                    await _dataSyncFacade.SyncEntitiesBulkAsync<SqliteFederationFixture>([statusUpdatedFixture]);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
