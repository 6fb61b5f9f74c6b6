using System.Collections.ObjectModel;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using CalraNex.Helpers;
using CalraNex.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Plugin.Maui.Audio;
using System.Diagnostics;

namespace CalraNex.ViewModels.TechTable;

/// <summary>
/// ViewModel backing <c>TechTableFixtureScorecardPage</c>.
/// Loads fixture, players, event types and officials from SQLite using the shared <see cref="IDbContextFactory{SqliteDbContext}"/>
/// and records the events entered at the tech table.
/// </summary>
public partial class TechTableFixtureScorecardViewModel : ObservableObject, IDisposable
{
    #region Chakka property helpers

    [RelayCommand]
    private async Task CompleteChakkaAsync(string chakkaParam)
    {
        if (!int.TryParse(chakkaParam, out int chakkaNumber))
            return;

        var db = await _dbContextFactory.CreateDbContextAsync();
        try
        {
            var chakka = await db.SqliteFederationFixtureChakkas
                .FirstOrDefaultAsync(c => c.FederationFixtureId == FixtureId);
            if (chakka is not null)
            {
                switch (chakkaNumber)
                {
                    case 1:
                        chakka.ChakkaOneStatus = null;
                        chakka.ChakkaOneEndedAt = DateTime.Now;
                        IsChakkaOneActive = false;
                        ChakkaOneEndedAt = chakka.ChakkaOneEndedAt;
                        break;
                    case 2:
                        chakka.ChakkaTwoStatus = null;
                        chakka.ChakkaTwoEndedAt = DateTime.Now;
                        IsChakkaTwoActive = false;
                        ChakkaTwoEndedAt = chakka.ChakkaTwoEndedAt;
                        break;
                    case 3:
                        chakka.ChakkaThreeStatus = null;
                        chakka.ChakkaThreeEndedAt = DateTime.Now;
                        IsChakkaThreeActive = false;
                        ChakkaThreeEndedAt = chakka.ChakkaThreeEndedAt;
                        break;
                    case 4:
                        chakka.ChakkaFourStatus = null;
                        chakka.ChakkaFourEndedAt = DateTime.Now;
                        IsChakkaFourActive = false;
                        ChakkaFourEndedAt = chakka.ChakkaFourEndedAt;
                        break;
                    default:
                        return;
                }
                await db.SaveChangesAsync();

                if (_activeChakkaNumber == chakkaNumber && EnableChakkaStopwatch)
                    StopChakkaTimerOnly();
            }
        }
        finally
        {
            await db.DisposeAsync();
        }
    }

    public void EnableNextChakka(int nextChakkaNumber)
    {
        OnPropertyChanged(nameof(IsChakkaOneEnabled));
        OnPropertyChanged(nameof(IsChakkaTwoEnabled));
        OnPropertyChanged(nameof(IsChakkaThreeEnabled));
        OnPropertyChanged(nameof(IsChakkaFourEnabled));
        OnPropertyChanged(nameof(ChakkaOneButtonColor));
        OnPropertyChanged(nameof(ChakkaTwoButtonColor));
        OnPropertyChanged(nameof(ChakkaThreeButtonColor));
        OnPropertyChanged(nameof(ChakkaFourButtonColor));
    }

    #endregion
    #region Chakka timer

    [RelayCommand]
    private void PauseResumeChakkaTimer()
    {
        if (_chakkaTimer is null)
            return;

        if (IsChakkaTimerRunning)
        {
            _chakkaTimer.Stop();
            IsChakkaTimerRunning = false;
            PauseSuspensions();
        }
        else
        {
            _chakkaTimer.Start();
            IsChakkaTimerRunning = true;
            ResumeSuspensions();
        }
    }

    [RelayCommand]
    private void ResetChakkaTimer()
    {
        if (_chakkaTimer is null)
            return;

        _chakkaTimer.Stop();
        ChakkaTimeRemaining = _chakkaDuration;
        IsChakkaTimerRunning = true;
        UpdateTimerDrawable();
        _chakkaTimer.Start();
        ResumeSuspensions();
    }

    private void StartChakkaTimer()
    {
        StopChakkaTimer(); // reset any running timer first

        ChakkaTimeRemaining = _chakkaDuration;
        IsChakkaTimerVisible = true;
        UpdateTimerDrawable();

        _chakkaTimer = Microsoft.Maui.Controls.Application.Current!.Dispatcher.CreateTimer();
        _chakkaTimer.Interval = TimeSpan.FromSeconds(1);
        _chakkaTimer.Tick += OnChakkaTimerTick;
        _chakkaTimer.Start();
        IsChakkaTimerRunning = true;
        ResumeSuspensions();
    }

    private void StopChakkaTimer()
    {
        StopChakkaTimerOnly();
        StopChakkaHooter();
    }

    /// <summary>Stops the stopwatch ticker only — does NOT stop the hooter.</summary>
    private void StopChakkaTimerOnly()
    {
        if (_chakkaTimer is not null)
        {
            _chakkaTimer.Stop();
            _chakkaTimer.Tick -= OnChakkaTimerTick;
            _chakkaTimer = null;
        }
        IsChakkaTimerRunning  = false;
        IsChakkaTimerVisible  = false;
        StopFlashing();
        UpdateTimerDrawable();
        PauseSuspensions();
    }

    private void StartFlashing()
    {
        _flashTimer = Microsoft.Maui.Controls.Application.Current!.Dispatcher.CreateTimer();
        _flashTimer.Interval = TimeSpan.FromMilliseconds(500);
        _flashTimer.Tick    += (_, _) =>
        {
            _flashState   = !_flashState;
            FlashVisible  = _flashState;
            UpdateTimerDrawable();
        };
        IsTimeUp              = true;
        TimerDrawable.IsTimeUp = true;
        UpdateTimerDrawable();
        _flashTimer.Start();
    }

    private void StopFlashing()
    {
        if (_flashTimer is not null)
        {
            _flashTimer.Stop();
            _flashTimer = null;
        }
        FlashVisible = false;
        IsTimeUp     = false;
        TimerDrawable.IsTimeUp = false;
        UpdateTimerDrawable();
    }

    private void OnChakkaTimerTick(object? sender, EventArgs e)
    {
        if (ChakkaTimeRemaining <= TimeSpan.Zero)
        {
            int completedChakka = _activeChakkaNumber;
            PlayChakkaHooter();
            StopChakkaTimerOnly();
            CompleteChakkaAsync(completedChakka.ToString());
            if (completedChakka < 4)
                BreakTimerRequested?.Invoke(this, completedChakka);
            return;
        }

        ChakkaTimeRemaining = ChakkaTimeRemaining.Subtract(TimeSpan.FromSeconds(1));
        UpdateTimerDrawable();
    }

    private void PlayChakkaHooter()
    {
        StopChakkaHooter();
        try
        {
            var stream = HooterAudioStream.Generate();
            _chakkaHooterPlayer = AudioManager.Current.CreatePlayer(stream);
            _chakkaHooterPlayer.Loop = false;
            _chakkaHooterPlayer.Play();
        }
        catch { }
    }

    private void StopChakkaHooter()
    {
        if (_chakkaHooterPlayer is null) return;
        try { _chakkaHooterPlayer.Stop(); } catch { }
        _chakkaHooterPlayer.Dispose();
        _chakkaHooterPlayer = null;
    }

    private void UpdateTimerDrawable()
    {
        TimerDrawable.TotalDuration   = _chakkaDuration;
        TimerDrawable.TimeRemaining   = ChakkaTimeRemaining;
        TimerDrawable.TimerText       = ChakkaTimerText;
        TimerDrawable.IsTimeUp        = IsTimeUp;
        TimerDrawableInvalidated?.Invoke(this, EventArgs.Empty);
    }

    #endregion
    #region Load

#if LEFT_OUT_REPEAT // an older version of LoadFixtureAsync (.7), which OnFixtureIdChanged calls; it uses members that exist nowhere
    /// <summary>
    /// Loads all reference data and the fixture itself.
    /// </summary>
    private async Task LoadAsync(int fixtureId)
    {
        IsLoading    = true;
        ErrorMessage = null;

        try
        {
            var db = await _dbContextFactory.CreateDbContextAsync();
            try
            {
                // Reference data — independent queries, run in parallel after the connection is open.
                var fixtureTask       = db.SqliteFederationFixtures.AsNoTracking()
                                            .FirstOrDefaultAsync(f => f.FederationFixtureId == fixtureId);
                var tableTask         = _tableService.GetTableFederationAsync();
                var clubsTask         = db.SqliteAffiliateMembers.AsNoTracking().ToListAsync();
                var goalTypesTask     = _goalTypeService.GetAllAsync();
                var offencesTask      = _cardOffenceService.GetAllAsync();
                var penaltyOfficialsTask = db.SqliteLookupList
                    .AsNoTracking()
                    .Where(l => l.ListType == "PenaltyOfficial")
                    .Select(l => l.ListDescription!)
                    .OrderBy(x => x)
                    .ToListAsync();
                var goalEventsTask    = db.SqliteFixtureGoalEvents.AsNoTracking()
                                           .Where(g => g.FederationFixtureId == fixtureId).ToListAsync();
                var memberDocTask     = _sqliteMemberBySeasonRepo.GetByFixtureAsync(fixtureId);
                var cardEventsTask    = db.SqliteFixtureCardEvents.AsNoTracking()
                                           .Where(c => c.FederationFixtureId == fixtureId).ToListAsync();
                var penaltyCornerTask = db.SqliteFixturePenaltyCornerEvents.AsNoTracking()
                                           .Where(pc => pc.FederationFixtureId == fixtureId).ToListAsync();
                var penaltyStrokeTask = db.SqliteFixturePenaltyStrokeEvents.AsNoTracking()
                                           .Where(ps => ps.FederationFixtureId == fixtureId).ToListAsync();
                var fixtureMembersTask = db.SqliteFixtureMembers.AsNoTracking()
                                           .Where(m => m.FederationFixtureId == fixtureId).ToListAsync();
                var umpire1AssignmentTask = db.SqliteFederationFixtureTechId
                                              .AsNoTracking()
                                              .FirstOrDefaultAsync(a => a.FederationFixtureId == fixtureId
                                                                    && a.TechIdType == "Umpire " + 1);
                var umpire2AssignmentTask = db.SqliteFederationFixtureTechId
                                              .AsNoTracking()
                                              .FirstOrDefaultAsync(a => a.FederationFixtureId == fixtureId
                                                                    && a.TechIdType == "Umpire " + 2);
                var techTableAssignmentTask = db.SqliteFederationFixtureTechId
                                                .AsNoTracking()
                                                .FirstOrDefaultAsync(a => a.FederationFixtureId == fixtureId
                                                                      && a.TechIdType == "Tech Table");
                var balkieAssignmentsTask = db.SqliteFederationFixtureTechId
                                              .AsNoTracking()
                                              .Where(a => a.FederationFixtureId == fixtureId
                                                       && a.TechIdType != null
                                                       && a.TechIdType.StartsWith("Balkie"))
                                              .OrderBy(a => a.TechIdType)
                                              .ToListAsync();

                await Task.WhenAll(
                    fixtureTask, tableTask, clubsTask, goalTypesTask, offencesTask, penaltyOfficialsTask,
                    goalEventsTask, cardEventsTask, penaltyCornerTask, penaltyStrokeTask,
                    fixtureMembersTask, memberDocTask,
                    umpire1AssignmentTask, umpire2AssignmentTask, techTableAssignmentTask, balkieAssignmentsTask);

                var table = await tableTask;
                var clubs = await clubsTask;
                var goalTypes = await goalTypesTask;
                var offences = await offencesTask;
                var penaltyOfficials = await penaltyOfficialsTask;
                var goalEvents = await goalEventsTask;
                var cardEvents = await cardEventsTask;
                var penaltyCorners = await penaltyCornerTask;
                var penaltyStrokes = await penaltyStrokeTask;
                var fixtureMembers = await fixtureMembersTask;
                var memberDoc = await memberDocTask;
                var umpire1Assignment = await umpire1AssignmentTask;
                var umpire2Assignment = await umpire2AssignmentTask;
                var techTableAssignment = await techTableAssignmentTask;
                var balkieAssignments = await balkieAssignmentsTask;

                var f = await fixtureTask
                    ?? throw new InvalidOperationException($"Fixture {fixtureId} not found in local SQLite.");

                MemberBySeasonDocument = memberDoc;
                Fixture = f;
                Table   = table;

                HomeClubName = clubs.FirstOrDefault(c => c.AffiliateMemberId == Fixture.AffiliateMemberId_Home)?.ShortCode;
                AwayClubName = clubs.FirstOrDefault(c => c.AffiliateMemberId == Fixture.AffiliateMemberId_Away)?.ShortCode;

                GoalTypes   = goalTypes;
                CardOffences = offences;
                PenaltyOfficials = penaltyOfficials;

                // Goal events are add-only from this screen.
                HomeGoalEvents.Clear();
                foreach (var entry in goalEvents
                             .Where(e => e.IsHomeTeam)
                             .Select(e => MapToGoalEventEntry(e, fixtureMembers)))
                    HomeGoalEvents.Add(entry);

                AwayGoalEvents.Clear();
                foreach (var entry in goalEvents
                             .Where(e => !e.IsHomeTeam)
                             .Select(e => MapToGoalEventEntry(e, fixtureMembers)))
                    AwayGoalEvents.Add(entry);

                // Card events are add-only from this screen.
                HomeCardEvents.Clear();
                foreach (var entry in cardEvents
                             .Where(c => c.IsHomeTeam)
                             .Select(c => MapToCardEventEntry(c, fixtureMembers)))
                    HomeCardEvents.Add(entry);

                AwayCardEvents.Clear();
                foreach (var entry in cardEvents
                             .Where(c => !c.IsHomeTeam)
                             .Select(c => MapToCardEventEntry(c, fixtureMembers)))
                    AwayCardEvents.Add(entry);

                // Penalty corner / stroke events are read-only on this screen (edits/deletes are not allowed).
                HomePenaltyCornerEvents.Clear();
                foreach (var entry in penaltyCorners
                             .Where(pc => pc.IsHomeTeam == true)
                             .Select(MapToPenaltyCornerEntry))
                    HomePenaltyCornerEvents.Add(entry);

                AwayPenaltyCornerEvents.Clear();
                foreach (var entry in penaltyCorners
                             .Where(pc => pc.IsHomeTeam == false)
                             .Select(MapToPenaltyCornerEntry))
                    AwayPenaltyCornerEvents.Add(entry);

                HomePenaltyStrokeEvents.Clear();
                foreach (var entry in penaltyStrokes.Where(ps => ps.IsHomeTeam).Select(MapToPenaltyStrokeEntry))
                    HomePenaltyStrokeEvents.Add(entry);

                AwayPenaltyStrokeEvents.Clear();
                foreach (var entry in penaltyStrokes.Where(ps => !ps.IsHomeTeam).Select(MapToPenaltyStrokeEntry))
                    AwayPenaltyStrokeEvents.Add(entry);

                DispatcherTimer.Start();

                if (umpire1Assignment != null)
                {
                    _umpire1MemberId = umpire1Assignment.MemberId;
                    _umpire1FullName = umpire1Assignment.MemberFullname;
                    _umpire1OtpVerified = await _memberOtpService.VerifyOtpAsync(
                        umpire1Assignment.MemberId!.Value, umpire1Assignment.OtpPin!);
                }

                if (umpire2Assignment != null)
                {
                    _umpire2MemberId = umpire2Assignment.MemberId;
                    _umpire2FullName = umpire2Assignment.MemberFullname;
                    _umpire2OtpVerified = await _memberOtpService.VerifyOtpAsync(
                        umpire2Assignment.MemberId!.Value, umpire2Assignment.OtpPin!);
                }

                if (techTableAssignment != null)
                {
                    _techTableMemberId = techTableAssignment.MemberId;
                    _techTableFullName = techTableAssignment.MemberFullname;
                    _techTableIdLastFour = techTableAssignment.IdNumberLastThree;
                    _techTableOtpVerified = await _memberOtpService.VerifyOtpAsync(
                        techTableAssignment.MemberId!.Value, techTableAssignment.OtpPin!);
                }

                _balkieAssignments = balkieAssignments;

                var (homeCoach, awayCoach) = _sqliteAffiliateCoachRepo.GetCoachesForFixture(Fixture);
                _homeCoachMemberId   = homeCoach?.MemberId;
                _homeCoachFullname   = homeCoach?.MemberFullname;
                _awayCoachMemberId   = awayCoach?.MemberId;
                _awayCoachFullname   = awayCoach?.MemberFullname;

                var (homeManager, awayManager) = _sqliteAffiliateManagerRepo.GetManagersForFixture(Fixture);
                _homeManagerMemberId = homeManager?.MemberId;
                _homeManagerFullname = homeManager?.MemberFullname;
                _awayManagerMemberId = awayManager?.MemberId;
                _awayManagerFullname = awayManager?.MemberFullname;

                RebuildLineups();

                // Zero out chakka bonus/champ points when any deduction has occurred,
                // then read the effective values for display.
                await _chakkaService.UpdateBonusPointsForAllActiveChakkas(fixtureId);
                var currentFixture = await _federationFixtures.GetLookupTableFederationFixtureByFixtureId(fixtureId);
                if (currentFixture != null)
                {
                    HomeBonusPoints        = currentFixture.HomeTeamBonusPoint   ?? 0;
                    AwayBonusPoints        = currentFixture.AwayTeamBonusPoint   ?? 0;
                    HomeChampPoints        = currentFixture.HomeChampionshipPoint ?? 0;
                    AwayChampPoints        = currentFixture.AwayChampionshipPoint ?? 0;
                    DisciplineBonusApplied = currentFixture.DisciplineBonusApplied ?? false;
                    _homeChampionshipPointProcessed = currentFixture.HomeTeamFirstGoal != null;
                    _awayChampionshipPointProcessed = currentFixture.AwayTeamFirstGoal != null;
                }
                DisciplineBonusEligible = !_disciplineBonusUsed && BelowThreeGoalsThreshold;
                ChampPointsEntered      = HomeChampPoints > 0 || AwayChampPoints > 0;

                InitiateNavigationItems();
                NavigateToInit();
            }
            finally
            {
                await db.DisposeAsync();
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            Debug.WriteLine($"[ScorecardVM] LoadAsync failed: {ex}");
        }
        finally
        {
            IsLoading = false;
        }
    }
#endif

    #endregion
    #region Event mappers

    private static GoalEventEntry MapToGoalEventEntry(SqliteFixtureGoalEvent e, List<SqliteFixtureMember> members) => new()
    {
        FixtureGoalEventId       = e.FixtureGoalEventId,
        IsHomeTeam = e.IsHomeTeam,
        IsIncrement = e.IsIncrement,
        SyncRequired             = e.SyncRequired ?? false,
        Member                   = members.FirstOrDefault(m => m.FixtureMemberId == e.FixtureMemberId)!,
        StoredMemberFullname     = e.MemberFullname,
        StoredMemberName         = e.MemberName,
        StoredMemberSurname      = e.MemberSurname,
        GoalTypeId       = e.GoalTypeId ?? 0,
        GoalType         = e.GoalType,
        GoalTime         = e.GoalTime,
        OfficialAwardedMemberId  = e.OfficialAwardedMemberId,
        Remark           = e.Remark ?? string.Empty
    };

    private static PenaltyCornerEntry MapToPenaltyCornerEntry(SqliteFixturePenaltyCornerEvent pc) => new()
    {
        FixturePenaltyCornerEventId = pc.FixturePenaltyCornerEventId,
        IsHomeTeam       = pc.IsHomeTeam ?? false,
        TimeText         = pc.PenaltyCornerTime is { } t ? t.ToString(@"hh\:mm") : string.Empty,
        RecordedAt       = pc.CreatedDateTime ?? default
    };

    private static PenaltyStrokeEntry MapToPenaltyStrokeEntry(SqliteFixturePenaltyStrokeEvent ps) => new()
    {
        FixturePenaltyStrokeEventId = ps.FixturePenaltyStrokeEventId,
        IsHomeTeam       = ps.IsHomeTeam,
        RecordedAt       = ps.CreatedDateTime,
        TimeText         = ps.PenaltyStrokeTime.ToString(@"hh\:mm"),
        StoredMemberFullname     = ps.MemberFullname,
        StoredMemberName         = null,
        StoredMemberSurname      = null,
        OfficialAwarded  = ps.OfficialAwarded ?? string.Empty,
        Remark           = ps.Remark ?? string.Empty
    };

    private static CardEventEntry MapToCardEventEntry(SqliteFixtureCardEvent c, List<SqliteFixtureMember> members) => new()
    {
        FixtureCardEventId = c.FixtureCardEventId,
        IsHomeTeam = c.IsHomeTeam,
        Colour     = (CardColour)c.CardColour,
        Member     = members.FirstOrDefault(m => m.FixtureMemberId == c.FixtureMemberId)!,
        Description = c.Description ?? string.Empty,
        CardTime   = c.CardTime ?? string.Empty,
        Official   = c.Official ?? string.Empty
    };

    #endregion
    #region Computed properties

    public bool HasActiveSuspensions => ActiveSuspensions.Count > 0;
    public bool HasNoHomeCardEvents       => HomeCardEvents.Count == 0;
    public bool HasNoAwayCardEvents       => AwayCardEvents.Count == 0;
    public bool HasNoHomePenaltyCorners   => HomePenaltyCornerEvents.Count == 0;
    public bool HasNoAwayPenaltyCorners   => AwayPenaltyCornerEvents.Count == 0;
    public bool HasNoHomePenaltyStrokes   => HomePenaltyStrokeEvents.Count == 0;
    public bool HasNoAwayPenaltyStrokes   => AwayPenaltyStrokeEvents.Count == 0;

    // ===== Card counts (for per-team banner) =====

    public int HomeYellowCardCount => HomeCardEvents.Count(c => c.Colour == CardColour.Yellow);
    public int HomeGreenCardCount  => HomeCardEvents.Count(c => c.Colour == CardColour.Green);
    public int HomeRedCardCount    => HomeCardEvents.Count(c => c.Colour == CardColour.Red);

    public int AwayYellowCardCount => AwayCardEvents.Count(c => c.Colour == CardColour.Yellow);
    public int AwayGreenCardCount  => AwayCardEvents.Count(c => c.Colour == CardColour.Green);
    public int AwayRedCardCount    => AwayCardEvents.Count(c => c.Colour == CardColour.Red);

    #endregion
    #region Penalty corner & stroke actions

    /// <summary>
    /// Adds a penalty-corner entry for the given team. Time defaults to the fixture scheduled time.
    /// </summary>
    public void AddPenaltyCorner(bool isHome, bool stopClock = false)
    {
        if (Fixture is null) return;

        if (stopClock && IsChakkaTimerRunning)
            PauseResumeChakkaTimer();

        var entry = new PenaltyCornerEntry
        {
            IsHomeTeam = isHome,
            TimeText   = Fixture.FixtureDateTime.TimeOfDay.ToString(@"hh\:mm"),
            RecordedAt = DateTime.UtcNow
        };

        (isHome ? HomePenaltyCornerEvents : AwayPenaltyCornerEvents).Add(entry);
        PersistPenaltyCornerAddAsync(entry);
    }

    /// <summary>
    /// Adds a penalty-stroke entry for the given team with the supplied member, awarding official and remark.
    /// </summary>
    public void AddPenaltyStroke(bool isHome, bool stopClock, SqliteFixtureMember member, string officialAwarded, string remark)
    {
        if (Fixture is null) return;

        if (stopClock && IsChakkaTimerRunning)
            PauseResumeChakkaTimer();

        var entry = new PenaltyStrokeEntry
        {
            IsHomeTeam      = isHome,
            TimeText        = Fixture.FixtureDateTime.TimeOfDay.ToString(@"hh\:mm"),
            RecordedAt      = DateTime.UtcNow,
            Member          = member,
            OfficialAwarded = officialAwarded,
            Remark          = remark
        };

        (isHome ? HomePenaltyStrokeEvents : AwayPenaltyStrokeEvents).Add(entry);
        PersistPenaltyStrokeAddAsync(entry);
    }

    #endregion
    #region Delete card event

    /// <summary>
    /// Marks the card event as deleted in SQLite and removes it from the visible list.
    /// The row is preserved for SQL Server sync.
    /// </summary>
    public async Task DeleteCardEventAsync(CardEventEntry entry)
    {
        if (entry.FixtureCardEventId == 0)
            return;

        var collection = entry.IsHomeTeam ? HomeCardEvents : AwayCardEvents;
        collection.Remove(entry);

        try
        {
            await _sqliteCardEventService.MarkAsDeletedAsync(entry.FixtureCardEventId);
            await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
            {
                EntityUpdated             = "FixtureCardEvents",
                EntityUpdateDateTime      = DateTime.UtcNow,
                IsSyncToSqlServerSuccess  = false
            });
            if (_connectivityService.IsOnline)
                _dataSyncUpService.SyncUpAllPendingAsync();
        }
        catch (Exception)
        {
            collection.Add(entry); // restore so the UI stays consistent with SQLite
        }
    }

    #endregion
    #region Coach / Manager OTP verification

    /// <summary>Verifies the home side OTP. Tries approved coaches first, then approved managers. Returns the member's full name when found, otherwise null.</summary>
    public async Task<string?> VerifyHomeCoachOtpAsync(string pin)
    {
        if (_homeCoachMemberId is int homeCoachId)
        {
            if (await _memberOtpService.VerifyOtpAsync(homeCoachId, pin))
                return await GetMemberFullNameAsync(homeCoachId) ?? _homeCoachFullname ?? "Home Coach";
            if (await VerifyIdNumberFallbackAsync(homeCoachId, pin))
                return await GetMemberFullNameAsync(homeCoachId) ?? _homeCoachFullname ?? "Home Coach";
        }
        if (_homeManagerMemberId is int homeManagerId)
        {
            if (await _memberOtpService.VerifyOtpAsync(homeManagerId, pin))
                return await GetMemberFullNameAsync(homeManagerId) ?? _homeManagerFullname ?? "Home Manager";
            if (await VerifyIdNumberFallbackAsync(homeManagerId, pin))
                return await GetMemberFullNameAsync(homeManagerId) ?? _homeManagerFullname ?? "Home Manager";
        }
        return null;
    }

    /// <summary>Verifies the away side OTP. Tries approved coaches first, then approved managers. Returns the member's full name when found, otherwise null.</summary>
    public async Task<string?> VerifyAwayCoachOtpAsync(string pin)
    {
        if (_awayCoachMemberId is int awayCoachId)
        {
            if (await _memberOtpService.VerifyOtpAsync(awayCoachId, pin))
                return await GetMemberFullNameAsync(awayCoachId) ?? _awayCoachFullname ?? "Away Coach";
            if (await VerifyIdNumberFallbackAsync(awayCoachId, pin))
                return await GetMemberFullNameAsync(awayCoachId) ?? _awayCoachFullname ?? "Away Coach";
        }
        if (_awayManagerMemberId is int awayManagerId)
        {
            if (await _memberOtpService.VerifyOtpAsync(awayManagerId, pin))
                return await GetMemberFullNameAsync(awayManagerId) ?? _awayManagerFullname ?? "Away Manager";
            if (await VerifyIdNumberFallbackAsync(awayManagerId, pin))
                return await GetMemberFullNameAsync(awayManagerId) ?? _awayManagerFullname ?? "Away Manager";
        }
        return null;
    }

    /// <summary>
    /// Verifies the Umpire 1 OTP. Returns the member's full name when found, otherwise null.
    /// Returns null immediately if no umpire assignment was supplied at page load.
    /// </summary>
    public async Task<string?> VerifyUmpire1OtpAsync(string pin)
    {
        if (_umpire1MemberId is not int memberId) return null;
        var otpResult = await _memberOtpService.VerifyOtpAsync(memberId, pin);
        if (otpResult)
            return await GetMemberFullNameAsync(memberId) ?? _umpire1FullName ?? "Umpire 1";
        if (await VerifyIdNumberFallbackAsync(memberId, pin))
            return await GetMemberFullNameAsync(memberId) ?? _umpire1FullName ?? "Umpire 1";
        return null;
    }

    /// <summary>
    /// Verifies the Umpire 2 OTP. Returns the member's full name when found, otherwise null.
    /// Returns null immediately if no umpire assignment was supplied at page load.
    /// </summary>
    public async Task<string?> VerifyUmpire2OtpAsync(string pin)
    {
        if (_umpire2MemberId is not int memberId) return null;
        var otpResult = await _memberOtpService.VerifyOtpAsync(memberId, pin);
        if (otpResult)
            return await GetMemberFullNameAsync(memberId) ?? _umpire2FullName ?? "Umpire 2";
        if (await VerifyIdNumberFallbackAsync(memberId, pin))
            return await GetMemberFullNameAsync(memberId) ?? _umpire2FullName ?? "Umpire 2";
        return null;
    }

    /// <summary>Verifies the TechTable OTP. Returns the member's full name when found, otherwise null.</summary>
    public async Task<string?> VerifyTechTableOtpAsync(string pin)
    {
        if (_techTableMemberId is not int memberId) return null;
        var fullName = await GetMemberFullNameAsync(memberId) ?? "Tech Table Official";

        var otpRecord = await _memberOtpService.GetByMemberIdAsync(memberId);
        if (otpRecord is null)
            return !string.IsNullOrWhiteSpace(_techTableIdLastFour) && pin == _techTableIdLastFour
                ? fullName : null;

        return await _memberOtpService.VerifyOtpAsync(memberId, pin) ? fullName : null;
    }

    private async Task<bool> VerifyIdNumberFallbackAsync(int memberId, string pin)
    {
        try
        {
            var db = await _dbContextFactory.CreateDbContextAsync();
            try
            {
                var member = await db.SqliteAllCurrentSeasonMembers
                    .AsNoTracking()
                    .FirstOrDefaultAsync(m => m.MemberId == memberId);
                if (member is null) return false;
                var idNumber = member.IdNumber;
                if (idNumber is not null && idNumber.Length >= 4)
                    return pin == idNumber[^4..];
            }
            finally
            {
                await db.DisposeAsync();
            }
        }
        catch (Exception) { }
        return false;
    }

    private async Task<string?> GetMemberFullNameAsync(int memberId)
    {
        try
        {
            var db = await _dbContextFactory.CreateDbContextAsync();
            try
            {
                var member = await db.SqliteAllCurrentSeasonMembers
                    .AsNoTracking()
                    .FirstOrDefaultAsync(m => m.MemberId == memberId);
                return member is not null ? $"{member.Name} {member.Surname}".Trim() : null;
            }
            finally
            {
                await db.DisposeAsync();
            }
        }
        catch (Exception) { }
        return null;
    }

    #endregion
    #region Card event helpers

    /// <summary>
    /// Adds an already-populated CardEventEntry to the appropriate collection, persists it and,
    /// when the offence carries a suspension, registers it as an active suspension.
    /// </summary>
    public void ApplyCardEvent(CardEventEntry entry, bool isHome)
    {
        entry.IsHomeTeam = isHome;

        if (isHome)
        {
            HomeCardEvents.Add(entry);
            OnPropertyChanged(nameof(HomeYellowCardCount));
            OnPropertyChanged(nameof(HomeGreenCardCount));
            OnPropertyChanged(nameof(HomeRedCardCount));
        }
        else
        {
            AwayCardEvents.Add(entry);
            OnPropertyChanged(nameof(AwayYellowCardCount));
            OnPropertyChanged(nameof(AwayGreenCardCount));
            OnPropertyChanged(nameof(AwayRedCardCount));
        }

        _ = PersistCardEventAsync(entry);

        var timer = SuspensionTimer.TryCreate(entry, !IsChakkaTimerRunning);
        if (timer is not null)
        {
            timer.Expired += OnSuspensionExpired;
            ActiveSuspensions.Add(timer);
            OnPropertyChanged(nameof(HasActiveSuspensions));
        }
    }

    // ===== Card event SQLite persistence =====

    private async Task PersistCardEventAsync(CardEventEntry entry)
    {
        if (Fixture is null) return;
        try
        {
            var record = new SqliteFixtureCardEvent
            {
                FederationFixtureId   = Fixture.FederationFixtureId,
                CalendarSeasonId      = Fixture.CalendarSeasonId,
                AffiliateLeagueId_Home = Fixture.AffiliateLeagueId_Home,
                AffiliateLeagueId_Away = Fixture.AffiliateLeagueId_Away,
                IsHomeTeam            = entry.IsHomeTeam,
                IsIncrement           = true,
                FixtureMemberId       = entry.Member?.FixtureMemberId ?? 0,
                MemberId              = entry.Member?.MemberId ?? 0,
                MemberName            = entry.Member?.Name,
                MemberSurname         = entry.Member?.Surname,
                MemberFullname        = entry.Member?.MemberFullname,
                CardColour            = (int)entry.Colour,
                CardOffenceId         = entry.CardOffenceId,
                Description           = entry.Description,
                CardTime              = entry.CardTime,
                Official              = entry.Official,
                CreatedDateTime       = DateTime.UtcNow,
                SyncRequired          = true
            };
            await _sqliteCardEventService.AddAsync(record);
            entry.FixtureCardEventId = record.FixtureCardEventId;
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[ScorecardVM] PersistCardEventAsync failed: {ex}");
            (entry.IsHomeTeam ? HomeCardEvents : AwayCardEvents).Remove(entry); // restore so the UI stays consistent with SQLite
            OnPropertyChanged(entry.IsHomeTeam ? nameof(HomeYellowCardCount) : nameof(AwayYellowCardCount));
            OnPropertyChanged(entry.IsHomeTeam ? nameof(HomeGreenCardCount) : nameof(AwayGreenCardCount));
            OnPropertyChanged(entry.IsHomeTeam ? nameof(HomeRedCardCount) : nameof(AwayRedCardCount));
        }
    }

    #endregion

    #region Goal events

    /// <summary>
    /// Adds an already-populated GoalEventEntry to the appropriate collection and
    /// persists it to SQLite. Call this from the UI after the user confirms the
    /// Add Goal Event sheet.
    /// </summary>
    public async Task ApplyGoalEventAsync(GoalEventEntry entry, bool isHome, bool isIncrement)
    {
        entry.IsHomeTeam = isHome;
        entry.IsIncrement = isIncrement;

        var collection = isHome ? HomeGoalEvents : AwayGoalEvents;
        collection.Add(entry);

        var success = await PersistGoalEventAsync(entry);
        if (!success)
            collection.Remove(entry); // restore so ObservableCollection stays consistent with SQLite
    }

    #endregion
}
