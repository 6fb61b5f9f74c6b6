// Hard sync, work offline / back online, and the pending changes: journalled, listed, uploaded or discarded.
using CalraNex.Headless;
using CalraNex.PageModels;
using CalraNex.PageModels.Shared;
using Microsoft.Extensions.DependencyInjection;
using static CalraNex.Tests.Sync.DownloadAfterLoginTests;

namespace CalraNex.Tests.Sync;

/// <summary>
/// Tests in the "app" collection run one after another and share the injected StandIns, so server
/// rows can come from earlier tests.
/// </summary>
[Collection("app")]
public class SyncJobsTests(StandIns standIns) : IDisposable
{
    /// <summary>
    /// Answers any alerts still open on apps this test started, so none keeps the dialog lock for
    /// the next test.
    /// </summary>
    public void Dispose() => CloseAlerts();

    // Work offline from the flyout's status dot, then edit member 102's cellphone as the member details page does.
    static void EditMemberOffline(HeadlessApp app, TextScreen screen, string cellphone)
    {
        // The flyout's status dot reads "Online"; tapping it asks for confirmation, which is
        // answered before editing.
        screen.Execute("menu");
        screen.Execute("tap Online");
        WaitForAlert(app, "Work Offline").Answer("Work Offline");
        app.Settle();
        // The page model is built from the app's own services without navigating, and LoadMember
        // hands it member 102 directly.
        var details = ActivatorUtilities.CreateInstance<AffiliateMemberDetailsPageModel>(app.MauiApp.Services);
        details.LoadMember(new MemberItem { MemberId = 102, FullName = "Ben Stick", IdNumber = "9002025000082", Cellphone = "0820000102" });
        details.Cellphone = cellphone;
        // Saving asks "Confirm" first and shows "Saved" after, so the two alerts are answered in
        // that order.
        details.SavePersonalInfoCommand.Execute(null);
        WaitForAlert(app, "Confirm").Answer("Save");
        WaitForAlert(app, "Saved").Answer("OK");
        app.Settle();
    }

    [Fact]
    public async Task Hard_sync_overwrites_local_data_with_the_servers()
    {
        var (app, screen) = await SignInAffiliateAdminAsync(standIns, "aa-hard@j2.test");
        SyncNow(app);
        using (var db = Db(app))
        {
            // A local-only rename, committed before the hard sync so there is a local change for
            // it to overwrite.
            db.SqliteLeagues.Single(l => l.LeagueId == 1).LeagueName = "Renamed here";
            db.SaveChanges();
        }

        screen.Execute("menu");
        screen.Execute("tap SyncNowButton");
        // The title includes the warning sign followed by the emoji variation selector, and it has
        // to match exactly.
        WaitForAlert(app, "⚠\uFE0F Hard Sync").Answer("Hard Sync");
        WaitForAlert(app, "Hard Sync Complete").Answer("OK");

        using var check = Db(app);
        // "Premier Men" is the server's name for league 1, so the local rename is gone.
        Assert.Equal("Premier Men", check.SqliteLeagues.Single(l => l.LeagueId == 1).LeagueName);
    }

    [Fact]
    public async Task Provisional_player_on_a_team_sheet_comes_back_with_his_name_after_hard_sync()
    {
        // Northgate HC (affiliate 1) on the SQL stand-in, so the new member gets an affiliate member row there.
        await standIns.SqlAsync("INSERT INTO AssociationFederations (AssociationId, Name) SELECT 1, 'Federation' WHERE NOT EXISTS (SELECT 1 FROM AssociationFederations)");
        await standIns.SqlAsync("INSERT INTO AssociationFederationAffiliates (AssociationFederationAffiliateId, AssociationFederationId, Name) SELECT 1, (SELECT MIN(AssociationFederationId) FROM AssociationFederations), 'Northgate HC' " +
            "WHERE NOT EXISTS (SELECT 1 FROM AssociationFederationAffiliates WHERE AssociationFederationAffiliateId = 1)");
        await SeedAsync(standIns);
        // A Guid in the email gives a new user on each run against the shared store.
        var email = $"tt-sheet-{Guid.NewGuid():N}@j2.test";
        await standIns.UserAsync(email, "Pass#1234", "TechTable");
        // A TechTable user is signed in by hand rather than through the affiliate admin helper;
        // adding the app to Started lets Dispose answer its alerts.
        var (app, screen) = standIns.StartApp();
        Started.Add(app);
        StandIns.SignIn(app, screen, email, "Pass#1234");
        SyncNow(app);
        // Appends up to six letters taken from the Guid's hex digits, e.g. hex "3f2a9b0c…" gives
        // "fabc…", so the name differs between runs.
        var name = "Pia" + new string(Guid.NewGuid().ToString("N").Where(char.IsLetter).Take(6).ToArray());
        // Each command is followed by Settle so the next one acts on the updated page.
        foreach (var line in new[] { "go techtablefixturedetail?fixtureId=501", "tap Provision Player", $"type Enter first name {name}", "type Enter surname Newby", "tap Create Player", "answer Create" })
        { screen.Execute(line); app.Settle(); }
        WaitForAlert(app, "Success").Answer("OK");
        app.Settle();

        screen.Execute("menu");
        screen.Execute("tap SyncNowButton");
        WaitForAlert(app, "⚠\uFE0F Hard Sync").Answer("Hard Sync");
        WaitForAlert(app, "Hard Sync Complete").Answer("OK");
        // Navigating again reloads the team sheet from what the hard sync left on the device.
        screen.Execute("go techtablefixturedetail?fixtureId=501");
        app.Settle();
        Assert.Contains($"{name} Newby", screen.Render());
    }

    [Fact]
    public async Task Change_made_offline_is_journalled_and_uploaded_on_going_back_online()
    {
        var (app, screen) = await SignInAffiliateAdminAsync(standIns, "aa-offline@j2.test");
        SyncNow(app);

        EditMemberOffline(app, screen, "0831110001");

        // Single needs exactly one Member journal row; NotEqual(true, …) accepts both false and
        // null.
        using (var db = Db(app))
            Assert.NotEqual(true, db.SqliteEntityUpdates.Single(u => u.EntityUpdated == "Member").IsSyncToSqlServerSuccess);
        // Before going back online the server does not yet have the new number.
        Assert.DoesNotContain("0831110001", standIns.ApiRows("Member").ToJsonString());

        screen.Execute("menu");
        // Tapping the forced-offline dot takes the app back online, which starts the journal
        // upload and the reconnection sync.
        screen.Execute("tap Offline Forced");
        // Back online the journal is uploaded, and the reconnection's sync offers the pending change too (its download is
        // declined here). Both read the affiliate admins anew at once; the one that reads while the other rewrites them
        // finds none and sends nothing. So the test waits for what it asserts on, and for the sync's end, answering as a user would.
        var sync = app.MauiApp.Services.GetRequiredService<CalraNex.Services.IDataSyncDownService>();
        // Latched with |= below, so once the "Upload Complete" alert has been answered later
        // passes cannot clear it.
        var journalDone = false;
        // Opens a new context on each call so it sees what the upload has committed; every
        // condition must hold together, including that no sync is still running.
        bool Uploaded()
        {
            using var db = Db(app);
            return standIns.ApiRows("Member").ToJsonString().Contains("0831110001") && journalDone && !sync.IsSyncing
                && db.SqliteEntityUpdates.Single(u => u.EntityUpdated == "Member").IsSyncToSqlServerSuccess == true
                && db.SqliteCurrentSeasonMembers.Single(m => m.MemberId == 102).SyncRequired != true;
        }
        // A 60-second limit; the loop also ends on timeout and the asserts below then report which
        // condition failed.
        var end = Environment.TickCount64 + 60000;
        while (!Uploaded() && Environment.TickCount64 < end)
        {
            // Answers at most one reconnection alert per pass, then runs one dispatcher item for
            // up to 50 ms.
            journalDone |= AnswerReconnection(app);
            app.Dispatcher.RunOne(50);
        }

        Assert.Contains("0831110001", standIns.ApiRows("Member").ToJsonString());
        using var check = Db(app);
        Assert.True(check.SqliteEntityUpdates.Single(u => u.EntityUpdated == "Member").IsSyncToSqlServerSuccess);
        Assert.NotEqual(true, check.SqliteCurrentSeasonMembers.Single(m => m.MemberId == 102).SyncRequired);
    }

    [Fact]
    public async Task Pending_member_change_is_listed_for_review_and_can_be_discarded()
    {
        var (app, screen) = await SignInAffiliateAdminAsync(standIns, "aa-discard@j2.test");
        SyncNow(app);
        EditMemberOffline(app, screen, "0831110002");
        var review = app.MauiApp.Services.GetRequiredService<AffiliateAdminSyncUpPageModel>();

        // Settle lets the load finish before Members is read.
        review.LoadCommand.Execute(null);
        app.Settle();
        Assert.Equal(102, Assert.Single(review.Members).MemberId);
        // Discarding asks for confirmation through the "Discard Members" alert.
        review.DiscardMembersCommand.Execute(null);
        WaitForAlert(app, "Discard Members").Answer("Discard");
        app.Settle();

        // After the discard nothing is pending, the member's flag is no longer true, and the
        // number never reached the server.
        Assert.True(review.HasNoPendingSync);
        using var db = Db(app);
        Assert.NotEqual(true, db.SqliteCurrentSeasonMembers.Single(m => m.MemberId == 102).SyncRequired);
        Assert.DoesNotContain("0831110002", standIns.ApiRows("Member").ToJsonString());
    }

    [Fact]
    public async Task Pending_uploads_page_lists_the_journal_and_clears_it()
    {
        var (app, screen) = await SignInAffiliateAdminAsync(standIns, "aa-pending@j2.test");
        SyncNow(app);
        EditMemberOffline(app, screen, "0831110003");

        screen.Execute("go techtableadminpendinguploads");
        app.Settle();
        // The page's BindingContext is its page model, which the route navigation above has just
        // created.
        var model = (PendingUploadsPageModel)app.CurrentPage.BindingContext;
        Assert.Equal("Member", Assert.Single(model.FilteredItems).EntityUpdated);
        // Clearing empties both the listed items and the SqliteEntityUpdates table.
        model.ClearAllPendingCommand.Execute(null);
        app.Settle();

        Assert.Empty(model.FilteredItems);
        using var db = Db(app);
        Assert.Empty(db.SqliteEntityUpdates);
    }

    [Fact]
    public void Team_members_on_the_device_outlast_the_next_start()
    {
        // The app is started without a sign-in, so only the row added below is on the device.
        var (app, _) = standIns.StartApp();
        Started.Add(app);
        using (var db = Db(app))
        {
            // A team member row marked as still needing upload, which the startup migrations must
            // keep.
            db.SqliteAffiliateLeagueMembers.Add(new WelvaDor.Data.Models.Sqlite.SqliteAffiliateLeagueMember { AffiliateLeagueMemberV1Id = 9901, AffiliateLeagueV1Id = 11, AffiliateMemberV1Id = 201, CalendarSeasonId = 3, SyncRequired = true });
            db.SaveChanges();
        }

        // What App runs at every start, before any download.
        var migrations = app.MauiApp.Services.GetRequiredService<CalraNex.Services.IDataSyncDownService>();
        // The migrations run on a pool thread while RunUntil pumps the app's dispatcher until that
        // task has ended.
        app.Dispatcher.RunUntil(Task.Run(async () => { await migrations.RunStartupMigrationsAsync(); return 0; }));

        using var check = Db(app);
        Assert.Equal(9901, check.SqliteAffiliateLeagueMembers.Single().AffiliateLeagueMemberV1Id);
    }

    [Fact]
    public async Task Upload_now_at_start_sends_a_pending_member_before_the_session_is_loaded()
    {
        await SeedAsync(standIns); // the server's affiliate admin rows say which affiliates' members go up
        var (app, _) = standIns.StartApp();
        Started.Add(app);
        using (var db = Db(app))
        {
            // A current season 3 and a pending member of affiliate 1, with no signed-in session.
            db.AddRange(new WelvaDor.Data.Models.Sqlite.SqliteCalendarSeason { CalendarSeasonId = 3, Name = "2026", Description = "2026", IsCurrent = true, Ccyy = 2026 },
                new WelvaDor.Data.Models.Sqlite.SqliteCurrentSeasonMember { MemberId = 9902, AssociationFederationAffiliateId = 1, CalendarSeasonId = 3, Cellphone = "0839990202", SyncRequired = true });
            db.SaveChanges();
        }

        // What "Upload Now" on the pending-uploads prompt runs, before the download loads the session.
        var upload = app.MauiApp.Services.GetRequiredService<CalraNex.Services.IDataSyncUpService>();
        // RunUntil gives back the upload's bool result, which must be true.
        Assert.True(app.Dispatcher.RunUntil(Task.Run(upload.RunAffiliateAdminSyncUpAsync)));
        Assert.Contains(standIns.ApiRows("Member"), r => (int?)r?["memberId"] == 9902 && (string?)r?["cellphone"] == "0839990202");
    }

    [Fact]
    public async Task Uploading_one_team_sheet_leaves_another_fixtures_players_pending()
    {
        // "Later" skips the download, so the device holds only the fixtures and team sheets added
        // below.
        var (app, _) = await SignInAffiliateAdminAsync(standIns, "aa-sheets@j2.test");
        WaitForAlert(app, "Sync Data").Answer("Later");
        app.Settle();
        // Declared outside the using block so the same entity list can be handed to the upload
        // after the context is disposed.
        List<WelvaDor.Data.Models.Sqlite.SqliteFixtureMember> sheetA;
        using (var db = Db(app))
        {
            // Two fixtures, each with affiliate league 11 on one side: 9911 at home, 9912 away.
            db.AddRange(new WelvaDor.Data.Models.Sqlite.SqliteFederationFixture { FederationFixtureId = 9911, CalendarSeasonId = 3, FixtureDateTime = new DateTime(2026, 12, 19), AffiliateLeagueId_Home = 11, AffiliateLeagueId_Away = 21 },
                new WelvaDor.Data.Models.Sqlite.SqliteFederationFixture { FederationFixtureId = 9912, CalendarSeasonId = 3, FixtureDateTime = new DateTime(2026, 12, 20), AffiliateLeagueId_Home = 21, AffiliateLeagueId_Away = 11 });
            sheetA = [new() { FixtureMemberId = 99110, FederationFixtureId = 9911, IsHomeTeam = true, AffiliateLeagueV1Id = 11, AffiliateMemberV1Id = 201, SyncRequired = true }];
            // One pending fixture member per fixture; only the first is passed to the upload.
            db.AddRange(sheetA[0], new WelvaDor.Data.Models.Sqlite.SqliteFixtureMember { FixtureMemberId = 99120, FederationFixtureId = 9912, AffiliateLeagueV1Id = 11, AffiliateMemberV1Id = 202, SyncRequired = true });
            db.SaveChanges();
        }

        var upload = app.MauiApp.Services.GetRequiredService<CalraNex.Services.IDataSyncUpService>();
        Assert.True(app.Dispatcher.RunUntil(Task.Run(() => upload.SyncUpFixtureMembersAsync(sheetA))));

        using var check = Db(app);
        // Ids from 99110 up pick out just these two rows; AsEnumerable moves the tuple projection
        // into memory, and a null SyncRequired counts as false, so (99110, false) is uploaded and
        // (99120, true) is still pending.
        Assert.Equal([(99110, false), (99120, true)], check.SqliteFixtureMembers.Where(m => m.FixtureMemberId >= 99110).OrderBy(m => m.FixtureMemberId).AsEnumerable().Select(m => (m.FixtureMemberId, m.SyncRequired == true)));
    }
}
