// The tech-table scorecard (jobs 60-67): a fixture seeded into the device's SQLite, its scorecard opened by route and
// run through the screen; events land in SQLite and are uploaded to the API stand-in.
using System.Text.Json.Nodes;
using CalraNex.Headless;
using CalraNex.Tests.Sync;
using CalraNex.ViewModels.TechTable;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Tests.Scorecard;

/// <summary>
/// Uses the app collection's shared fixture. Each test starts a fresh app on a new device and keeps
/// it in the fields below for the helpers.
/// </summary>
[Collection("app")]
public class ScorecardTests(StandIns standIns)
{
    /// <summary>
    /// Open or OpenDownloadedAsync sets these fields, and every test calls one of them before using
    /// any helper below.
    /// </summary>
    HeadlessApp _app = null!;
    TextScreen _screen = null!;

    // The app's continuations run on the head's dispatcher, so a task is waited for by pumping it.
    T Wait<T>(Task<T> task) { while (!task.IsCompleted) _app.Dispatcher.RunUntilIdle(20, 200); return task.GetAwaiter().GetResult(); }
    /// <summary>
    /// Same as the generic Wait, for tasks that return nothing; GetResult rethrows a failure.
    /// </summary>
    void Wait(Task task) { while (!task.IsCompleted) _app.Dispatcher.RunUntilIdle(20, 200); task.GetAwaiter().GetResult(); }
    /// <summary>
    /// Pumps at most 50 rounds of the dispatcher, then checks once more, so it returns whether the
    /// condition held instead of waiting forever.
    /// </summary>
    bool Until(Func<bool> done) { for (var i = 0; i < 50 && !done(); i++) _app.Dispatcher.RunUntilIdle(20, 200); return done(); }
    /// <summary>
    /// Runs the query on a pool thread with a context from the app's own factory, while Wait keeps
    /// the app's dispatcher running.
    /// </summary>
    T Db<T>(Func<SqliteDbContext, Task<T>> query) => Wait(Task.Run(async () =>
    {
        await using var db = await MauiProgram.ServiceProvider.GetRequiredService<IDbContextFactory<SqliteDbContext>>().CreateDbContextAsync();
        return await query(db);
    }));
    /// <summary>
    /// The fixture id is looked for under both the camel-case and the Pascal-case key, since the
    /// checks below meet both spellings in the store's rows.
    /// </summary>
    bool InApi(string resource, int fixtureId) =>
        standIns.ApiRows(resource).Any(r => (r?["federationFixtureId"] ?? r?["FederationFixtureId"])?.GetValue<int>() == fixtureId);

    /// <summary>
    /// Each command is settled before the next, so commands act on the screen as the previous one
    /// left it.
    /// </summary>
    void Do(params string[] commands)
    {
        foreach (var command in commands) { _screen.Execute(command); _app.Settle(); }
    }

    // A current season; a fixture with umpires 501/502, coaches 503/504 and tech table 505 (PIN = the last 4 digits
    // of their ID numbers, 0501..0505; 505 is the signed-in user), two players a side, officials and the lookups.
    TechTableFixtureScorecardViewModel Open(int fixtureId)
    {
        (_app, _screen) = standIns.StartApp();
        // Writes straight into the new device's SQLite before the page opens, so the scorecard
        // loads these rows.
        Db(async db =>
        {
            db.SqliteCalendarSeasons.Add(new SqliteCalendarSeason { CalendarSeasonId = 1, Name = "2025", Description = "2025", IsCurrent = true, Ccyy = 2025 });
            // The fixture is set for 15:00 today in season 1, with home league 11 and away league
            // 12 matching the players below.
            db.SqliteFederationFixtures.Add(new SqliteFederationFixture
            {
                FederationFixtureId = fixtureId, CalendarSeasonId = 1, FixtureDateTime = DateTime.Today.AddHours(15), AssociationFederationId = 1,
                AffiliateLeagueId_Home = 11, AffiliateLeagueId_Away = 12, HomeAffiliateName = "Home Club", AwayAffiliateName = "Away Club",
                HomeLeagueName = "HomeA", AwayLeagueName = "AwayA", HomeUmpireMemberid = 501, AwayUmpireMemberid = 502,
                HomeTeamCoachMemberId = 503, AwayTeamCoachMemberId = 504, TechTableMemberId = 505, FixtureStatusId = 1
            });
            // Fixture member ids are the fixture id times ten plus 1 to 4, for example 86011 to
            // 86014 for fixture 8601, so fixtures seeded on the same device don't collide.
            foreach (var (id, home, name) in new[] { (1, true, "Hanna Home"), (2, true, "Hugo Home"), (3, false, "Anna Away"), (4, false, "Axel Away") })
                db.SqliteFixtureMembers.Add(new SqliteFixtureMember { FixtureMemberId = fixtureId * 10 + id, FederationFixtureId = fixtureId, IsHomeTeam = home,
                    AffiliateLeagueV1Id = home ? 11 : 12, AffiliateMemberV1Id = 600 + id, MemberId = 600 + id, CalendarSeasonId = 1, MemberFullname = name, IsActive = true });
            foreach (var (id, name) in new[] { (501, "Ump One"), (502, "Ump Two"), (503, "Coach Home"), (504, "Coach Away"), (505, "Tech Table") })
                db.SqliteAllCurrentSeasonMembers.Add(new SqliteAllCurrentSeasonMember { MemberId = id, MemberCode = $"M{id}", MemberName = name,
                    Name = name.Split(' ')[0], Surname = name.Split(' ')[1], IdNumber = $"80010150{id}", Email = $"m{id}@mail.example" });
            // Only the two umpires are stored as federation officials.
            foreach (var id in new[] { 501, 502 })
                db.SqliteFederationOfficials.Add(new SqliteFederationOfficial { FederationOfficialId = id, AssociationFederationId = 1, FederationMemberV1Id = id,
                    CalendarSeasonId = 1, MemberId = id, MemberFullname = id == 501 ? "Ump One" : "Ump Two", IsUmpire = true });
            // Here the stopwatch flag is set locally; the downloaded tests get it from the API
            // store instead.
            db.SqliteFeatureflags.Add(new SqliteFeatureflag { FeatureflagId = 1, FeatureflagCode = "EnableChakkaStopwatch", FeatureflagEnabled = true });
            db.SqliteGoalTypes.AddRange(new SqliteGoalType { GoalTypeId = 1, GoalType = "Field Goal" }, new SqliteGoalType { GoalTypeId = 2, GoalType = "Penalty Stroke" });
            db.SqliteCardOffences.Add(new SqliteCardOffence { CardOffenceId = 1, CardOffence = "Dangerous play" });
            return await db.SaveChangesAsync();
        });
        // The email goes into secure storage without using the login page, which is all these
        // tests need from a sign-in.
        Wait(Microsoft.Maui.Storage.SecureStorage.SetAsync("auth_email", "m505@mail.example"));
        // Opens the page by route with the fixture id as a query parameter; the cast below needs
        // its binding context to be the scorecard view model.
        Do($"go techtablefixturescorecard?fixtureId={fixtureId}");
        return (TechTableFixtureScorecardViewModel)_app.CurrentPage.BindingContext;
    }

    // A tech-table user on a new device who downloaded the API seed, with the chakka stopwatch flag on in the server's
    // feature flags, on the scorecard of one of the seed's fixtures.
    async Task<TechTableFixtureScorecardViewModel> OpenDownloadedAsync(string who, int fixtureId)
    {
        // Reuses the download tests' API seed, then adds the server's feature flag. The GUID makes
        // a new account on each run against the shared SQL database.
        await DownloadAfterLoginTests.SeedAsync(standIns);
        await standIns.SeedApiAsync("Featureflag/UpsertFeatureflag", new JsonObject { ["featureflagId"] = 1,
            ["featureflagCode"] = "EnableChakkaStopwatch", ["featureflagDescription"] = "Chakka stopwatch", ["featureflagEnabled"] = true });
        var email = $"{who}-{Guid.NewGuid():N}@scorecard.test";
        await standIns.UserAsync(email, "Pass#1234", "TechTable");
        (_app, _screen) = standIns.StartApp();
        StandIns.SignIn(_app, _screen, email, "Pass#1234");
        // SyncNow runs the download after login before the route is opened, so the fixture and the
        // flag are on the device.
        DownloadAfterLoginTests.SyncNow(_app);
        Do($"go techtablefixturescorecard?fixtureId={fixtureId}");
        return (TechTableFixtureScorecardViewModel)_app.CurrentPage.BindingContext;
    }

    [Fact]
    public async Task End_chakka_stops_the_clock_when_the_downloaded_stopwatch_flag_is_on()
    {
        // With the flag taken from the server, ending chakka 1 of seed fixture 502 must stop the
        // clock and enable chakka two.
        var vm = await OpenDownloadedAsync("tt-flag", 502);
        Do("tap Start Chakka 1", "answer Yes, Start", "tap End Chakka");
        Assert.False(vm.IsChakkaTimerRunning);
        Assert.True(vm.IsChakkaTwoEnabled);
    }

    [Fact]
    public async Task Deleted_goal_leaves_the_server_and_stays_gone_after_hard_sync()
    {
        await OpenDownloadedAsync("tt-goal", 501);
        // Picks a player from the download seed, waits until the goal appears in the API store,
        // then deletes it and waits until it is gone.
        Do("tap Goal", "pick MemberPicker Ada North", "tap Confirm");
        Assert.True(Until(() => InApi("FixtureGoalEvent", 501)));
        Do("tap Delete", "answer Delete");
        Assert.True(Until(() => !InApi("FixtureGoalEvent", 501)));

        // A hard sync from the menu reloads from the server; reopening fixture 501 must then show
        // a home score of 0, so the deleted goal did not return.
        _screen.Execute("menu");
        _screen.Execute("tap SyncNowButton");
        DownloadAfterLoginTests.WaitForAlert(_app, "⚠\uFE0F Hard Sync").Answer("Hard Sync");
        DownloadAfterLoginTests.WaitForAlert(_app, "Hard Sync Complete").Answer("OK");
        Do("go techtablefixturescorecard?fixtureId=501");
        Assert.Equal(0, ((TechTableFixtureScorecardViewModel)_app.CurrentPage.BindingContext).HomeScore);
    }

    [Fact]
    public async Task Penalty_stroke_downloaded_from_the_server_is_not_queued_for_upload_again()
    {
        // A random id from 970000 to 979999 keeps this row apart from other runs' rows in the
        // shared API store.
        var id = 970000 + Random.Shared.Next(10000);
        await standIns.SeedApiAsync("FixturePenaltyStrokeEvent/UpsertFixturePenaltyStrokeEvents", new[] { new { fixturePenaltyStrokeEventId = id,
            federationFixtureId = 502, calendarSeasonId = 3, affiliateLeagueV1Id = 11, affiliateLeagueId_Home = 11, affiliateLeagueId_Away = 12,
            isHomeTeam = true, penaltyStrokeTime = "00:10:00", createdDateTime = DateTime.UtcNow } });
        await OpenDownloadedAsync("tt-stroke", 502);
        // The stroke that came down in the download must be stored with SyncRequired false;
        // AsNoTracking reads the stored row as it is.
        Assert.False(Db(db => db.SqliteFixturePenaltyStrokeEvents.AsNoTracking().SingleAsync(s => s.FixturePenaltyStrokeEventId == id)).SyncRequired);
    }

    [Fact]
    public void Chakka_clock_starts_after_confirming_pauses_and_ends_enabling_the_next_chakka()
    {
        var vm = Open(8601);
        // Starting the chakka needs the confirmation; pausing then stops the clock, and End Chakka
        // enables chakka two.
        Do("tap Start Chakka 1", "answer Yes, Start");
        Assert.True(vm.IsChakkaTimerRunning && vm.IsChakkaOneActive);
        Do("tap Pause/Resume");
        Assert.False(vm.IsChakkaTimerRunning);
        Do("tap End Chakka");
        Assert.True(vm.IsChakkaTwoEnabled);
        // The chakka row must hold both a start and an end time, and the fixture's status must
        // have become 3.
        var chakka = Db(db => db.SqliteFederationFixtureChakkas.AsNoTracking().FirstAsync(c => c.FederationFixtureId == 8601));
        Assert.True(chakka.ChakkaOneStartedAt != null && chakka.ChakkaOneEndedAt != null);
        Assert.Equal(3, Db(db => db.SqliteFederationFixtures.AsNoTracking().FirstAsync(f => f.FederationFixtureId == 8601)).FixtureStatusId);
    }

    [Fact]
    public void Running_clock_still_holds_the_scorecard_after_it_was_left_and_shown_again()
    {
        var vm = Open(8612);
        // The page object is kept to show that coming back returns the same instance, not a new
        // one.
        var scorecard = _app.CurrentPage;
        Do("go about", "back");
        Assert.Same(scorecard, _app.CurrentPage);

        // Going back while the clock runs must raise "Match In Progress" and keep the scorecard
        // shown; OK and End Chakka then stop the clock.
        Do("tap Start Chakka 1", "answer Yes, Start", "back");
        Assert.Contains(_app.Alerts, a => a.Title == "Match In Progress");
        Assert.Same(scorecard, _app.CurrentPage);
        Do("answer OK", "tap End Chakka");
        Assert.False(vm.IsChakkaTimerRunning);
    }

    [Fact]
    public void Goal_is_recorded_uploaded_and_deleted()
    {
        var vm = Open(8602);
        // The away score goes to 1 and the goal reaches the API. After the delete the score
        // returns to 0, and no local goal row for the fixture may remain other than one marked
        // with the Delete action.
        Do("tap AwayGoalButton", "pick MemberPicker Anna Away", "tap Confirm");
        Assert.Equal(1, vm.AwayScore);
        Assert.True(Until(() => InApi("FixtureGoalEvent", 8602)));
        Do("tap Delete", "answer Delete");
        Assert.Equal(0, vm.AwayScore);
        Assert.True(Until(() => Db(db => db.SqliteFixtureGoalEvents.CountAsync(g => g.FederationFixtureId == 8602 && g.Action != "Delete")) == 0));
    }

    [Fact]
    public void Card_is_recorded_with_its_suspension_and_uploaded()
    {
        var vm = Open(8603);
        // A five-minute yellow card for Hugo adds one active suspension, and the stored CardColour
        // is the Yellow enum value as an int.
        Do("tap Yellow", "pick MemberPicker Hugo Home", "pick OffencePicker Dangerous play", "pick CardTimePicker 5", "tap Confirm");
        Assert.Equal(1, vm.HomeYellowCardCount);
        Assert.Single(vm.ActiveSuspensions);
        Assert.Equal(1, Db(db => db.SqliteFixtureCardEvents.CountAsync(c => c.FederationFixtureId == 8603 && c.CardColour == (int)CalraNex.Models.CardColour.Yellow)));
        Assert.True(Until(() => InApi("FixtureCardEvent", 8603)));
    }

    [Fact]
    public void Card_without_a_player_is_stored_and_one_deleted_offline_stays_gone_on_reopening()
    {
        Open(8611);
        // Switches the app to offline work, opens the scorecard again, and records a yellow card
        // with no player picked; only the time is chosen.
        Do("menu", "tap Online", "answer Work Offline", "go techtablefixturescorecard?fixtureId=8611", "tap Yellow", "pick CardTimePicker 5", "tap Confirm");
        Assert.True(Until(() => Db(db => db.SqliteFixtureCardEvents.CountAsync(c => c.FederationFixtureId == 8611)) == 1));
        // After an offline delete, leaving and reopening the page must show no home cards, so the
        // deletion lasts.
        Do("tap Delete", "answer Delete", "back", "go techtablefixturescorecard?fixtureId=8611");
        Assert.Empty(((TechTableFixtureScorecardViewModel)_app.CurrentPage.BindingContext).HomeCardEvents);
    }

    [Fact]
    public void Penalty_corner_is_recorded_and_uploaded()
    {
        var vm = Open(8604);
        // A penalty corner needs no dialog: one tap records it, and the upload is polled until it
        // reaches the API store.
        Do("tap AwayPenaltyCornerButton");
        Assert.Single(vm.AwayPenaltyCornerEvents);
        Assert.True(Until(() => InApi("FixturePenaltyCornerEvent", 8604)));
    }

    [Fact]
    public void Penalty_stroke_with_a_goal_records_both()
    {
        var vm = Open(8605);
        // GoalScoredSwitch makes the stroke also count as a goal, stored with goal type 2, which
        // the seed names "Penalty Stroke".
        Do("tap Penalty Stroke", "pick MemberPicker Hugo Home", "tap GoalScoredSwitch", "tap Confirm");
        Assert.Single(vm.HomePenaltyStrokeEvents);
        Assert.Equal("Penalty Stroke", Assert.Single(vm.HomeGoalEvents).GoalType);
        Assert.Equal(1, Db(db => db.SqliteFixturePenaltyStrokeEvents.CountAsync(s => s.FederationFixtureId == 8605)));
        Assert.Equal(1, Db(db => db.SqliteFixtureGoalEvents.CountAsync(g => g.FederationFixtureId == 8605 && g.GoalTypeId == 2)));
    }

    [Fact]
    public void Penalty_strokes_reach_the_server_and_a_deleted_one_leaves_it()
    {
        Open(8610);
        // Both strokes must reach the API store. After one Delete, only Hanna's may remain there,
        // so the first Delete removed Hugo's stroke.
        Do("tap Penalty Stroke", "pick MemberPicker Hugo Home", "tap Confirm", "tap Penalty Stroke", "pick MemberPicker Hanna Home", "tap Confirm");
        Assert.True(Until(() => standIns.ApiRows("FixturePenaltyStrokeEvent").Count(r => (int?)r?["FederationFixtureId"] == 8610) == 2));
        Do("tap Delete", "answer Delete");
        Assert.True(Until(() => standIns.ApiRows("FixturePenaltyStrokeEvent").Where(r => (int?)r?["FederationFixtureId"] == 8610)
            .Select(r => (string?)r?["MemberFullname"]).SequenceEqual(["Hanna Home"])));
    }

    [Fact]
    public void Deleted_penalty_stroke_stays_deleted_on_reopening_and_in_the_export()
    {
        Open(8609);
        // Records a stroke, deletes it, then leaves and reopens the page; the reopened list and
        // the exported document must both lack it.
        Do("tap Penalty Stroke", "pick MemberPicker Hugo Home", "tap Confirm", "tap Delete", "answer Delete", "back",
            "go techtablefixturescorecard?fixtureId=8609");
        Assert.Empty(((TechTableFixtureScorecardViewModel)_app.CurrentPage.BindingContext).HomePenaltyStrokeEvents);
        Do("tap Download");
        // Single fails unless exactly one scorecard file is in the app's cache folder.
        var file = Directory.GetFiles(Microsoft.Maui.Storage.FileSystem.CacheDirectory, "Scorecard_*.html").Single();
        Assert.DoesNotContain("Penalty Strokes", File.ReadAllText(file));
    }

    [Fact]
    public void Walk_over_is_declared_for_the_chosen_side_and_cancelled()
    {
        var vm = Open(8606);
        // Choosing Away Club and confirming declares the walk-over. The count then reads 0/3, and
        // the winner's name is stored on the fixture; cancelling clears IsWalkOver in SQLite.
        Do("tap Away Club", "tap Declare WalkOver", "answer Yes, Declare");
        Assert.True(vm.IsWalkOver);
        Assert.Equal("0/3 Signed", vm.SignedOffCountText);
        Assert.Equal("Away Club", Db(db => db.SqliteFederationFixtures.AsNoTracking().FirstAsync(f => f.FederationFixtureId == 8606)).WalkOverWinnerName);
        Do("tap Cancel WalkOver", "answer Yes, Cancel WalkOver");
        Assert.False(Db(db => db.SqliteFederationFixtures.AsNoTracking().FirstAsync(f => f.FederationFixtureId == 8606)).IsWalkOver);
    }

    [Fact]
    public void Sign_off_refuses_a_wrong_pin_and_five_signatures_lock_and_upload_the_fixture()
    {
        var vm = Open(8607);
        // A wrong PIN shows "Invalid PIN" and leaves the umpire unsigned, and PIN 0501 then signs
        // them.
        Do("tap Umpire1SignOffButton", "type PinEntry 1234", "tap Sign Off");
        Assert.Contains("Invalid PIN", _screen.Render());
        Assert.False(vm.Umpire1SignOff.HasSigned);
        Do("type PinEntry 0501", "tap Sign Off", "answer OK");
        // The other four officials sign with 0502 to 0505. After five signatures the fixture
        // counts as signed off, has status 4 in SQLite, and is polled until the API store holds it
        // with status 4.
        foreach (var (button, pin) in new[] { ("Umpire2", "0502"), ("HomeCoach", "0503"), ("AwayCoach", "0504"), ("TechTable", "0505") })
            Do($"tap {button}SignOffButton", $"type PinEntry {pin}", "tap Sign Off", "answer OK");
        Assert.True(vm.IsSignedOff);
        Assert.Equal("5/5 Signed", vm.SignedOffCountText);
        Assert.Equal(4, Db(db => db.SqliteFederationFixtures.AsNoTracking().FirstAsync(f => f.FederationFixtureId == 8607)).FixtureStatusId);
        Assert.True(Until(() => standIns.ApiRows("FederationFixture").Any(r => r?["federationFixtureId"]?.GetValue<int>() == 8607 && r["fixtureStatusId"]?.GetValue<int>() == 4)));
    }

    [Fact]
    public void Download_writes_the_scorecard_document()
    {
        Open(8608);
        Do("tap Goal", "pick MemberPicker Hanna Home", "tap Confirm", "tap Download");
        // The file name carries the seeded league names HomeA and AwayA, and the document must
        // list the scorer.
        var file = Directory.GetFiles(Microsoft.Maui.Storage.FileSystem.CacheDirectory, "Scorecard_HomeA_vs_AwayA_*.html").Single();
        Assert.Contains("Hanna Home", File.ReadAllText(file));
    }
}
