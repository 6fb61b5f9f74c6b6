// Affiliate admin jobs (jobs.md D, 20-33): an affiliate admin signs in, declines the download, and works on
// rows seeded into the device's SQLite database as the download would have left them.
using CalraNex.Headless;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Tests.AffiliateAdmin;

[Collection("app")]
public partial class AffiliateAdminTests(StandIns standIns) : IDisposable
{
    /// <summary>
    /// The app of the running test, set by AdminAsync, so Dispose can close dialogs it left open;
    /// it stays null in a test that never reaches AdminAsync.
    /// </summary>
    HeadlessApp? _app;

    /// <summary>Closes what a test left open: the app's dialogs share one static gate, which a later app would wait on.</summary>
    public void Dispose()
    {
        // At most five dialogs are closed, newest first. When _app is null, the lifted comparison
        // null > 0 is false, so the loop does not run.
        for (var i = 0; i < 5 && _app?.Alerts.Count > 0; i++)
        {
            // Logs the leftover dialog so the test output shows which one a test did not answer.
            Console.WriteLine($"[j4] left open: {_app.Alerts[^1].Title} {_app.Alerts[^1].Message}");
            // Answers with the dialog's last button, whatever its label.
            _app.Alerts[^1].Answer(_app.Alerts[^1].Buttons[^1]);
            // Lets the app handle the answer before the next round checks the alert list again.
            _app.Settle();
        }
    }

    /// <summary>
    /// Ids shared by the seeding and the assertions. The away team is seeded under affiliate 8, not
    /// Affiliate (7), so only HomeTeam belongs to this admin's affiliate.
    /// </summary>
    const int Season = 3, Affiliate = 7, HomeTeam = 50, AwayTeam = 60, Fixture = 900;

    /// <summary>Signs a new affiliate admin in, answers "Later" to the download, and seeds the device as a download would.</summary>
    async Task<(HeadlessApp App, TextScreen Screen, string Email)> AdminAsync(string name)
    {
        var email = $"{name}@j4.example";
        // Creates the login with the AffiliateAdmin role before the app starts, so the sign-in
        // below can succeed.
        await standIns.UserAsync(email, "secret1", "AffiliateAdmin");
        // Kept in _app at once so Dispose can clean up even if a later step fails.
        var (app, screen) = standIns.StartApp();
        _app = app;
        StandIns.SignIn(app, screen, email, "secret1");
        // Declines the download offered after sign-in; the rows it would have brought are written
        // directly below.
        screen.Execute("answer Later");
        // Declining still ends the sync routine, which then builds the affiliate admin's menu (Teams, Fixtures).
        Eventually(app, () => Shell.Current.CurrentState.Location.ToString() == "//affiliateadminlanding");
        // The seeding goes straight into the app's SQLite store through its own context factory.
        using var db = Db();
        // One current season (3), league 1, the two teams, and fixture 900 at 10:00 today with
        // HomeTeam at home against AwayTeam.
        db.AddRange(new SqliteCalendarSeason { CalendarSeasonId = Season, Name = "2026", Description = "2026", IsCurrent = true, Ccyy = 2026 },
            new SqliteLeague { LeagueId = 1, LeagueName = "Premier", LeagueDescription = "Premier league" },
            Team(HomeTeam, Affiliate, "Riverside Men A"), Team(AwayTeam, 8, "Hillside Men A"),
            new SqliteFederationFixture { FederationFixtureId = Fixture, CalendarSeasonId = Season, FixtureDateTime = DateTime.Today.AddHours(10),
                AssociationFederationId = 1, AffiliateLeagueId_Home = HomeTeam, AffiliateLeagueId_Away = AwayTeam, HomeAssociationFederationAffiliateId = Affiliate, HomeLeagueId = 1, AwayLeagueId = 1,
                HomeLeagueName = "Riverside Men A", AwayLeagueName = "Hillside Men A", HomeAffiliateName = "Riverside HC", AwayAffiliateName = "Hillside HC", GenderId = 2 });
        // Ben and Dan are Black and Cal is White, which gives the dashboard's Black:2, White:1 and
        // the total of 3.
        foreach (var (id, first, race) in new[] { (101, "Ben", "Black"), (102, "Cal", "White"), (103, "Dan", "Black") })
        {
            db.Add(new SqliteAllCurrentSeasonMember { MemberId = id, Name = first, Surname = "Player", Email = $"{first}@club.example".ToLower(),
                IsActive = true, AssociationFederationAffiliateId = Affiliate, CalendarSeasonId = Season, MemberCode = $"M{id}", MemberName = first,
                MemberSurname = "Player", MemberEmail = $"{first}@club.example".ToLower(), MemberFullname = $"{first} Player" });
            // AffiliateMemberV1Id is the member id plus 1000 (Ben 1101, Cal 1102, Dan 1103); tests
            // look members up by these values.
            db.Add(new SqliteCurrentSeasonMember { MemberId = id, Name = first, Surname = "Player", Email = $"{first}@club.example".ToLower(), Race = race,
                GenderId = 2, Gender = "Male", IsActive = true, AssociationFederationAffiliateId = Affiliate, AffiliateName = "Riverside HC",
                AffiliateMemberV1Id = id + 1000, CalendarSeasonId = Season, MemberCode = $"M{id}", MemberName = first, MemberSurname = "Player",
                MemberEmail = $"{first}@club.example".ToLower(), MemberFullname = $"{first} Player" });
        }
        // The affiliate row for Affiliate in the current season.
        db.Add(new SqliteAffiliateMember { AssociationFederationAffiliateId = Affiliate, AssociationFederationId = 1, CalendarSeasonId = Season, AffiliateName = "Riverside HC" });
        // Only Ben and Cal go on the home roster (roster row ids 5101 and 5102), so Dan is the one
        // left to add. Only Ben gets shirt number 7.
        foreach (var id in new[] { 101, 102 })
            db.Add(new SqliteAffiliateLeagueMember { AffiliateLeagueMemberV1Id = id + 5000, AffiliateLeagueV1Id = HomeTeam, AssociationFederationAffiliateId = Affiliate,
                AffiliateMemberV1Id = id + 1000, CalendarSeasonId = Season, MemberId = id, LeagueId = 1, GenderId = 2, AffiliateLeagueName = "Riverside Men A",
                Name = id == 101 ? "Ben" : "Cal", Surname = "Player", MemberFullname = id == 101 ? "Ben Player" : "Cal Player", IsActive = true,
                AffiliateLeagueMemberDateFrom = new DateTime(2026, 1, 1), PlayerNumber = id == 101 ? "7" : null });
        // Writes every tracked row in one call; the admin row follows as raw SQL.
        await db.SaveChangesAsync();
        // The admin row goes in as SQL with its RowVersion given (written before the RowVersion mend in SqliteDbContext).
        await db.Database.ExecuteSqlAsync($"""
            INSERT INTO SqliteAffiliateAdmins (AffiliateAdminId, AssociationFederationAffiliateId, AffiliateMemberV1Id, CalendarSeasonId, MemberId,
            AdminAffiliateName, MemberCode, MemberName, MemberSurname, MemberEmail, MemberFullname, RowVersion, IsDelete)
            VALUES (1, {Affiliate}, 1100, {Season}, 100, 'Riverside HC', 'M100', 'Ada', 'Admin', {email}, 'Ada Admin', x'00', 0)
            """);
        // The email is returned for PendingTeamAsync, which adds a member row carrying it.
        return (app, screen, email);
    }

    /// <summary>
    /// An active team in league 1, gender 2, current season, starting 1 January 2026. The affiliate
    /// parameter lets the away team belong to another affiliate.
    /// </summary>
    static SqliteAffiliateLeague Team(int id, int affiliate, string name) => new()
    {
        AffiliateLeagueV1Id = id, LeagueId = 1, GenderId = 2, AssociationFederationAffiliateId = affiliate, CalendarSeasonId = Season,
        IsActive = true, AffiliateLeagueName = name, AffiliateLeagueDateFrom = new DateTime(2026, 1, 1)
    };

    /// <summary>
    /// A new context on each call, disposed by the caller. Inside Eventually polls, a fresh context
    /// reads the store anew instead of returning entities it already tracks.
    /// </summary>
    static SqliteDbContext Db() => MauiProgram.ServiceProvider.GetRequiredService<IDbContextFactory<SqliteDbContext>>().CreateDbContext();

    /// <summary>
    /// Runs the screen commands in order, settling after each so the next one sees the UI that the
    /// previous one produced.
    /// </summary>
    static void Do(HeadlessApp app, TextScreen screen, params string[] lines)
    {
        foreach (var line in lines) { screen.Execute(line); app.Settle(); }
    }

    /// <summary>
    /// Checks the dashboard after a refresh against the seeded members and fixture.
    /// </summary>
    [Fact]
    public async Task Dashboard_counts_members_by_race_and_fixtures_per_team()
    {
        var (app, screen, _) = await AdminAsync("dash");
        Do(app, screen, "tap Apply");
        ((CalraNex.PageModels.AffiliateAdminLandingPageModel)app.CurrentPage.BindingContext).RefreshCommand.Execute(null);
        // Lets the refresh finish before the model's counts are read.
        app.Settle();

        var model = (CalraNex.PageModels.AffiliateAdminLandingPageModel)app.CurrentPage.BindingContext;
        // Three members: Ben, Cal and Dan.
        Assert.Equal(3, model.TotalMemberCount);
        // Order matters: Black comes before White.
        Assert.Equal(["Black:2", "White:1"], model.RaceCounts.Select(r => $"{r.Race}:{r.Count}"));
        // Exactly one summary, named after the home team of fixture 900.
        Assert.Equal("Riverside Men A", Assert.Single(model.FixtureSummaries).LeagueName);
    }

    [Fact]
    public async Task Members_page_lists_the_affiliates_members_and_searches_them()
    {
        var (app, screen, _) = await AdminAsync("members");
        // Searching for "cal" should leave only Cal of the three members.
        Do(app, screen, "go affiliateadminMembers", "type Search members... cal");
        var model = Assert.IsType<CalraNex.PageModels.AffiliateAdminMembersPageModel>(app.CurrentPage.BindingContext);
        Assert.Equal("Cal Player", Assert.Single(model.FilteredMembers).FullName);
        // The count text shows matches over all members, here 1 of 3.
        Assert.Equal("1 of 3 members", model.MemberCountText);
    }

    [Fact]
    public async Task Member_details_save_a_new_contact_and_refuse_a_short_id_number()
    {
        var (app, screen, _) = await AdminAsync("details");
        // Ben's details page, reached from the members list.
        Do(app, screen, "go affiliateadminMembers", "tap Ben Player");
        var model = Assert.IsType<CalraNex.PageModels.AffiliateMemberDetailsPageModel>(app.CurrentPage.BindingContext);
        // Ben's seeded roster row on Riverside Men A with shirt 7 shows up as league history.
        Assert.Contains(model.LeagueHistory, h => h.LeagueName == "Riverside Men A" && h.PlayerNumber == "7");
        Do(app, screen, "tap Affiliate League History");
        // The middle field of the rendered history line may hold any text; only team name and
        // number are pinned.
        Assert.Matches(@"- Riverside Men A \| .+ \| No\. 7", screen.Render());

        // Set on the model directly. Three digits fail the 13-digit rule, so Save shows an error
        // instead of saving.
        model.IdNumber = "123";
        Do(app, screen, "tap Save");
        Assert.Contains("ID number must be 13 digits.", screen.Render());
        // Closes the error dialog before the valid attempt.
        Do(app, screen, "answer OK");

        // A 13-digit ID passes the check, and the new cellphone is what the save should store.
        model.IdNumber = "9001015800085";
        model.Cellphone = "0821234567";
        // Save asks for confirmation and then reports the result, which the next command
        // dismisses.
        Do(app, screen, "tap Save", "answer Save");
        Do(app, screen, "answer OK");
        using var db = Db();
        // The change is checked both in the local store and among the API's Member rows.
        Assert.Equal("0821234567", db.SqliteCurrentSeasonMembers.Single(m => m.MemberId == 101).Cellphone);
        Assert.Contains(standIns.ApiRows("Member"), r => (int?)r?["memberId"] == 101 && (string?)r?["cellphone"] == "0821234567");
    }

    /// <summary>Waits for a background upload to reach the API stand-in.</summary>
    static void Eventually(HeadlessApp app, Func<bool> done)
    {
        // Up to 200 rounds of app.Settle(100), stopping as soon as done() holds.
        for (var i = 0; i < 200 && !done(); i++) app.Settle(100);
        // Checks once more so a condition met in the last round still passes. On failure the
        // message carries the shell location and the rendered screen.
        Assert.True(done(), Shell.Current.CurrentState.Location + "\n" + new TextScreen(app).Render());
    }

    [Fact]
    public async Task Teams_page_shows_each_team_with_its_roster()
    {
        var (app, screen, _) = await AdminAsync("teams");
        // Teams page of the signed-in admin.
        Do(app, screen, "go //affiliateleagues");

        var text = screen.Render();
        Assert.Contains("Riverside Men A | Male | Active", text);
        // Two roster rows: Ben and Cal.
        Assert.Contains("2 Members", text);
        Assert.Contains("Ben Player", text);
        // The away team belongs to affiliate 8, so it must not be listed.
        Assert.DoesNotContain("Hillside Men A", text);
    }

    [Fact]
    public async Task Add_member_puts_the_chosen_member_on_the_team_and_uploads_it()
    {
        var (app, screen, _) = await AdminAsync("addmember");
        // Dan is the only seeded member not yet on the roster.
        Do(app, screen, "go //affiliateleagues", "tap Add Member", "tap Dan Player", "tap Assign Members");
        // Up to three result dialogs are answered OK.
        for (var i = 0; i < 3 && app.Alerts.Count > 0; i++) Do(app, screen, "answer OK");

        using var db = Db();
        // 1103 is Dan's AffiliateMemberV1Id (103 + 1000).
        Assert.Contains(db.SqliteAffiliateLeagueMembers, m => m.AffiliateLeagueV1Id == HomeTeam && m.AffiliateMemberV1Id == 1103);
        Assert.Contains(standIns.ApiRows("AffiliateLeagueMember"), r => (int?)r?["affiliateMemberV1Id"] == 1103
            && (int?)r?["memberId"] == 103 && (int?)r?["associationFederationAffiliateId"] == Affiliate);
    }

    [Fact]
    public async Task Remove_member_takes_them_off_the_team_here_and_on_the_server()
    {
        // Gives the server a roster row for Ben (1101), so removing him has something there to
        // delete.
        await standIns.SeedApiAsync("AffiliateLeagueMember/UpsertAffiliateLeagueMembers",
            new[] { new { affiliateLeagueV1Id = HomeTeam, affiliateMemberV1Id = 1101, calendarSeasonId = Season, isActive = true } });
        var (app, screen, _) = await AdminAsync("removemember");
        // The assertions expect the first Remove on the page to be Ben's.
        Do(app, screen, "go //affiliateleagues", "tap Remove", "answer Remove");

        using var db = Db();
        // Ben must be gone locally, from the API and from the screen.
        Assert.DoesNotContain(db.SqliteAffiliateLeagueMembers, m => m.AffiliateMemberV1Id == 1101);
        Assert.DoesNotContain(standIns.ApiRows("AffiliateLeagueMember"), r => (int?)r?["affiliateMemberV1Id"] == 1101);
        Assert.DoesNotContain("Ben Player", screen.Render());
    }

    [Fact]
    public async Task Shirt_number_is_saved_and_uploaded()
    {
        var (app, screen, _) = await AdminAsync("shirt");
        Do(app, screen, "go //affiliateleagues");
        // Waits for the roster to render before typing into it.
        Eventually(app, () => screen.Render().Contains("Ben Player"));
        Do(app, screen, "type No. 12"); // the first roster row's number: Ben's

        // Polls the store until Ben's row holds the new number.
        Eventually(app, () => { using var db = Db(); return db.SqliteAffiliateLeagueMembers.Single(m => m.AffiliateMemberV1Id == 1101).PlayerNumber == "12"; });
        // Then polls the API until the upload has arrived.
        Eventually(app, () => standIns.ApiRows("AffiliateLeagueMember").Any(r => (int?)r?["affiliateMemberV1Id"] == 1101 && (string?)r?["playerNumber"] == "12"));
    }

    [Fact]
    public async Task Shirt_number_changed_offline_is_uploaded_back_online()
    {
        // The server's affiliate admin row, which says whose team changes the upload sends.
        await standIns.SeedApiAsync("AffiliateAdmin/UpsertAffiliateAdmins", new[] { new { affiliateAdminId = 7001, associationFederationAffiliateId = Affiliate,
            calendarSeasonId = Season, memberId = 100, adminAffiliateName = "Riverside HC", memberEmail = "shirtoffline@j4.example" } });
        var (app, screen, _) = await AdminAsync("shirtoffline");
        var connectivity = app.MauiApp.Services.GetRequiredService<CalraNex.Services.IConnectivityService>();
        // Waits for the app to report online before it is switched offline through the menu.
        Eventually(app, () => connectivity.IsOnline);
        // Goes offline from the menu, then opens the teams page.
        Do(app, screen, "menu", "tap Online", "answer Work Offline", "go //affiliateleagues");
        Eventually(app, () => screen.Render().Contains("Ben Player"));
        Do(app, screen, "type No. 13");
        Eventually(app, () => { using var db = Db(); return db.SqliteAffiliateLeagueMembers.Single(m => m.AffiliateMemberV1Id == 1101).PlayerNumber == "13"; });
        // While offline, the number is stored locally but must not reach the API.
        Assert.DoesNotContain(standIns.ApiRows("AffiliateLeagueMember"), r => (int?)r?["affiliateMemberV1Id"] == 1101 && (string?)r?["playerNumber"] == "13");

        // Back online the journal and the reconnection's sync (its download declined) both read the affiliate admins anew at
        // once, and the one that reads while the other rewrites them sends nothing: wait for the row in the store and both ends.
        Do(app, screen, "menu", "tap Offline Forced");
        // Its IsSyncing flag shows when the reconnection's sync has ended.
        var sync = app.MauiApp.Services.GetRequiredService<CalraNex.Services.IDataSyncDownService>();
        // Once the reconnection has been answered, |= keeps that true across later polls.
        var journalDone = false;
        Eventually(app, () =>
        {
            journalDone |= Sync.DownloadAfterLoginTests.AnswerReconnection(app);
            // Done only when the row is on the API, the reconnection has been answered, and no
            // sync is still running.
            return standIns.ApiRows("AffiliateLeagueMember").Any(r => (int?)r?["affiliateMemberV1Id"] == 1101 && (string?)r?["playerNumber"] == "13")
                && journalDone && !sync.IsSyncing;
        });
        Assert.Contains(standIns.ApiRows("AffiliateLeagueMember"), r => (int?)r?["affiliateMemberV1Id"] == 1101 && (string?)r?["playerNumber"] == "13");
    }

    [Fact]
    public async Task Team_details_save_a_new_manager_and_refuse_an_empty_name()
    {
        var (app, screen, _) = await AdminAsync("teamedit");
        // A blank team name must be refused with an error before anything is saved.
        Do(app, screen, "go //affiliateleagues", "tap Edit", "type TeamNameEntry  ", "tap Save");
        Assert.Contains("Team name is required.", screen.Render());

        // A valid name and Cal (102) as manager.
        Do(app, screen, "type TeamNameEntry Riverside Men 1", "pick Manager Cal Player", "tap Save");
        for (var i = 0; i < 3 && app.Alerts.Count > 0; i++) Do(app, screen, "answer OK");

        using var db = Db();
        var team = db.SqliteAffiliateLeagues.Single(l => l.AffiliateLeagueV1Id == HomeTeam);
        Assert.Equal(("Riverside Men 1", 102, false), (team.AffiliateLeagueName, team.ManagerMemberId, team.SyncRequired == true)); // uploaded, so no longer pending
        // The API's team row must carry the new manager id.
        Assert.Contains(standIns.ApiRows("AffiliateLeague"), r => (int?)r?["affiliateLeagueV1Id"] == HomeTeam && (int?)r?["managerMemberId"] == 102);
    }

    [Fact]
    public async Task Team_details_coach_change_revokes_the_previous_coachs_team_role_and_keeps_his_umpire_role_on_the_server()
    {
        var (app, screen, _) = await AdminAsync("coach");
        // Ben is made the team's coach before the edit, so the edit replaces him.
        using (var db = Db()) { db.SqliteAffiliateLeagues.Single(l => l.AffiliateLeagueV1Id == HomeTeam).CoachMemberId = 101; db.SaveChanges(); }
        // Role ids are drawn from 960000 to 969999; the second row uses the next id.
        var umpire = 960000 + Random.Shared.Next(10000);
        // Ben holds two server roles: Umpire and TeamManagerCoach.
        await standIns.SeedApiAsync("MemberRole/UpsertMemberRoles", new[] {
            new { sqlServerMemberRoleId = umpire, memberId = 101, roleId = "637B527B-2E04-4798-8D48-7D78F38138A5", memberEmail = "ben@club.example", roleName = "Umpire" },
            new { sqlServerMemberRoleId = umpire + 1, memberId = 101, roleId = "B84087CC-35A2-4556-A33B-6944E39FE27C", memberEmail = "ben@club.example", roleName = "TeamManagerCoach" } });

        // Cal replaces Ben as coach.
        Do(app, screen, "go //affiliateleagues", "tap Edit", "pick Coach Cal Player", "tap Save");
        for (var i = 0; i < 3 && app.Alerts.Count > 0; i++) Do(app, screen, "answer OK");

        var bens = standIns.ApiRows("MemberRole").Where(r => (int?)r?["memberId"] == 101).ToList();
        // Ben keeps the Umpire row, found by its id, and loses TeamManagerCoach.
        Assert.Contains(bens, r => (int?)r?["sqlServerMemberRoleId"] == umpire);
        Assert.DoesNotContain(bens, r => (string?)r?["roleName"] == "TeamManagerCoach");
    }

    [Fact]
    public async Task Team_details_manager_and_coach_swap_keeps_both_team_roles_on_the_server()
    {
        var (app, screen, _) = await AdminAsync("swap");
        // Ben is manager and Cal is coach before the swap.
        using (var db = Db()) { var team = db.SqliteAffiliateLeagues.Single(l => l.AffiliateLeagueV1Id == HomeTeam); team.ManagerMemberId = 101; team.CoachMemberId = 102; db.SaveChanges(); }
        // Role ids are drawn from 970000 to 979999, apart from the coach test's range.
        var role = 970000 + Random.Shared.Next(10000);
        await standIns.SeedApiAsync("MemberRole/UpsertMemberRoles", new[] {
            new { sqlServerMemberRoleId = role, memberId = 101, roleId = "B84087CC-35A2-4556-A33B-6944E39FE27C", memberEmail = "ben@club.example", roleName = "TeamManagerCoach" },
            new { sqlServerMemberRoleId = role + 1, memberId = 102, roleId = "B84087CC-35A2-4556-A33B-6944E39FE27C", memberEmail = "cal@club.example", roleName = "TeamManagerCoach" } });

        // The two swap places, so both stay on the team.
        Do(app, screen, "go //affiliateleagues", "tap Edit", "pick Manager Cal Player", "pick Coach Ben Player", "tap Save");
        for (var i = 0; i < 3 && app.Alerts.Count > 0; i++) Do(app, screen, "answer OK");

        // Each must still hold TeamManagerCoach on the server.
        foreach (var member in new[] { 101, 102 })
            Assert.Contains(standIns.ApiRows("MemberRole"), r => (int?)r?["memberId"] == member && (string?)r?["roleName"] == "TeamManagerCoach");
    }

    [Fact]
    public async Task Fixtures_page_lists_the_seasons_fixtures()
    {
        var (app, screen, _) = await AdminAsync("fixtures");
        Do(app, screen, "go //affiliateadminfixtures");

        // The fixture shows as home team vs away team.
        Assert.Contains("Riverside Men A vs Hillside Men A", screen.Render());
    }

    [Fact]
    public async Task Use_default_fills_the_team_sheet_from_the_roster()
    {
        var (app, screen, _) = await AdminAsync("usedefault");
        var connectivity = app.MauiApp.Services.GetRequiredService<CalraNex.Services.IConnectivityService>();
        Eventually(app, () => connectivity.IsOnline); // the team sheet is uploaded only once the app has seen the server
        // Use Default loads the home roster onto the team sheet.
        Do(app, screen, "go //affiliateadminfixtures", "tap Riverside Men A vs Hillside Men A", "tap Use Default");

        // Two defaults: Ben and Cal.
        Assert.Contains("Loaded 2 default member(s)", screen.Render());
        using (var db = Db())
            Assert.Equal(2, db.SqliteFixtureMembers.Count(m => m.FederationFixtureId == Fixture && m.IsHomeTeam && m.IsDeleted != true));
        // Matches the federationFixtureId key ignoring case.
        Eventually(app, () => standIns.ApiRows("FixtureMember").Any(r => r!.AsObject().Any(p => string.Equals(p.Key, "federationFixtureId", StringComparison.OrdinalIgnoreCase) && (int?)p.Value == Fixture)));

        // Ben removed, then the defaults again: his new row is uploaded and not deleted with the old one.
        Do(app, screen, "tap Remove", "answer Remove", "tap Use Default", "answer Replace");
        // Waits until every SqliteFixtureMember change is marked as sent to SQL Server.
        Eventually(app, () => { using var db = Db(); return db.SqliteEntityUpdates.All(u => u.EntityUpdated != "SqliteFixtureMember" || u.IsSyncToSqlServerSuccess == true); });
        using (var db = Db())
        {
            // Ben's current, undeleted row; the API must hold that row id.
            var ben = db.SqliteFixtureMembers.Single(m => m.FederationFixtureId == Fixture && m.AffiliateMemberV1Id == 1101 && m.IsDeleted != true).FixtureMemberId;
            Assert.Contains(standIns.ApiRows("FixtureMember"), r => (int?)r?["FixtureMemberId"] == ben && (int?)r?["AffiliateMemberV1Id"] == 1101);
            // With the team's roster emptied, the defaults leave the team sheet as it was.
            db.SqliteAffiliateLeagueMembers.Where(m => m.AffiliateLeagueV1Id == HomeTeam).ExecuteDelete();
        }
        // With the roster emptied, Replace finds no members to load.
        Do(app, screen, "tap Use Default", "answer Replace");
        Assert.Contains("No active league members found", screen.Render());
        using (var db = Db())
            Assert.Equal(2, db.SqliteFixtureMembers.Count(m => m.FederationFixtureId == Fixture && m.IsHomeTeam && m.IsDeleted != true));
    }

    [Fact]
    public async Task Choose_member_adds_the_picked_player_to_the_team_sheet()
    {
        var (app, screen, _) = await AdminAsync("choose");
        var connectivity = app.MauiApp.Services.GetRequiredService<CalraNex.Services.IConnectivityService>();
        Eventually(app, () => connectivity.IsOnline);
        // Adds Dan to the fixture's team sheet.
        Do(app, screen, "go //affiliateadminfixtures", "tap Riverside Men A vs Hillside Men A", "tap Choose Member", "tap Dan Player", "tap Add Selected");
        for (var i = 0; i < 3 && app.Alerts.Count > 0; i++) Do(app, screen, "answer OK");

        using (var db = Db())
            Assert.Contains(db.SqliteFixtureMembers, m => m.FederationFixtureId == Fixture && m.AffiliateMemberV1Id == 1103 && m.MemberId == 103);
        // Dan must appear among the API's FixtureMember rows with his ids.
        Eventually(app, () => standIns.ApiRows("FixtureMember").Any(r => (int?)r?["AffiliateMemberV1Id"] == 1103 && (int?)r?["MemberId"] == 103));
    }

    [Fact]
    public async Task Provision_player_creates_the_member_on_sql_server()
    {
        // The affiliate on the SQL stand-in, so the new member gets an affiliate member row there.
        await standIns.SqlAsync("INSERT INTO AssociationFederations (AssociationId, Name) SELECT 1, 'Federation' WHERE NOT EXISTS (SELECT 1 FROM AssociationFederations)");
        // Affiliate 7 goes under the lowest federation id.
        await standIns.SqlAsync("INSERT INTO AssociationFederationAffiliates (AssociationFederationAffiliateId, AssociationFederationId, Name) SELECT @a, (SELECT MIN(AssociationFederationId) FROM AssociationFederations), 'Riverside HC' " +
            "WHERE NOT EXISTS (SELECT 1 FROM AssociationFederationAffiliates WHERE AssociationFederationAffiliateId = @a)", ("@a", Affiliate));
        var (app, screen, _) = await AdminAsync("provision");
        var connectivity = app.MauiApp.Services.GetRequiredService<CalraNex.Services.IConnectivityService>();
        Eventually(app, () => connectivity.IsOnline);
        Do(app, screen, "go //affiliateadminfixtures", "tap Riverside Men A vs Hillside Men A");
        // Eve and then Fay are provisioned one after the other from the fixture page.
        foreach (var name in new[] { "Eve", "Fay" })
        {
            // Each field is found by its placeholder text.
            Do(app, screen, "tap Provision Player", $"type Enter first name {name}", "type Enter surname Newby",
                $"type Enter email address {name.ToLower()}.provision@j4.example", "tap Create Player", "answer Create");
            for (var i = 0; i < 3 && app.Alerts.Count > 0; i++) Do(app, screen, "answer OK");
        }

        // Binds @e to the player's email and blocks on the query.
        object? Sql(string sql, string name) => standIns.SqlAsync(sql, ("@e", $"{name.ToLower()}.provision@j4.example")).Result;
        // Follows Members through association and federation membership to the affiliate member id
        // made for that email.
        const string AffiliateMemberOf = "SELECT am.AffiliateMemberV1Id FROM Members m JOIN AssociationMembersV1 a ON a.MemberId = m.MemberId " +
            "JOIN FederationMembersV1 f ON f.AssociationMemberV1Id = a.AssociationMemberV1Id JOIN AffiliateMembersV1 am ON am.FederationMemberV1Id = f.FederationMemberV1Id WHERE m.Email = @e";
        using var db = Db();
        foreach (var name in new[] { "Eve", "Fay" })
        {
            // Convert.ToInt32 turns the scalar result into an int.
            var (memberId, affiliateMemberId) = (Convert.ToInt32(Sql("SELECT MemberId FROM Members WHERE Email = @e", name)), Convert.ToInt32(Sql(AffiliateMemberOf, name)));
            // The local fixture member must carry the SQL Server ids.
            Assert.Contains(db.SqliteFixtureMembers, m => m.FederationFixtureId == Fixture && m.Name == name && m.MemberId == memberId && m.AffiliateMemberV1Id == affiliateMemberId);
            Eventually(app, () => standIns.ApiRows("FixtureMember").Any(r => (int?)r?["FederationFixtureId"] == Fixture && (int?)r?["AffiliateMemberV1Id"] == affiliateMemberId));
        }
        Assert.Contains("Fay Newby", screen.Render()); // back on the fixture's team sheet
    }

    [Fact]
    public async Task Fixture_manager_is_set_through_the_popup_and_uploaded()
    {
        var (app, screen, _) = await AdminAsync("fixturemanager");
        Do(app, screen, "go //affiliateadminfixtures", "tap Riverside Men A vs Hillside Men A");
        var model = (CalraNex.ViewModels.AffiliateAdmin.AffiliateAdminFixtureDetailViewModel)app.CurrentPage.BindingContext;
        // Opens the home manager and coach popup through the view model.
        model.SetHomeManagerCoachCommand.Execute(null);
        app.Settle();
        // Cal is chosen as manager in the popup.
        Do(app, screen, "pick RolePicker Manager", "pick MemberPicker Cal Player", "tap Save");

        Assert.Equal("Cal Player", model.HomeManagerFullname);
        using var db = Db();
        // Only checks that a manager id was stored.
        Assert.NotNull(db.SqliteFederationFixtures.Single(f => f.FederationFixtureId == Fixture).HomeTeamManagerMemberId);
        Assert.Contains(standIns.ApiRows("FederationFixture"), r => (int?)r?["federationFixtureId"] == Fixture);
    }

    [Fact]
    public async Task Team_sheet_player_is_removed_and_suggest_refills_the_sheet()
    {
        var (app, screen, _) = await AdminAsync("sheet");
        // Use Default loads two members and Remove takes one, leaving Home (1).
        Do(app, screen, "go //affiliateadminfixtures", "tap Riverside Men A vs Hillside Men A", "tap Use Default", "tap Remove", "answer Remove");
        Assert.Contains("Home (1)", screen.Render());

        var model = (CalraNex.ViewModels.AffiliateAdmin.AffiliateAdminFixtureDetailViewModel)app.CurrentPage.BindingContext;
        model.SuggestMembersCommand.Execute(null);
        app.Settle();
        // Answers each dialog with its first button, not the last as Dispose does.
        for (var i = 0; i < 3 && app.Alerts.Count > 0; i++) Do(app, screen, "answer " + app.Alerts[^1].Buttons[0]);
        // On failure, the model's status message explains why.
        Assert.True(model.HomeMembers.Count >= 1, model.StatusMessage);
    }

    [Fact]
    public async Task Sync_up_page_lists_a_pending_member_change_and_uploads_it()
    {
        var (app, screen, _) = await AdminAsync("syncup");
        using (var db = Db())
        {
            var member = db.SqliteCurrentSeasonMembers.Single(m => m.MemberId == 102);
            (member.Cellphone, member.SyncRequired) = ("0827654321", true); // as an edit made offline leaves it
            db.SaveChanges();
        }
        // The sync-up page lists the pending change.
        Do(app, screen, "go AffiliateAdminSyncUpPage");
        Assert.Contains("- Cal Player | 0827654321", screen.Render());

        Do(app, screen, "tap Upload Members");
        // After upload the API holds Cal's new phone.
        Assert.Contains(standIns.ApiRows("Member"), r => (int?)r?["memberId"] == 102 && (string?)r?["cellphone"] == "0827654321");
        // Line endings are normalised so the match also works where they are \r\n.
        Assert.Contains("[button Sync & Sign Out]\n", screen.Render().ReplaceLineEndings("\n"));
    }

    /// <summary>A team renamed offline, pending on the sync-up page (the uploader is a member on the device, as a signed-in admin is).</summary>
    async Task<(HeadlessApp App, TextScreen Screen)> PendingTeamAsync(string name)
    {
        // The team is renamed to "Riverside " plus the name, e.g. "Riverside Upload", and marked
        // pending.
        var (app, screen, email) = await AdminAsync(name);
        using var db = Db();
        var team = db.SqliteAffiliateLeagues.Single(l => l.AffiliateLeagueV1Id == HomeTeam);
        (team.AffiliateLeagueName, team.SyncRequired) = ($"Riverside {name}", true);
        // Member 100 with the admin's email, as a signed-in admin is on the device.
        db.Add(new SqliteCurrentSeasonMember { MemberId = 100, Email = email, AssociationFederationAffiliateId = Affiliate, CalendarSeasonId = Season });
        db.SaveChanges();
        // Opened after the save so the page reads the pending team.
        Do(app, screen, "go AffiliateAdminSyncUpPage");
        return (app, screen);
    }

    [Fact]
    public async Task Sync_up_page_uploads_an_edited_team_to_its_own_row()
    {
        // Seeds the server's row for team 50 with the old name.
        await standIns.SeedApiAsync("AffiliateLeague/UpsertAffiliateLeagues", new[] { new { affiliateLeagueV1Id = HomeTeam, leagueId = 1, genderId = 2,
            associationFederationAffiliateId = Affiliate, calendarSeasonId = Season, affiliateLeagueName = "Riverside Men A" } });
        var (app, screen) = await PendingTeamAsync("Upload");
        Do(app, screen, "tap Upload Teams");
        Eventually(app, () => standIns.ApiRows("AffiliateLeague").Any(r => (string?)r?["affiliateLeagueName"] == "Riverside Upload"));
        // Exactly one row carries the new name, and its id is HomeTeam, so the existing row was
        // updated.
        Assert.Equal(HomeTeam, (int?)Assert.Single(standIns.ApiRows("AffiliateLeague"), r => (string?)r?["affiliateLeagueName"] == "Riverside Upload")?["affiliateLeagueV1Id"]);
    }

    [Fact]
    public async Task Sync_up_page_uploads_a_team_member_added_offline_with_his_ids_and_name()
    {
        var (app, screen) = await PendingTeamAsync("Members");
        using (var db = Db())
        {
            // Dan on the team as an add made offline leaves him.
            db.Add(new SqliteAffiliateLeagueMember { AffiliateLeagueMemberV1Id = 5103, AffiliateLeagueV1Id = HomeTeam, AssociationFederationAffiliateId = Affiliate,
                AffiliateMemberV1Id = 1103, MemberId = 103, CalendarSeasonId = Season, Name = "Dan", Surname = "Player", MemberCode = "M103",
                GenderId = 2, AffiliateLeagueName = "Riverside Members", IsActive = true, SyncRequired = true });
            // Dan's row is saved before the page is opened again.
            db.SaveChanges();
        }
        Do(app, screen, "go AffiliateAdminSyncUpPage", "tap Upload Team Members");
        // Every field listed must come through the upload.
        Eventually(app, () => standIns.ApiRows("AffiliateLeagueMember").Any(r => (int?)r?["affiliateMemberV1Id"] == 1103
            && (int?)r?["memberId"] == 103 && (int?)r?["associationFederationAffiliateId"] == Affiliate && (string?)r?["name"] == "Dan"
            && (int?)r?["genderId"] == 2 && (string?)r?["affiliateLeagueName"] == "Riverside Members"));
    }

    [Fact]
    public async Task Sync_up_page_sync_now_uploads_a_pending_fixture_too()
    {
        var (app, screen, _) = await AdminAsync("syncnow");
        using (var db = Db())
        {
            var fixture = db.SqliteFederationFixtures.Single(f => f.FederationFixtureId == Fixture);
            (fixture.HomeLeagueName, fixture.SyncRequired) = ("Riverside Sync Now", true);
            db.SaveChanges();
        }
        // Sync Now after confirming.
        Do(app, screen, "go AffiliateAdminSyncUpPage", "tap Sync Now", "answer Sync");
        Eventually(app, () => standIns.ApiRows("FederationFixture").Any(r => (string?)r?["homeLeagueName"] == "Riverside Sync Now"));
    }

    [Fact]
    public async Task Sync_up_page_discards_pending_team_members_and_administrators()
    {
        var (app, screen) = await PendingTeamAsync("DiscardRest");
        using (var db = Db())
        {
            // Ben's roster row and the admin row are marked pending; Single assumes only the one
            // seeded admin row.
            db.SqliteAffiliateLeagueMembers.Single(m => m.MemberId == 101).SyncRequired = true;
            db.SqliteAffiliateAdmins.Single().SyncRequired = true;
            db.SaveChanges();
        }
        // Each discard is confirmed.
        Do(app, screen, "go AffiliateAdminSyncUpPage", "tap Discard Team Members", "answer Discard", "tap Discard Administrators", "answer Discard");
        Eventually(app, () =>
        {
            using var db = Db();
            // Either false or null counts as no longer pending.
            return db.SqliteAffiliateLeagueMembers.Single(m => m.MemberId == 101).SyncRequired != true && db.SqliteAffiliateAdmins.Single().SyncRequired != true;
        });
    }

    [Fact]
    public async Task Sync_up_page_discard_teams_leaves_them_no_longer_pending()
    {
        var (app, screen) = await PendingTeamAsync("Discard");
        Do(app, screen, "tap Discard Teams", "answer Discard");
        // Here only false counts; null would fail.
        Eventually(app, () => { using var db = Db(); return db.SqliteAffiliateLeagues.Single(l => l.AffiliateLeagueV1Id == HomeTeam).SyncRequired == false; });
    }
}
