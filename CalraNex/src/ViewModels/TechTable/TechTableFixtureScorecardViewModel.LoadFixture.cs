/*
 * Builds the whole scorecard state for one fixture from local data. It finds the fixture in the
 * current calendar season. It then refills the squads, reference lists, assigned officials and
 * umpire names, and the goal, corner, card and stroke events for each side. After that it restores
 * the sign-off and walk-over state, resolves the team staff and league names, and identifies the
 * signed-in tech-table person. Every collection is cleared before it is refilled, so calling the
 * method again for the same or another fixture replaces the old contents instead of appending to
 * them. Any exception is caught and shown in StatusMessage, and IsBusy is reset in every outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.Storage;

namespace CalraNex.ViewModels.TechTable
{
    public partial class TechTableFixtureScorecardViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Reads several services, separate short-lived database contexts and secure storage. The
        /// steps that need the fixture run only after a null check, so a missing fixture stops the
        /// load early with a message.
        /// </summary>
        public async Task LoadFixtureAsync(int fixtureId)
        {
            IsBusy = false;

            try
            {
                // IsBusy stays true until the finally block, which also runs on the early return
                // when the fixture is not found.
                IsBusy = true;
                StatusMessage = string.Empty;

                // The fixture is looked up only inside the current season. If there is no current
                // season, Fixture is not assigned here and _federationFixtureId is left as it was.
                var season = await _calendarSeasonService.GetCurrentCalendarSeasonFromSqliteAsync();
                if (season != null)
                {
                    var fixtures = await _fixtureService.GetFederationFixturesByCalendarSeasonAsync(season.CalendarSeasonId);
                    // The match is on FederationFixtureId. _federationFixtureId is copied only
                    // when a match is found.
                    Fixture = fixtures.FirstOrDefault(f => f.FederationFixtureId == fixtureId);
                    if (Fixture != null)
                        _federationFixtureId = Fixture.FederationFixtureId;
                }

                // Runs before the fixture null check, so it is called even when the fixture was
                // not found.
                await EnsureFixtureChakkaAsync(fixtureId);

                var featureflags = await _featureflagService.GetSqliteFeatureflagsAsync();
                // If no flag with this code exists, the null-conditional gives null and the
                // stopwatch is disabled.
                EnableChakkaStopwatch = featureflags
                    .FirstOrDefault(f => f.FeatureflagCode == "EnableChakkaStopwatch")?.FeatureflagEnabled ?? false;
                // Falls back to 15 when the preference was never stored. A stored 20, for example,
                // gives a chakka duration of 00:20:00.
                var chakkaMinutes = Preferences.Default.Get("ChakkaTimerMinutes", 15);
                _chakkaDuration = TimeSpan.FromMinutes(chakkaMinutes);

                // Everything below dereferences Fixture, so this return keeps the rest of the load
                // from throwing on a missing fixture.
                if (Fixture == null)
                {
                    StatusMessage = "Fixture not found.";
                    return;
                }

                HomeMembers.Clear();
                // The boolean argument selects the side: true returns the home squad and false
                // returns the away squad.
                HomeMembers.AddRange(await _fixtureMemberService.GetByFixtureAsync(fixtureId, true));
                AwayMembers.Clear();
                AwayMembers.AddRange(await _fixtureMemberService.GetByFixtureAsync(fixtureId, false));

                GoalTypes.Clear();
                GoalTypes.AddRange(await _goalTypeService.GetSqliteGoalTypesAsync());
                CardOffences.Clear();
                CardOffences.AddRange(await _cardOffenceService.GetSqliteCardOffencesAsync());

                // ── Officials: only those assigned to this fixture ──
                Officials.Clear();
                // A null result from the service becomes an empty list, so the filtering below
                // never sees null.
                var allOfficials = await _federationOfficialService.GetSqliteFederationOfficialsAsync() ?? [];
                // Only the two umpire slots are collected here. Null and non-positive IDs are
                // dropped, and the HashSet merges duplicates, for example when both slots hold
                // member 12.
                var umpireMemberIds = new HashSet<int>(
                    new int?[] { Fixture.HomeUmpireMemberid, Fixture.AwayUmpireMemberid }
                        .Where(id => id.HasValue && id.Value > 0)
                        .Select(id => id.Value));
                // The same filter as above, with the tech-table association member added. This set
                // decides which officials are listed, while the umpire-only set decides whose
                // names appear as umpires.
                var assignedMemberIds = new HashSet<int>(
                    new int?[] { Fixture.HomeUmpireMemberid, Fixture.AwayUmpireMemberid, Fixture.TechTableAssociationMemberId }
                        .Where(id => id.HasValue && id.Value > 0)
                        .Select(id => id.Value));
                // With no usable assigned IDs, every official is listed. An official with a null
                // MemberId is treated as 0, which can never match, because the sets only hold
                // positive IDs.
                var officials = assignedMemberIds.Count > 0
                    ? allOfficials.Where(o => assignedMemberIds.Contains(o.MemberId ?? 0)).ToList()
                    : allOfficials.ToList();
                Officials.AddRange(officials);

                UmpireNames.Clear();
                // An umpire's full name is preferred; otherwise the name and surname are joined. A
                // null surname with the name "Alex" interpolates to "Alex " and trims to "Alex".
                // Names that are still blank are skipped.
                foreach (var umpire in officials.Where(o => umpireMemberIds.Contains(o.MemberId ?? 0)).ToList())
                {
                    var umpireName = !string.IsNullOrWhiteSpace(umpire.MemberFullname)
                        ? umpire.MemberFullname
                        : $"{umpire.MemberName} {umpire.MemberSurname}".Trim();
                    if (!string.IsNullOrWhiteSpace(umpireName))
                        UmpireNames.Add(umpireName);
                }

                // The names stored on the fixture record are used only when no assigned official
                // produced a name.
                if (UmpireNames.Count == 0)
                {
                    if (!string.IsNullOrWhiteSpace(Fixture.HomeUmpireFullname))
                        UmpireNames.Add(Fixture.HomeUmpireFullname);
                    if (!string.IsNullOrWhiteSpace(Fixture.AwayUmpireFullname))
                        UmpireNames.Add(Fixture.AwayUmpireFullname);
                }

                // Both squads are passed to the goal and card mappers on either side, so each
                // mapper gets the same combined member list.
                var allMembers = HomeMembers.Concat(AwayMembers).ToList();

                // ── Goals ──
                HomeGoalEvents.Clear();
                foreach (var goalEvent in await _sqliteFixtureGoalEventService.GetByFixtureAsync(fixtureId, true))
                    HomeGoalEvents.Add(MapToGoalEventEntry(goalEvent, allMembers));

                AwayGoalEvents.Clear();
                foreach (var goalEvent in await _sqliteFixtureGoalEventService.GetByFixtureAsync(fixtureId, false))
                    AwayGoalEvents.Add(MapToGoalEventEntry(goalEvent, allMembers));

                // Each goal event counts as one goal, so the score is just the number of events
                // loaded for that side. The change notifications are raised explicitly right
                // after.
                HomeScore = HomeGoalEvents.Count;
                AwayScore = AwayGoalEvents.Count;
                OnPropertyChanged(nameof(HomeScore));
                OnPropertyChanged(nameof(AwayScore));

                // ── Penalty corners ──
                HomePenaltyCornerEvents.Clear();
                foreach (var cornerEvent in await _sqlitePenaltyCornerService.GetByFixtureAsync(fixtureId, true))
                    HomePenaltyCornerEvents.Add(MapToPenaltyCornerEntry(cornerEvent));

                AwayPenaltyCornerEvents.Clear();
                foreach (var cornerEvent in await _sqlitePenaltyCornerService.GetByFixtureAsync(fixtureId, false))
                    AwayPenaltyCornerEvents.Add(MapToPenaltyCornerEntry(cornerEvent));

                // ── Cards ──
                HomeCardEvents.Clear();
                foreach (var cardEvent in await _sqliteCardEventService.GetByFixtureAsync(fixtureId, true))
                    HomeCardEvents.Add(MapToCardEventEntry(cardEvent, allMembers));

                AwayCardEvents.Clear();
                foreach (var cardEvent in await _sqliteCardEventService.GetByFixtureAsync(fixtureId, false))
                    AwayCardEvents.Add(MapToCardEventEntry(cardEvent, allMembers));

                // The card counts are notified only after both card collections have been rebuilt,
                // so bindings read the final totals.
                OnPropertyChanged(nameof(HomeYellowCardCount));
                OnPropertyChanged(nameof(HomeGreenCardCount));
                OnPropertyChanged(nameof(HomeRedCardCount));
                OnPropertyChanged(nameof(AwayYellowCardCount));
                OnPropertyChanged(nameof(AwayGreenCardCount));
                OnPropertyChanged(nameof(AwayRedCardCount));

                // ── Penalty strokes ──
                HomePenaltyStrokeEvents.Clear();
                // Unlike the other event types, strokes are fetched once for the fixture and split
                // by IsHomeTeam rather than queried per side.
                var penaltyStrokes = await _sqlitePenaltyStrokeService.GetByFederationFixtureIdAsync(fixtureId);
                foreach (var strokeEvent in penaltyStrokes.Where(p => p.IsHomeTeam))
                    HomePenaltyStrokeEvents.Add(MapToPenaltyStrokeEntry(strokeEvent));

                AwayPenaltyStrokeEvents.Clear();
                foreach (var strokeEvent in penaltyStrokes.Where(p => !p.IsHomeTeam))
                    AwayPenaltyStrokeEvents.Add(MapToPenaltyStrokeEntry(strokeEvent));

                // Each ensure call gets its own context, which is disposed before the next one is
                // created. Both calls finish before the sign-off and walk-over fields are read
                // below.
                await using (var db = await _dbContextFactory.CreateDbContextAsync())
                {
                    await EnsureUmpireSignOffColumnsAsync(db);
                }

                await using (var db = await _dbContextFactory.CreateDbContextAsync())
                {
                    await EnsureWalkOverColumnsAsync(db);
                }

                // ── Sign-off state ──
                if (Fixture.HomeUmpireSignedOff)
                {
                    Umpire1SignOff.HasSigned = true;
                    Umpire1SignOff.SignatoryName = Fixture.HomeUmpireSignOffName ?? Fixture.HomeUmpireFullname ?? string.Empty;
                    Umpire1SignOff.SignedAt = Fixture.HomeUmpireSignOffTimestamp;
                    Umpire1SignOff.Remarks = Fixture.HomeUmpireSignOffRemark ?? string.Empty;
                }

                if (Fixture.AwayUmpireSignedOff)
                {
                    Umpire2SignOff.HasSigned = true;
                    Umpire2SignOff.SignatoryName = Fixture.AwayUmpireSignOffName ?? Fixture.AwayUmpireFullname ?? string.Empty;
                    Umpire2SignOff.SignedAt = Fixture.AwayUmpireSignOffTimestamp;
                    Umpire2SignOff.Remarks = Fixture.AwayUmpireSignOffRemark ?? string.Empty;
                }

                if (Fixture.HomeCoachSignedOff)
                {
                    HomeCoachSignOff.HasSigned = true;
                    HomeCoachSignOff.SignatoryName = Fixture.HomeCoachSignOffName ?? string.Empty;
                    HomeCoachSignOff.SignedAt = Fixture.HomeCoachSignOffTimestamp;
                    HomeCoachSignOff.Remarks = Fixture.HomeCoachSignOffRemark ?? string.Empty;
                }

                if (Fixture.AwayCoachSignedOff)
                {
                    AwayCoachSignOff.HasSigned = true;
                    AwayCoachSignOff.SignatoryName = Fixture.AwayCoachSignOffName ?? string.Empty;
                    AwayCoachSignOff.SignedAt = Fixture.AwayCoachSignOffTimestamp;
                    AwayCoachSignOff.Remarks = Fixture.AwayCoachSignOffRemark ?? string.Empty;
                }

                if (Fixture.TechTableSignedOff)
                {
                    TechTableSignOff.HasSigned = true;
                    TechTableSignOff.SignatoryName = Fixture.TechTableSignOffName ?? string.Empty;
                    TechTableSignOff.SignedAt = Fixture.TechTableSignOffTimestamp;
                    TechTableSignOff.Remarks = Fixture.TechTableSignOffRemark ?? string.Empty;
                }

                // Only a positive fixture value is taken. Further down, the signed-in member's ID
                // overwrites this value when that member is found.
                if (Fixture.TechTableMemberId.HasValue && Fixture.TechTableMemberId.Value > 0)
                    _techTableMemberId = Fixture.TechTableMemberId.Value;
                // The umpire IDs and names are copied as they are, including null.
                _umpire1MemberId = Fixture.HomeUmpireMemberid;
                _umpire1FullName = Fixture.HomeUmpireFullname;
                _umpire2MemberId = Fixture.AwayUmpireMemberid;
                _umpire2FullName = Fixture.AwayUmpireFullname;

                // These derived sign-off properties are notified once, after all five sign-off
                // objects have been restored.
                OnPropertyChanged(nameof(SignedOffCount));
                OnPropertyChanged(nameof(AllSignedOff));
                OnPropertyChanged(nameof(SignedOffCountText));
                OnPropertyChanged(nameof(SignOffBadgeColor));

                // ── Walk-over state ──
                if (Fixture.IsWalkOver)
                {
                    IsWalkOver = true;
                    // The away side is index 1 only when the winner's league equals the away
                    // league. Any other value, null included, selects 0, the home side.
                    WalkOverWinnerIndex = Fixture.WalkOverWinnerAffiliateLeagueId == Fixture.AffiliateLeagueId_Away ? 1 : 0;
                    OnPropertyChanged(nameof(WalkOverWinnerName));
                }

                // Status IDs 4 and 5, full sign-off, or a walk-over with its own sign-offs
                // complete each mark the fixture as signed off. Nothing here sets IsSignedOff back
                // to false.
                if (Fixture.FixtureStatusId == 4 || Fixture.FixtureStatusId == 5 || AllSignedOff || (IsWalkOver && WalkOverAllSignedOff))
                    IsSignedOff = true;

                await using (var db = await _dbContextFactory.CreateDbContextAsync())
                {
                    // Either lookup can return null. Every later use goes through ?., so the
                    // league-based names then become null.
                    var homeLeague = await db.SqliteAffiliateLeagues.FindAsync(Fixture.AffiliateLeagueId_Home);
                    var awayLeague = await db.SqliteAffiliateLeagues.FindAsync(Fixture.AffiliateLeagueId_Away);

                    // ── Home coach ──
                    if (Fixture.HomeTeamCoachMemberId.HasValue && Fixture.HomeTeamCoachMemberId.Value > 0)
                    {
                        // Coach and manager names are resolved in this order: the fixture's member
                        // ID checked against the squad, then the current-season members, then the
                        // league's stored name. When the fixture has no positive ID, the league's
                        // own ID and name are used instead. The same pattern repeats for the home
                        // manager and both away staff.
                        _homeCoachMemberId = Fixture.HomeTeamCoachMemberId.Value;
                        var homeCoach = HomeMembers.FirstOrDefault(m => m.MemberId == Fixture.HomeTeamCoachMemberId);
                        if (homeCoach != null)
                        {
                            HomeCoachFullname = homeCoach.MemberFullname;
                        }
                        else
                        {
                            // A separate context is used for this lookup. It is disposed when the
                            // else block ends, independently of the outer context.
                            await using var lookupDb = await _dbContextFactory.CreateDbContextAsync();
                            var seasonMember = await lookupDb.SqliteCurrentSeasonMembers
                                .FirstOrDefaultAsync(m => m.MemberId == Fixture.HomeTeamCoachMemberId.Value);
                            HomeCoachFullname = seasonMember?.FullName ?? homeLeague?.CoachFullname;
                        }
                    }
                    else
                    {
                        _homeCoachMemberId = homeLeague?.CoachMemberId;
                        HomeCoachFullname = homeLeague?.CoachFullname;
                    }

                    // ── Home manager ──
                    if (Fixture.HomeTeamManagerMemberId.HasValue && Fixture.HomeTeamManagerMemberId.Value > 0)
                    {
                        // The stored ID comes from the fixture even when the name comes from the
                        // season lookup or the league fallback.
                        _homeManagerMemberId = Fixture.HomeTeamManagerMemberId.Value;
                        var homeManager = HomeMembers.FirstOrDefault(m => m.MemberId == Fixture.HomeTeamManagerMemberId);
                        if (homeManager != null)
                        {
                            HomeManagerFullname = homeManager.MemberFullname;
                        }
                        else
                        {
                            await using var lookupDb = await _dbContextFactory.CreateDbContextAsync();
                            var seasonMember = await lookupDb.SqliteCurrentSeasonMembers
                                .FirstOrDefaultAsync(m => m.MemberId == Fixture.HomeTeamManagerMemberId.Value);
                            HomeManagerFullname = seasonMember?.FullName ?? homeLeague?.ManagerFullname;
                        }
                    }
                    else
                    {
                        _homeManagerMemberId = homeLeague?.ManagerMemberId;
                        HomeManagerFullname = homeLeague?.ManagerFullname;
                    }

                    // ── Away coach ──
                    if (Fixture.AwayTeamCoachMemberId.HasValue && Fixture.AwayTeamCoachMemberId.Value > 0)
                    {
                        // Away staff are searched only in AwayMembers, and home staff only in
                        // HomeMembers.
                        _awayCoachMemberId = Fixture.AwayTeamCoachMemberId.Value;
                        var awayCoach = AwayMembers.FirstOrDefault(m => m.MemberId == Fixture.AwayTeamCoachMemberId);
                        if (awayCoach != null)
                        {
                            AwayCoachFullname = awayCoach.MemberFullname;
                        }
                        else
                        {
                            await using var lookupDb = await _dbContextFactory.CreateDbContextAsync();
                            var seasonMember = await lookupDb.SqliteCurrentSeasonMembers
                                .FirstOrDefaultAsync(m => m.MemberId == Fixture.AwayTeamCoachMemberId.Value);
                            AwayCoachFullname = seasonMember?.FullName ?? awayLeague?.CoachFullname;
                        }
                    }
                    else
                    {
                        _awayCoachMemberId = awayLeague?.CoachMemberId;
                        AwayCoachFullname = awayLeague?.CoachFullname;
                    }

                    // ── Away manager ──
                    if (Fixture.AwayTeamManagerMemberId.HasValue && Fixture.AwayTeamManagerMemberId.Value > 0)
                    {
                        _awayManagerMemberId = Fixture.AwayTeamManagerMemberId.Value;
                        var awayManager = AwayMembers.FirstOrDefault(m => m.MemberId == Fixture.AwayTeamManagerMemberId);
                        if (awayManager != null)
                        {
                            AwayManagerFullname = awayManager.MemberFullname;
                        }
                        else
                        {
                            await using var lookupDb = await _dbContextFactory.CreateDbContextAsync();
                            var seasonMember = await lookupDb.SqliteCurrentSeasonMembers
                                .FirstOrDefaultAsync(m => m.MemberId == Fixture.AwayTeamManagerMemberId.Value);
                            AwayManagerFullname = seasonMember?.FullName ?? awayLeague?.ManagerFullname;
                        }
                    }
                    else
                    {
                        _awayManagerMemberId = awayLeague?.ManagerMemberId;
                        AwayManagerFullname = awayLeague?.ManagerFullname;
                    }

                    // Both league names are null when the matching league record was not found.
                    HomeLeagueName = homeLeague?.AffiliateLeagueName;
                    AwayLeagueName = awayLeague?.AffiliateLeagueName;

                    // ── Signed-in tech table person ──
                    var loggedInEmail = await SecureStorage.GetAsync("auth_email");
                    // The second storage key is read only when the first is missing or blank.
                    if (string.IsNullOrWhiteSpace(loggedInEmail))
                        loggedInEmail = await SecureStorage.GetAsync("LoggedInEmail");

                    if (!string.IsNullOrWhiteSpace(loggedInEmail))
                    {
                        // The query is read-only, with no tracking, and the email must match
                        // exactly. If several members share the email, the first one found is
                        // used.
                        await using var memberDb = await _dbContextFactory.CreateDbContextAsync();
                        var member = await memberDb.SqliteAllCurrentSeasonMembers
                            .AsNoTracking()
                            .FirstOrDefaultAsync(m => m.Email == loggedInEmail);

                        if (member != null)
                        {
                            _techTableMemberId = member.MemberId;
                            // Keeps the last four characters of the ID number; for example,
                            // "ABCDEFG" gives "DEFG". IDs that are null or shorter than four
                            // characters give null.
                            _techTableIdLastFour = member.IdNumber?.Length >= 4
                                ? member.IdNumber.Substring(member.IdNumber.Length - 4)
                                : null;

                            // A custom PIN is assumed whenever any OTP record exists for the
                            // member.
                            var hasCustomPin = await _memberOtpService.GetByMemberIdAsync(member.MemberId) != null;
                            var fullName = $"{member.Name} {member.Surname}".Trim();
                            // The custom-PIN hint takes priority over the ID-digits hint. With
                            // neither available, no hint is shown.
                            var pinHint = hasCustomPin
                                ? "use your custom PIN"
                                : !string.IsNullOrWhiteSpace(_techTableIdLastFour)
                                    ? "use last 4 digits of your ID"
                                    : string.Empty;

                            // A non-blank name with a hint is shown in the form "full name (use
                            // your custom PIN)". A blank name falls back to the stored user name,
                            // which drops the hint.
                            TechTablePersonName = !string.IsNullOrWhiteSpace(fullName)
                                ? (!string.IsNullOrWhiteSpace(pinHint) ? $"{fullName} ({pinHint})" : fullName)
                                : await SecureStorage.GetAsync("user_name");
                        }
                        else
                        {
                            // The member was not found for this email, so the stored user name is
                            // shown and the tech-table ID keeps whatever value the fixture gave
                            // it.
                            TechTablePersonName = await SecureStorage.GetAsync("user_name");
                        }
                    }
                    else
                    {
                        TechTablePersonName = await SecureStorage.GetAsync("user_name");
                    }
                }
            }
            catch (Exception ex)
            {
                // Collections filled before the failure keep their partial contents, and only the
                // message reports the error.
                StatusMessage = $"Error loading fixture: {ex.Message}";
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
