/*
 * Saves scorecard events (goals, penalty corners, penalty strokes) to local SQLite, logs a
 * pending-change record per write, and, for most writes, starts a background sync-up when the
 * device is online. It also turns five sign-off entries into completion state, with a looser
 * three-group rule under a walkover. Sign-offs and walkover status are written onto the stored
 * fixture row and sent up at once. The finished scorecard is rendered as a PDF for email, sharing
 * or printing. Shared state is the Fixture row, the event and suspension collections, and the
 * connectivity subscription, which Dispose releases.
 */
using System.Linq;
using System.Text.Json;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using CalraNex.Models;
using CalraNex.Services;
using CalraNex.Services.Interfaces;
using CalraNex.Services.Sync;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;



namespace CalraNex.ViewModels.TechTable;

public partial class TechTableFixtureScorecardViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Persist goal event to SQLite.
    /// </summary>
    private async Task<bool> PersistGoalEventAsync(GoalEventEntry entry)
    {
        // Without a loaded fixture there is no FederationFixtureId to key the row, so nothing is
        // written and false tells the caller the event was not kept.
        if (Fixture is null) return false;
        try
        {
            // ✅ Use GoalEventEntry.IsHomeTeam directly
            SqliteFixtureGoalEvent goalEvent = new()
            {
                FederationFixtureId = Fixture.FederationFixtureId,
                FixtureMemberId     = entry.Member?.FixtureMemberId ?? 0,
                MemberId            = entry.Member?.MemberId,
                MemberFullname      = entry.Member?.MemberFullname,
                MemberName          = entry.Member?.Name,
                MemberSurname       = entry.Member?.Surname,
                AffiliateLeagueV1Id = entry.Member?.AffiliateLeagueV1Id ?? 0,
                AffiliateMemberV1Id = entry.Member?.AffiliateMemberV1Id ?? 0,
                CalendarSeasonId    = Fixture.CalendarSeasonId,
                IsHomeTeam          = entry.IsHomeTeam,
                IsIncrement         = entry.IsIncrement,
                GoalTypeId          = entry.GoalTypeId,
                GoalType            = entry.GoalType,
                GoalTime            = entry.GoalTime,  // ✅ TimeSpan — no conversion needed
                OfficialAwardedMemberId = entry.OfficialAwardedMemberId,
                Remark              = entry.Remark,
                RecordedAt          = DateTime.UtcNow,
                SyncRequired        = true,
                Action              = "Add"
            };

            // The generated key is read from goalEvent right after this call, so the insert must
            // fill it in on the same object.
            await _sqliteFixtureGoalEventService.AddAsync(goalEvent);

            // ✅ Write generated ID back into entry
            entry.FixtureGoalEventId = goalEvent.FixtureGoalEventId;
            // The entry mirrors the row's pending-sync flag so the in-memory list matches what is
            // stored.
            entry.SyncRequired       = true;

            // One log row per change, with IsSyncToSqlServerSuccess false, marks the table as
            // having pending uploads. Every write in this file adds one in the same way.
            await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
            {
                EntityUpdated             = "SqliteFixtureGoalEvents",
                EntityUpdateDateTime      = DateTime.UtcNow,
                IsSyncToSqlServerSuccess  = false
            });

            // When offline, the row keeps SyncRequired true and is pushed later by
            // OnConnectivityChanged when the device reconnects.
            if (_connectivityService.IsOnline)
            {
                // The sync task is discarded, so the caller does not wait for it and its errors
                // are not observed here.
                _ = _dataSyncUpService.SyncUpAllPendingAsync();
            }

            // True means the insert and the log write both finished; starting the sync does not
            // affect the result.
            return true;
        }
        catch (Exception ex)
        {
            // Any exception in the insert or the log write ends here and returns false without
            // rethrowing.
            return false;
        }
    }

    public async Task DeleteGoalEventAsync(GoalEventEntry entry)
    {
        // An ID of 0 means the entry never got a generated key. It returns before touching the
        // collection, so the entry stays in the list.
        if (entry.FixtureGoalEventId == 0)
            return; // not yet saved — nothing to delete

        // Remove from the in-memory collection
        var collection = entry.IsHomeTeam ? HomeGoalEvents : AwayGoalEvents;
        // The entry is removed first so the UI updates at once. If storage fails, the catch adds
        // it back at the end of the list, not at its old position.
        collection.Remove(entry);

        try
        {
            // The stored row is handed to MarkAsDeletedAsync by its ID, and the change is then
            // logged and synced like an insert.
            await _sqliteFixtureGoalEventService.MarkAsDeletedAsync(entry.FixtureGoalEventId);

            await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
            {
                EntityUpdated            = "SqliteFixtureGoalEvents",
                EntityUpdateDateTime     = DateTime.UtcNow,
                IsSyncToSqlServerSuccess = false
            });

            if (_connectivityService.IsOnline)
            {
                _ = _dataSyncUpService.SyncUpAllPendingAsync();
            }
        }
        catch (Exception ex)
        {
            // Re-insert on failure so the UI stays consistent
            collection.Add(entry);
        }
    }

    /// <summary>
    /// Persist a new Penalty Corner event and stamp back its generated ID
    /// so a later un-select can delete the exact row.
    /// </summary>
    private async Task PersistPenaltyCornerAddAsync(PenaltyCornerEntry entry)
    {
        // With no fixture it returns silently, since this method reports no result.
        if (Fixture is null) return;

        try
        {
            // AffiliateLeagueV1Id takes the league of the side that won the corner: home when
            // IsHomeTeam is true, otherwise away. Both league ids are stored as well.
            var record = new SqliteFixturePenaltyCornerEvent
            {
                FederationFixtureId     = Fixture.FederationFixtureId,
                CalendarSeasonId        = Fixture.CalendarSeasonId,
                AffiliateLeagueV1Id     = entry.IsHomeTeam
                    ? Fixture.AffiliateLeagueId_Home
                    : Fixture.AffiliateLeagueId_Away,
                AffiliateLeagueId_Home  = Fixture.AffiliateLeagueId_Home,
                AffiliateLeagueId_Away  = Fixture.AffiliateLeagueId_Away,
                IsHomeTeam              = entry.IsHomeTeam,
                PenaltyCornerTime       = DateTime.UtcNow.TimeOfDay,
                CreatedDateTime         = DateTime.UtcNow,
                SyncRequired            = true
            };

            // PenaltyCornerTime is the current UTC time of day at insert, not a value taken from
            // the entry.
            await _sqlitePenaltyCornerService.AddAsync(record);

            // Stamp back the generated ID so a later un-select can delete this exact row.
            entry.FixturePenaltyCornerEventId = record.FixturePenaltyCornerEventId;

            // The change is logged under the tag "FixturePenaltyCornerEvents"; the sync side
            // groups pending work by this string.
            await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
            {
                EntityUpdated            = "FixturePenaltyCornerEvents",
                EntityUpdateDateTime     = DateTime.UtcNow,
                IsSyncToSqlServerSuccess = false
            });

            // Same online check as for goals; offline rows wait for the reconnect handler.
            if (_connectivityService.IsOnline)
            {
                _ = _dataSyncUpService.SyncUpAllPendingAsync();
            }
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Persist a new Penalty Stroke event. Member info is optional, so this
    /// persists whatever is in the entry — Member may be null.
    /// Returns true when the insert succeeded.
    /// </summary>
    private async Task<bool> PersistPenaltyStrokeAddAsync(PenaltyStrokeEntry entry)
    {
        // Without a fixture it returns false so the caller can tell the stroke was not saved.
        if (Fixture is null) return false;

        try
        {
            // PenaltyStrokeTime comes from TimeSpan.Parse on TimeText, which reads "12:30" as 12
            // hours 30 minutes. Text that does not parse throws, lands in the catch, and returns
            // false with nothing written. MemberFullname prefers the member's own full name, else
            // joins Name and Surname and trims, so Name "Sam" with a null Surname gives "Sam", and
            // two blanks give an empty string rather than null.
            var record = new SqliteFixturePenaltyStrokeEvent
            {
                FederationFixtureId     = Fixture.FederationFixtureId,
                CalendarSeasonId        = Fixture.CalendarSeasonId,
                AffiliateLeagueV1Id     = entry.IsHomeTeam
                    ? Fixture.AffiliateLeagueId_Home
                    : Fixture.AffiliateLeagueId_Away,
                AffiliateLeagueId_Home  = Fixture.AffiliateLeagueId_Home,
                AffiliateLeagueId_Away  = Fixture.AffiliateLeagueId_Away,
                IsHomeTeam              = entry.IsHomeTeam,
                PenaltyStrokeTime       = TimeSpan.Parse(entry.TimeText),
                CreatedDateTime         = DateTime.UtcNow,
                SyncRequired            = true,
                MemberId                = entry.Member?.MemberId,
                MemberFullname          = entry.Member is null ? null :
                    (!string.IsNullOrWhiteSpace(entry.Member.MemberFullname)
                        ? entry.Member.MemberFullname
                        : $"{entry.Member.Name} {entry.Member.Surname}".Trim()),
                OfficialAwarded         = entry.OfficialAwarded,
                Remark                  = entry.Remark,
                Action                  = "Add",
            };

            // As with goals, the generated key is read back from record after this insert.
            await _sqlitePenaltyStrokeService.AddAsync(record);

            // Stamp back the generated ID so a later un-select can delete this exact row
            entry.FixturePenaltyStrokeEventId = record.FixturePenaltyStrokeEventId;

            // The stroke change is logged under "SqliteFixturePenaltyStrokeEvent".
            await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
            {
                EntityUpdated            = "SqliteFixturePenaltyStrokeEvent",
                EntityUpdateDateTime     = DateTime.UtcNow,
                IsSyncToSqlServerSuccess = false
            });

            // No sync-up is started on this path. The row waits for the next SyncUpAllPendingAsync
            // call from another write or a reconnect.
            return true;
        }
        catch (Exception ex)
        {
            // Any failure, including a TimeText that does not parse, returns false.
            return false;
        }
    }

    /// <summary>
    /// Mark a Penalty Stroke event as deleted.
    /// </summary>
    internal async Task DeletePenaltyStrokeAsync(PenaltyStrokeEntry entry)
    {
        // Unlike the goal delete, this also needs a loaded fixture; in either case the entry stays
        // in its list.
        if (entry.FixturePenaltyStrokeEventId == 0 || Fixture is null)
            return; // not yet saved — nothing to delete

        // Remove from the in-memory collection
        var collection = entry.IsHomeTeam ? HomePenaltyStrokeEvents : AwayPenaltyStrokeEvents;
        // The entry is removed before storage is touched; the catch adds it back at the end if
        // anything fails.
        collection.Remove(entry);

        try
        {
            // The stroke row is handed to MarkAsDeletedAsync by its ID, then the change is logged
            // for sync.
            await _sqlitePenaltyStrokeService.MarkAsDeletedAsync(entry.FixturePenaltyStrokeEventId);

            await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
            {
                EntityUpdated            = "SqliteFixturePenaltyStrokeEvent",
                EntityUpdateDateTime     = DateTime.UtcNow,
                IsSyncToSqlServerSuccess = false
            });

            // The sync is started without awaiting, only when online.
            if (_connectivityService.IsOnline)
                _ = _dataSyncUpService.SyncUpAllPendingAsync();
        }
        catch
        {
            // Re-insert on failure so the UI stays consistent
            collection.Add(entry);
        }
    }

    // On reconnect, push all pending local changes up.
    private void OnConnectivityChanged(object? sender, bool isOnline)
    {
        // Only the change to online does anything; going offline leaves pending rows flagged for
        // later.
        if (!isOnline)
            return;

        // Pushes every pending local change, including rows written while offline.
        _ = _dataSyncUpService.SyncUpAllPendingAsync();
    }

    private void OnSuspensionExpired(object? sender, EventArgs e)
    {
        // Only SuspensionTimer senders are handled; any other sender is ignored.
        if (sender is not SuspensionTimer expired) return;

        // The handler is detached before the timer is disposed, so the disposed timer no longer
        // calls back into this view model.
        expired.Expired -= OnSuspensionExpired;
        // Removal and notification are posted to the main thread, since this handler runs on
        // whatever thread raised Expired and the collection feeds the UI.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            ActiveSuspensions.Remove(expired);
            expired.Dispose();
            // HasActiveSuspensions is derived from the collection, so it is announced by hand
            // after the removal.
            OnPropertyChanged(nameof(HasActiveSuspensions));
        });
    }

    /// <summary>
    /// Pauses every active suspension timer together so they stay in step with each other.
    /// </summary>
    private void PauseSuspensions()
    {
        foreach (var timer in ActiveSuspensions)
            timer.Pause();
    }

    /// <summary>
    /// Resumes every active timer together, the counterpart of PauseSuspensions.
    /// </summary>
    private void ResumeSuspensions()
    {
        foreach (var timer in ActiveSuspensions)
            timer.Resume();
    }

    /// <summary>
    /// Teardown: unsubscribe from connectivity so no sync starts after the view closes, stop the
    /// hooter, then detach and dispose each timer.
    /// </summary>
    public void Dispose()
    {
        _connectivityService.ConnectivityChanged -= OnConnectivityChanged;

        // Stops the hooter before the timers are torn down.
        StopChakkaHooter();
        // Timers are detached and disposed inside the loop, and the list is cleared only
        // afterwards, because a collection cannot be changed while a foreach walks it.
        foreach (var timer in ActiveSuspensions)
        {
            timer.Expired -= OnSuspensionExpired;
            timer.Dispose();
        }
        ActiveSuspensions.Clear();
    }

    // ---- Computed properties for sign-off state (strongly typed — no reflection) ----

    public bool AllSignedOff =>
        Umpire1SignOff.HasSigned &&
        Umpire2SignOff.HasSigned &&
        HomeCoachSignOff.HasSigned &&
        AwayCoachSignOff.HasSigned &&
        TechTableSignOff.HasSigned;

    /// <summary>
    /// Counts signed entries from 0 to 5. For example, both umpires plus the home coach give 3,
    /// shown as "3/5 Signed".
    /// </summary>
    public int SignedOffCount =>
        (Umpire1SignOff.HasSigned ? 1 : 0) +
        (Umpire2SignOff.HasSigned ? 1 : 0) +
        (HomeCoachSignOff.HasSigned ? 1 : 0) +
        (AwayCoachSignOff.HasSigned ? 1 : 0) +
        (TechTableSignOff.HasSigned ? 1 : 0);

    /// <summary>
    /// Under a walkover the count is over three groups (umpires, coaches, tech table) instead of
    /// five people.
    /// </summary>
    public string SignedOffCountText => IsWalkOver
        ? $"{WalkOverSignedOffCount}/3 Signed"
        : $"{SignedOffCount}/5 Signed";

    /// <summary>
    /// Green once the completion rule for the current mode holds, orange otherwise.
    /// </summary>
    public Color SignOffBadgeColor =>
        (IsWalkOver ? WalkOverAllSignedOff : AllSignedOff)
        ? Color.FromArgb("#16A34A")  // Green
        : Color.FromArgb("#F59E0B"); // Orange/Warning

    /// <summary>
    /// Inverse of IsSignedOff, exposed for bindings.
    /// </summary>
    public bool IsNotSignedOff => !IsSignedOff;
    /// <summary>
    /// Inverse of IsWalkOver, exposed for bindings.
    /// </summary>
    public bool IsNotWalkOver => !IsWalkOver;

    /// <summary>True when the scorecard can be edited — both SignOffs and WalkOver are off.</summary>
    public bool IsEditingAllowed => !IsSignedOff && !IsWalkOver;

    // ---- Walkover computed properties ----

    public bool WalkOverAllSignedOff
    {
        get
        {
            // One of the two umpires is enough for a walkover. For example, Umpire2, HomeCoach and
            // TechTable signed gives true and a count of 3.
            bool umpireSigned = Umpire1SignOff.HasSigned || Umpire2SignOff.HasSigned;
            // Either coach counts for the coach group.
            bool coachSigned = HomeCoachSignOff.HasSigned || AwayCoachSignOff.HasSigned;
            // The tech table sign-off is always required, in both modes.
            return umpireSigned && coachSigned && TechTableSignOff.HasSigned;
        }
    }

    public int WalkOverSignedOffCount
    {
        get
        {
            // Each group adds at most 1, so the count runs from 0 to 3 no matter how many members
            // of a pair have signed.
            int count = 0;
            if (Umpire1SignOff.HasSigned || Umpire2SignOff.HasSigned) count++;
            if (HomeCoachSignOff.HasSigned || AwayCoachSignOff.HasSigned) count++;
            if (TechTableSignOff.HasSigned) count++;
            return count;
        }
    }

    /// <summary>
    /// Index 0 means the home side; any other value means away. The result is null when no fixture
    /// is loaded.
    /// </summary>
    public string? WalkOverWinnerName => WalkOverWinnerIndex == 0
        ? Fixture?.HomeAffiliateName : Fixture?.AwayAffiliateName;

    /// <summary>
    /// Uses the same index rule as WalkOverWinnerName, so the stored winner name and league id
    /// always name the same side.
    /// </summary>
    public int? WalkOverWinnerLeagueId => WalkOverWinnerIndex == 0
        ? Fixture?.AffiliateLeagueId_Home : Fixture?.AffiliateLeagueId_Away;

    /// <summary>
    /// Apply a confirmed sign-off and persist to SQLite then trigger sync-up.
    /// </summary>
    public async Task ApplySignOff(SignOffEntry signOffEntry, SignOffResult result)
    {
        // The entry is updated in memory before anything is saved. SignedAt uses local time, while
        // the event rows above use UTC.
        signOffEntry.HasSigned = true;
        signOffEntry.SignatoryName = result.Name;
        signOffEntry.Remarks = result.Remarks;
        signOffEntry.SignedAt = DateTime.Now;

        // Computed properties raise no change notice of their own, so each one that depends on
        // HasSigned is announced after the entry changes.
        OnPropertyChanged(nameof(AllSignedOff));
        OnPropertyChanged(nameof(SignedOffCount));
        OnPropertyChanged(nameof(SignedOffCountText));
        OnPropertyChanged(nameof(SignOffBadgeColor));
        OnPropertyChanged(nameof(WalkOverAllSignedOff));
        OnPropertyChanged(nameof(WalkOverSignedOffCount));

        // IsSignedOff is set once either completion rule holds and is never cleared here.
        if (AllSignedOff || (IsWalkOver && WalkOverAllSignedOff))
        {
            IsSignedOff = true;
        }

        // Saving runs after the UI state changes. If it fails, the entry stays signed in memory
        // and StatusMessage shows the error.
        await PersistSignOffAsync(signOffEntry);
    }

    private async Task PersistSignOffAsync(SignOffEntry signOffEntry)
    {
        // Nothing can be mapped to a stored row without a loaded fixture.
        if (Fixture is null) return;

        try
        {
            // A fresh context comes from the factory for each save and is disposed when the method
            // ends, so the row is tracked only within this call.
            await using var db = await _dbContextFactory.CreateDbContextAsync();

            // The row is reloaded by FederationFixtureId so that the changes below are tracked and
            // saved.
            var fixture = await db.SqliteFederationFixtures
                .FirstOrDefaultAsync(f => f.FederationFixtureId == Fixture.FederationFixtureId);

            if (fixture is null)
            {
                // If the row is missing, nothing is saved and no message is shown.
                return;
            }
            else
            {
                // ✅ Map SignOffEntry → DB columns
                if (signOffEntry == Umpire1SignOff)
                {
                    // Entries are matched by reference: Umpire1 fills the HomeUmpire columns and
                    // Umpire2 the AwayUmpire columns. An entry that is none of the five changes
                    // only the status and sync fields.
                    fixture.HomeUmpireSignedOff = true;
                    fixture.HomeUmpireSignOffTimestamp = signOffEntry.SignedAt;
                    fixture.HomeUmpireSignOffName = signOffEntry.SignatoryName;
                    fixture.HomeUmpireSignOffRemark = signOffEntry.Remarks;
                }
                else if (signOffEntry == Umpire2SignOff)
                {
                    fixture.AwayUmpireSignedOff = true;
                    fixture.AwayUmpireSignOffTimestamp = signOffEntry.SignedAt;
                    fixture.AwayUmpireSignOffName = signOffEntry.SignatoryName;
                    fixture.AwayUmpireSignOffRemark = signOffEntry.Remarks;
                }
                else if (signOffEntry == HomeCoachSignOff)
                {
                    fixture.HomeCoachSignedOff = true;
                    fixture.HomeCoachSignOffTimestamp = signOffEntry.SignedAt;
                    fixture.HomeCoachSignOffName = signOffEntry.SignatoryName;
                    fixture.HomeCoachSignOffRemark = signOffEntry.Remarks;
                }
                else if (signOffEntry == AwayCoachSignOff)
                {
                    fixture.AwayCoachSignedOff = true;
                    fixture.AwayCoachSignOffTimestamp = signOffEntry.SignedAt;
                    fixture.AwayCoachSignOffName = signOffEntry.SignatoryName;
                    fixture.AwayCoachSignOffRemark = signOffEntry.Remarks;
                }
                else if (signOffEntry == TechTableSignOff)
                {
                    fixture.TechTableSignedOff = true;
                    fixture.TechTableSignOffTimestamp = signOffEntry.SignedAt;
                    fixture.TechTableSignOffName = signOffEntry.SignatoryName;
                    fixture.TechTableSignOffRemark = signOffEntry.Remarks;

                    // ✅ Save tech table member ID if known
                    if (_techTableMemberId.HasValue)
                    {
                        // The member ID is written only when known; otherwise the stored value is
                        // left as it is.
                        fixture.TechTableMemberId = _techTableMemberId.Value;
                    }
                }

                // ✅ Persist WalkOver properties on the fixture
                if (IsWalkOver && WalkOverAllSignedOff)
                {
                    // The walkover branch is checked first, so a completed walkover gets id 5 and
                    // the "WalkOver" text even if all five have also signed.
                    fixture.FixtureStatusId = 5;
                    fixture.FixtureStatus = "WalkOver";
                    fixture.IsWalkOver = true;
                    fixture.WalkOverWinnerAffiliateLeagueId = WalkOverWinnerLeagueId;
                    fixture.WalkOverWinnerName = WalkOverWinnerName;
                }
                else if (AllSignedOff)
                {
                    // Normal completion sets only the id; the FixtureStatus text is not changed on
                    // this branch.
                    fixture.FixtureStatusId = 4;
                }

                // Flags the row as changed for the sync side.
                fixture.SyncRequired = true;

                // The sign-off and status fields are saved in a single write.
                await db.SaveChangesAsync();

                // Fixture is replaced with the saved entity, so later reads see the new columns.
                Fixture = fixture;

                // The fixture change is logged as pending before the direct sync is tried.
                await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
                {
                    EntityUpdated            = "SqliteFederationFixture",
                    EntityUpdateDateTime     = DateTime.UtcNow,
                    IsSyncToSqlServerSuccess = false
                });

                // The row is sent straight through the sync facade rather than the queued sync-up.
                // Log entries of this type are marked synced only when that succeeds; otherwise
                // they stay pending.
                var result = await _dataSyncFacade.SyncEntityAsync(fixture);
                if (result.Success)
                    await _sqliteEntityUpdateService.MarkAsSyncedByEntityTypeAsync("SqliteFederationFixture");
            }
        }
        catch (Exception ex)
        {
            // Storage or sync errors reach the user through StatusMessage.
            StatusMessage = $"Error saving sign-off: {ex.Message}";
        }
    }

    // ---- Walkover Commands ----

    [RelayCommand]
    private async Task DeclareWalkOverAsync()
    {
        // Nothing is declared without a loaded fixture.
        if (Fixture is null)
            return;

        try
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync();

            var fixture = await db.SqliteFederationFixtures
                .FirstOrDefaultAsync(f => f.FederationFixtureId == Fixture.FederationFixtureId);

            // If the stored row is missing, nothing changes, including IsWalkOver in memory.
            if (fixture is not null)
            {
                // FixtureStatusId is not changed here; it is set only when the walkover sign-offs
                // are complete in PersistSignOffAsync.
                fixture.IsWalkOver = true;
                // The winner is taken from WalkOverWinnerIndex as it is at the moment of
                // declaring.
                fixture.WalkOverWinnerAffiliateLeagueId = WalkOverWinnerLeagueId;
                fixture.WalkOverWinnerName              = WalkOverWinnerName;

                await db.SaveChangesAsync();
                // Memory is updated only after the save succeeds, so the view and the stored row
                // agree.
                Fixture      = fixture;
                IsWalkOver   = true;

                // These derived values depend on IsWalkOver or the winner, so they are announced
                // by hand.
                OnPropertyChanged(nameof(WalkOverWinnerName));
                OnPropertyChanged(nameof(SignedOffCountText));
                OnPropertyChanged(nameof(SignOffBadgeColor));

                // The change is logged as pending, but no sync is started from this command.
                await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
                {
                    EntityUpdated            = "SqliteFederationFixture",
                    EntityUpdateDateTime     = DateTime.UtcNow,
                    IsSyncToSqlServerSuccess = false
                });
            }
        }
        catch (Exception ex)
        {
            // Errors from the lookup, the save or the log write are shown in StatusMessage.
            StatusMessage = $"Error declaring walkover: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task CancelWalkOverAsync()
    {
        // A walkover cannot be cancelled once the scorecard is signed off.
        if (IsSignedOff || Fixture is null)
            return;

        try
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync();

            var fixture = await db.SqliteFederationFixtures
                .FirstOrDefaultAsync(f => f.FederationFixtureId == Fixture.FederationFixtureId);

            if (fixture is not null)
            {
                // The flag and both winner columns are cleared together.
                fixture.IsWalkOver = false;
                fixture.WalkOverWinnerAffiliateLeagueId = null;
                fixture.WalkOverWinnerName = null;

                await db.SaveChangesAsync();
                Fixture      = fixture;
                IsWalkOver   = false;
                // The index is reset to 0, so WalkOverWinnerName goes back to the home side.
                WalkOverWinnerIndex = 0;

                // These derived values changed with IsWalkOver, so they are announced by hand.
                OnPropertyChanged(nameof(WalkOverWinnerName));
                OnPropertyChanged(nameof(SignedOffCountText));
                OnPropertyChanged(nameof(SignOffBadgeColor));

                // Logged as pending with no immediate sync, the same as declaring a walkover.
                await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
                {
                    EntityUpdated            = "SqliteFederationFixture",
                    EntityUpdateDateTime     = DateTime.UtcNow,
                    IsSyncToSqlServerSuccess = false
                });
            }
        }
        catch (Exception ex)
        {
            // Errors from the lookup, the save or the log write are shown in StatusMessage.
            StatusMessage = $"Error cancelling walkover: {ex.Message}";
        }
    }

    // ---- Email scorecard PDF to signatories ----
    private async Task EmailScorecardToSignatoriesAsync()
    {
        try
        {
            // Six candidate recipients. Null or non-positive ids are dropped and duplicates
            // removed, then each remaining id is looked up on its own.
            var memberIds = new List<int?>
            {
                _homeCoachMemberId,
                _homeManagerMemberId,
                _awayCoachMemberId,
                _awayManagerMemberId,
                Fixture?.HomeUmpireMemberid,
                Fixture?.AwayUmpireMemberid
            };

            // Collects addresses from the member lookups and the logged-in user before they are
            // cleaned up below.
            var emails = new List<string>();

            // A separate read-only context is used for the member lookups.
            await using var db = await _dbContextFactory.CreateDbContextAsync();

            var distinctMemberIds = memberIds
                .Where(id => id.HasValue && id.Value > 0)
                .Select(id => id!.Value)
                .Distinct();

            // One query per distinct member id.
            foreach (var id in distinctMemberIds)
            {
                var member = await db.SqliteCurrentSeasonMembers
                    .AsNoTracking()
                    .FirstOrDefaultAsync(m => m.MemberId == id);

                // Members that are not found or have a blank email are skipped.
                if (!string.IsNullOrWhiteSpace(member?.Email))
                    emails.Add(member.Email);
            }

            // Include the logged-in device user's email
            var loggedInEmail = await SecureStorage.GetAsync("LoggedInEmail");
            // The device user's stored login email is added when present.
            if (!string.IsNullOrWhiteSpace(loggedInEmail))
                emails.Add(loggedInEmail);

            // Addresses are trimmed, blanks dropped and duplicates removed regardless of case, so
            // one address entered twice with different capitals is kept once, in its first
            // spelling.
            var uniqueEmails = emails
                .Select(e => e.Trim())
                .Where(e => !string.IsNullOrWhiteSpace(e))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            // With no recipients, no PDF is generated and no email is composed.
            if (uniqueEmails.Count == 0)
                return;

            // The PDF is built from this view model's current state.
            var pdfPath = await _pdfService.GenerateScorecardPdfAsync(this);
            // The subject names both leagues and the fixture date when a fixture is loaded.
            var subject = Fixture is not null
                ? $"Match Scorecard — {Fixture.HomeLeagueName} vs {Fixture.AwayLeagueName} ({FixtureDateText})"
                : "Match Scorecard";

            // The single PDF is attached to one message sent to all recipients.
            var message = new EmailMessage
            {
                Subject     = subject,
                Body        = "Please find the completed and signed match scorecard attached.",
                To          = uniqueEmails,
                Attachments = new List<EmailAttachment>(1)
                {
                    new EmailAttachment(pdfPath),
                },
            };

            // Dispatch to main thread for email client
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The compose window opens only when the device supports it; otherwise the user is
                // told to share the scorecard by hand.
                if (Microsoft.Maui.ApplicationModel.Communication.Email.Default.IsComposeSupported)
                {
                    await Microsoft.Maui.ApplicationModel.Communication.Email.Default.ComposeAsync(message);
                }
                else
                {
                    await _alertService.ShowAsync(
                        "Email Not Available",
                        "An email app is not configured on this device. You can still share the scorecard manually.",
                        "OK");
                }
            });
        }
        catch (Exception ex)
        {
        }
    }

    // ---- Download & Print commands ----

    [RelayCommand]
    private async Task DownloadScorecardAsync()
    {
        try
        {
            // The busy flag is cleared in finally, so a failure cannot leave the page stuck busy.
            IsBusy = true;
            StatusMessage = "Generating scorecard...";

            // The PDF is rebuilt from current state on each download.
            var pdfPath = await _pdfService.GenerateScorecardPdfAsync(this);

            // Share lets the user: Save to Files/Downloads, Print, Email, or share via apps
            await Microsoft.Maui.ApplicationModel.DataTransfer.Share.Default.RequestAsync(new Microsoft.Maui.ApplicationModel.DataTransfer.ShareFileRequest
            {
                Title = "Share Scorecard",
                File = new Microsoft.Maui.ApplicationModel.DataTransfer.ShareFile(pdfPath)
            });

            // The progress text is cleared once the share sheet call returns.
            StatusMessage = string.Empty;
        }
        catch (Exception ex)
        {
            // Generation or share errors are shown in StatusMessage.
            StatusMessage = $"Error generating scorecard: {ex.Message}";
        }
        finally
        {
            // Runs on success and failure alike.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task PrintScorecardAsync()
    {
        try
        {
            // Same busy and status pattern as the download command.
            IsBusy = true;
            StatusMessage = "Preparing scorecard for printing...";

            // The PDF is rebuilt from current state on each print request.
            var pdfPath = await _pdfService.GenerateScorecardPdfAsync(this);

            // Opens the file in the default viewer — user can print from there
            await Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(
                new Microsoft.Maui.ApplicationModel.OpenFileRequest
                {
                    File = new Microsoft.Maui.Storage.ReadOnlyFile(pdfPath),
                    Title = "Print Scorecard"
                });

            // The progress text is cleared once the viewer has been launched.
            StatusMessage = string.Empty;
        }
        catch (Exception ex)
        {
            // Generation or launch errors are shown in StatusMessage.
            StatusMessage = $"Error opening scorecard: {ex.Message}";
        }
        finally
        {
            // Clears the busy flag on success and failure alike.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task NavigateToFixtureDetailAsync()
    {
        // Navigates to the detail route, passing this view model's fixture id as the fixtureId
        // query value.
        await Shell.Current.GoToAsync($"techtablefixturedetail?fixtureId={_federationFixtureId}");
    }
}
