// Federation admin jobs (jobs.md E) through the app as MauiProgram builds it, on the SQL and API stand-ins.
using CalraNex.Headless;
using CalraNex.PageModels;
using CalraNex.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using WelvaDor.Data.Context;

namespace CalraNex.Tests.FederationAdmin;

/// <summary>
/// Uses the app collection's shared fixture, whose tests run one at a time. The SQL database, API
/// store and ports therefore last across these tests, and the tag each test passes keeps its rows
/// apart.
/// </summary>
[Collection("app")]
public class FederationAdminJobTests(StandIns standIns)
{
    // One affiliate with a men's team and one member on the SQL stand-in, the same affiliate and team in the API store
    // (downloaded at sign-in); ids are unique per call so the shared stand-ins keep each test's rows apart.
    async Task<(int Affiliate, int League, int Member)> SeedAsync(string tag)
    {
        // SCOPE_IDENTITY returns the identity inserted in the same batch; the CAST makes the
        // scalar an INT, which Convert.ToInt32 unboxes.
        var affiliate = Convert.ToInt32(await standIns.SqlAsync("INSERT INTO AssociationFederationAffiliates (AssociationFederationId, Name) VALUES (1, @n); SELECT CAST(SCOPE_IDENTITY() AS INT)", ("@n", tag)));
        // The team is league 1, gender 2, season 1 of the new affiliate, and its name is the tag
        // plus " Men A", which later tests look up by name.
        var league = Convert.ToInt32(await standIns.SqlAsync("INSERT INTO AffiliateLeaguesV1 (LeagueId, GenderId, AssociationFederationAffiliateId, CalendarSeasonId, AffiliateLeagueName, IsActive) VALUES (1, 2, @a, 1, @n, 1); SELECT CAST(SCOPE_IDENTITY() AS INT)", ("@a", affiliate), ("@n", tag + " Men A")));
        // MemberCode and Surname both hold the tag, so the member shows on screen as "Pat" plus
        // the tag; the email is the tag at j5.test.
        var member = Convert.ToInt32(await standIns.SqlAsync("INSERT INTO Members (MemberCode, Name, Surname, Email, GenderId, IsActive) VALUES (@n, 'Pat', @n, @e, 2, 1); SELECT CAST(SCOPE_IDENTITY() AS INT)", ("@n", tag), ("@e", tag + "@j5.test")));
        // Members, then AssociationMembersV1, FederationMembersV1 and AffiliateMembersV1 tie the
        // member to the affiliate. Each insert returns the id the next one references, kept as the
        // boxed scalar.
        var asm = await standIns.SqlAsync("INSERT INTO AssociationMembersV1 (MemberId, AssociationId, CalendarSeasonId, IsActive) VALUES (@m, 1, 1, 1); SELECT CAST(SCOPE_IDENTITY() AS INT)", ("@m", member));
        var fed = await standIns.SqlAsync("INSERT INTO FederationMembersV1 (AssociationMemberV1Id, AssociationFederationId, CalendarSeasonId, IsActive) VALUES (@a, 1, 1, 1); SELECT CAST(SCOPE_IDENTITY() AS INT)", ("@a", asm!));
        await standIns.SqlAsync("INSERT INTO AffiliateMembersV1 (FederationMemberV1Id, AssociationFederationAffiliateId, CalendarSeasonId, IsActive) VALUES (@f, @a, 1, 1)", ("@f", fed!), ("@a", affiliate));
        // A federation row is added only when the table is empty, so repeated seeding leaves one.
        // COUNT(*) comes back as a boxed int, which is what the pattern 0 matches.
        if (await standIns.SqlAsync("SELECT COUNT(*) FROM AssociationFederations") is 0)
            await standIns.SqlAsync("INSERT INTO AssociationFederations (AssociationId, Name) VALUES (1, 'Federation')");
        // The API store gets the same season, affiliate, team and member under the ids SQL
        // assigned, so the download after sign-in brings them onto the new device.
        await standIns.SeedApiAsync("CalendarSeason/UpsertCalendarSeasons", new[] { new { calendarSeasonId = 1, name = "2026 Season", description = "Season 2026", isCurrent = true, ccyy = 2026 } });
        await standIns.SeedApiAsync("AssociationFederationAffiliate/UpsertAssociationFederationAffiliates", new[] { new { associationFederationAffiliateId = affiliate, associationFederationId = 1, name = tag, description = tag, associationName = "A", associationDescription = "A", federationName = "F", federationDescription = "F" } });
        await standIns.SeedApiAsync("AffiliateLeague/UpsertAffiliateLeagues", new[] { new { affiliateLeagueV1Id = league, leagueId = 1, genderId = 2, associationFederationAffiliateId = affiliate, affiliateLeagueDateFrom = "2026-01-01T00:00:00", calendarSeasonId = 1, isActive = true, affiliateLeagueName = tag + " Men A" } });
        await standIns.SeedApiAsync("Member/UpsertCurrentSeasonMembers", new[] { new { memberId = member, memberCode = tag, name = "Pat", surname = tag, email = tag + "@j5.test", associationFederationAffiliateId = affiliate, calendarSeasonId = 1, genderId = 2, isActive = true } });
        return (affiliate, league, member);
    }

    // A federation admin signed in, with the download after login run.
    (HeadlessApp App, TextScreen Screen) SignIn(string tag)
    {
        // Seeding and the account are made on a pool thread and waited for before the app starts
        // on this thread; the lambda returns 0 only because Wait needs a result.
        Wait(async () => { await SeedAsync(tag); await standIns.UserAsync(tag + "-fa@j5.test", "Pass123!", "FederationAdmin"); return 0; });
        var (app, screen) = standIns.StartApp();
        StandIns.SignIn(app, screen, tag + "-fa@j5.test", "Pass123!");
        // After sign-in the app asks about syncing. Sync Now runs the download, and OK dismisses
        // the alert that follows it.
        screen.Execute("answer Sync Now");
        app.Settle();
        screen.Execute("answer OK");
        app.Settle();
        return (app, screen);
    }

    /// <summary>
    /// Each command is followed by a settle, so the next command acts on the screen the previous
    /// one left.
    /// </summary>
    static void Do(HeadlessApp app, TextScreen screen, params string[] commands)
    {
        foreach (var command in commands) { screen.Execute(command); app.Settle(); }
    }

    // The app runs on the test's thread: stand-in and SQLite reads run off it, and the app's own awaits are settled on it.
    static T Wait<T>(Func<Task<T>> work) => Task.Run(work).GetAwaiter().GetResult();

    /// <summary>
    /// Settle first runs the app's pending work, which the job's continuations need on this thread;
    /// GetResult then rethrows any failure of the job.
    /// </summary>
    static void Settle(HeadlessApp app, Task job)
    {
        app.Settle();
        job.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Opens a fresh context from the running app's own factory, away from the app's thread, so the
    /// check sees what the app saved on its device.
    /// </summary>
    static bool Sqlite(Func<SqliteDbContext, Task<bool>> query) => Wait(async () =>
    {
        await using var db = await MauiProgram.ServiceProvider.GetRequiredService<IDbContextFactory<SqliteDbContext>>().CreateDbContextAsync();
        return await query(db);
    });

    [Fact]
    public void Direct_sql_member_league_service_creates_a_member_and_assigns_a_team()
    {
        // No one signs in here, so only the SQL rows matter and the API rows go unused.
        var (affiliate, league, _) = Wait(() => SeedAsync("j5svc"));
        // The app is started only so that MauiProgram.ServiceProvider holds this start's services.
        standIns.StartApp();
        var service = MauiProgram.ServiceProvider.GetRequiredService<IDirectSqlServerMemberLeagueService>();

        // Passing error as the message makes a failed create show the service's own error text.
        var (success, memberId, error, _) = Wait(() => service.CreateMemberAsync("Sam", "Svc", "sam@j5.test", null, null, affiliate, 2, 3, 1));
        Assert.True(success, error);
        // Assigns the new member to the seeded team with null for the previous league; the
        // returned record id is then looked up on SQL to check its league.
        var (assigned, recordId) = Wait(() => service.UpdateMemberLeagueAssignmentAsync(memberId!.Value, null, league, affiliate, 2, 1));

        Assert.True(assigned);
        Assert.Equal(league, Convert.ToInt32(Wait(() => standIns.SqlAsync("SELECT AffiliateLeagueV1Id FROM AffiliateLeagueMembersV1 WHERE AffiliateLeagueMemberV1Id = @id", ("@id", recordId!)))));
        Assert.Equal("Svc", Wait(() => standIns.SqlAsync("SELECT Surname FROM Members WHERE MemberId = @id", ("@id", memberId!))));
    }

    [Fact]
    public void League_members_page_assigns_a_member_to_a_team_and_sets_the_player_number()
    {
        // The affiliate and gender filters leave exactly the seeded member, and the one available
        // league that has an id is the seeded team.
        var (app, screen) = SignIn("j5team");
        Do(app, screen, "tap League Members", "pick Affiliate j5team", "pick Gender Male");
        var model = Assert.IsType<FederationAdminMemberLeaguePageModel>(app.CurrentPage.BindingContext);
        var row = Assert.Single(model.Members);
        var league = model.AvailableLeagues.Single(l => l.AffiliateLeagueV1Id != null);

        // A number typed before the row has a team must raise the alert; the loop pumps the app up
        // to 100 times until its text appears.
        Do(app, screen, "type # 7");                                // the row's number entry; no team yet
        for (var i = 0; i < 100 && !screen.Render().Contains("Member must be assigned to a league first"); i++) app.Settle(100);
        Assert.Contains("Member must be assigned to a league first", screen.Render());
        Do(app, screen, "answer OK");
        // The handler is called directly, as the row's team picker would call it, because picking
        // by title would match the page filter's picker, which has the same title.
        Settle(app, model.OnLeagueChangedAsync(row, league));       // the row's team picker (its title is also the page filter's)
        Do(app, screen, "type # 9");
        // Reads the stored number of the row's league-member record, which exists once the team
        // has been assigned.
        object? Number() => Wait(() => standIns.SqlAsync("SELECT PlayerNumber FROM AffiliateLeagueMembersV1 WHERE AffiliateLeagueMemberV1Id = @id", ("@id", row.AffiliateLeagueMemberV1Id!)));
        // Polls up to 100 settles until SQL holds "9", since the save follows the typing; Equals
        // compares the boxed value with the string.
        for (var i = 0; i < 100 && !Equals(Number(), "9"); i++) app.Settle(100);

        Assert.Equal(league.AffiliateLeagueV1Id, row.CurrentLeagueId);
        Assert.Equal("9", Number());
    }

    [Fact]
    public void Provision_member_page_creates_the_member_on_sql_server_and_in_sqlite()
    {
        var (app, screen) = SignIn("j5prov");
        // Create Member with empty fields must be refused with the validation message before
        // anything is saved.
        Do(app, screen, "tap League Members", "pick Affiliate j5prov", "pick Gender Male", "tap Add Member", "tap Create Member");
        Assert.Contains("Name and Surname are required.", screen.Render());

        // OK closes the validation alert, the form is filled, and Create confirms the provisioning
        // prompt.
        Do(app, screen, "answer OK", "type Enter first name Nia", "type Enter surname Newcomer", "type Enter email address nia-j5prov@j5.test",
            "tap Create Member", "answer Create");

        Assert.Contains("Nia Newcomer has been provisioned successfully.", screen.Render());
        // Follows the member's chain by email to the affiliate it was placed under. That affiliate
        // must be j5prov's, and the device's SQLite must hold the member under the same affiliate.
        var affiliate = Convert.ToInt32(Wait(() => standIns.SqlAsync("SELECT am.AssociationFederationAffiliateId FROM Members m JOIN AssociationMembersV1 a ON a.MemberId = m.MemberId " +
            "JOIN FederationMembersV1 f ON f.AssociationMemberV1Id = a.AssociationMemberV1Id JOIN AffiliateMembersV1 am ON am.FederationMemberV1Id = f.FederationMemberV1Id WHERE m.Email = 'nia-j5prov@j5.test'")));
        Assert.Equal(affiliate, Convert.ToInt32(Wait(() => standIns.SqlAsync("SELECT AssociationFederationAffiliateId FROM AssociationFederationAffiliates WHERE Name = 'j5prov'"))));
        Assert.True(Sqlite(db => db.SqliteCurrentSeasonMembers.AnyAsync(m => m.Email == "nia-j5prov@j5.test" && m.AssociationFederationAffiliateId == affiliate)));
    }

    [Fact]
    public void Affiliate_leagues_page_lists_an_affiliates_team_and_deletes_it_here_and_on_the_server()
    {
        // A row ahead of the team's, so that its own id is never its base league's id (1).
        Wait(() => standIns.SqlAsync("INSERT INTO AffiliateLeaguesV1 (LeagueId, GenderId, AssociationFederationAffiliateId, CalendarSeasonId, AffiliateLeagueName, IsActive) VALUES (1, 2, 0, 1, 'j5del earlier', 0)"));
        var (app, screen) = SignIn("j5del");
        // The team's id is read from SQL by name, because SignIn does not return it.
        var league = Convert.ToInt32(Wait(() => standIns.SqlAsync("SELECT AffiliateLeagueV1Id FROM AffiliateLeaguesV1 WHERE AffiliateLeagueName = 'j5del Men A'")));
        Do(app, screen, "tap Affiliate Leagues", "pick Affiliate j5del");
        Assert.Contains("j5del Men A", screen.Render());

        // After the Delete prompt the team must be gone from the page, from the device's SQLite
        // and from the API store.
        Do(app, screen, "tap Delete", "answer Delete");
        Assert.DoesNotContain("j5del Men A", screen.Render());
        Assert.False(Sqlite(db => db.SqliteAffiliateLeagues.AnyAsync(l => l.AffiliateLeagueV1Id == league)));
        // ApiRows reads the store file's "AffiliateLeague" array; each row's id is compared as a
        // nullable int, so rows without the field don't match.
        Assert.DoesNotContain(standIns.ApiRows("AffiliateLeague"), r => (int?)r?["affiliateLeagueV1Id"] == league);
    }

    [Fact]
    public void Affiliate_administrators_page_adds_and_removes_an_administrator()
    {
        // Another club's administrator on the server, under the id a new device's first admin row takes.
        Wait(async () => { var (other, _, _) = await SeedAsync("j5oth"); await standIns.SeedApiAsync("AffiliateAdmin/UpsertAffiliateAdmins", new[] { new { affiliateAdminId = 1,
            associationFederationAffiliateId = other, calendarSeasonId = 1, adminAffiliateName = "j5oth", memberName = "Olga", memberSurname = "Other", memberEmail = "olga@j5.test", memberFullname = "Olga Other" } }); return 0; });
        var (app, screen) = SignIn("j5adm");
        // Searching for the other club and expanding it must show Olga, so the download brought
        // the server's admin row with id 1.
        Do(app, screen, "tap Affiliate Administrators", "type Search affiliates or administrators... j5oth", "tap ▸");
        Assert.Contains("Olga Other", screen.Render());

        // Makes Pat, this test's member, an administrator of the j5adm affiliate: search the
        // affiliate, open the add view with +, find the member and confirm the one selection.
        Do(app, screen, "type Search affiliates or administrators... j5adm", "tap +",
            "type Search members... j5adm", "tap Pat j5adm", "tap 1 Member Selected");

        // The new admin must reach SQLite and the API store, and the server row with id 1 must
        // still belong to Olga, so the upload did not replace it.
        Assert.Contains("1 Administrator", screen.Render());
        Assert.True(Sqlite(db => db.SqliteAffiliateAdmins.AnyAsync(a => a.MemberEmail == "j5adm@j5.test")));
        Assert.Contains(standIns.ApiRows("AffiliateAdmin"), r => (string?)r?["memberEmail"] == "j5adm@j5.test");
        Assert.Contains(standIns.ApiRows("AffiliateAdmin"), r => (int?)r?["affiliateAdminId"] == 1 && (string?)r?["memberEmail"] == "olga@j5.test");

        // Expanding the affiliate again, × and the Remove prompt take the admin out of both SQLite
        // and the API store.
        Do(app, screen, "tap ▸", "tap ×", "answer Remove");
        Assert.False(Sqlite(db => db.SqliteAffiliateAdmins.AnyAsync(a => a.MemberEmail == "j5adm@j5.test")));
        Assert.DoesNotContain(standIns.ApiRows("AffiliateAdmin"), r => (string?)r?["memberEmail"] == "j5adm@j5.test");
    }

    [Fact]
    public void Fixture_assistant_records_the_question_and_clears_the_history()
    {
        // There is no sign-in: the view model comes straight from the app's services.
        var (app, _) = standIns.StartApp();
        var chat = MauiProgram.ServiceProvider.GetRequiredService<CalraNex.ViewModels.FederationAdmin.FederationAdminFixtureViewModel>();
        // Each command's task goes through Settle, which pumps the app until the task can finish.
        Settle(app, chat.InitialiseAsync());

        // A whitespace-only input must add no message; the expected list holds just the two real
        // questions, the first one trimmed.
        chat.UserInput = "   ";
        Settle(app, chat.SendCommand.ExecuteAsync(null));   // blank: ignored
        chat.UserInput = " Who plays on Saturday? ";
        Settle(app, chat.SendCommand.ExecuteAsync(null));
        chat.UserInput = "And on Sunday?";
        Settle(app, chat.SendCommand.ExecuteAsync(null));

        Assert.Equal(["Who plays on Saturday?", "And on Sunday?"], chat.Messages.Where(m => m.IsUser).Select(m => m.Text));
        // The input box is emptied after each send.
        Assert.Equal("", chat.UserInput);
        chat.ClearHistoryCommand.Execute(null);
        Assert.DoesNotContain(chat.Messages, m => m.IsUser);
    }

    [Fact]
    public void Federation_members_page_opens_a_member_whose_personal_info_is_saved()
    {
        var (app, screen) = SignIn("j5mem");
        // The member's row shows the tag as surname, and tapping it opens the detail page, whose
        // model the test then sets directly.
        Do(app, screen, "tap Federation Members", "tap j5mem");
        var detail = Assert.IsType<FederationAdminMemberDetailPageModel>(app.CurrentPage.BindingContext);

        // A three-digit ID number must be refused with the 13-digit message.
        detail.IdNumber = "123";
        Do(app, screen, "tap Save");
        Assert.Contains("ID number must be 13 digits.", screen.Render());
        detail.IdNumber = "8001015009087";
        detail.Cellphone = "0821234567";
        // OK closes the error alert, and the second Save confirms the prompt that follows the tap.
        Do(app, screen, "answer OK", "tap Save", "answer Save");

        Assert.Contains("Personal information updated successfully.", screen.Render());
        // The device row must hold the new ID number with the seeded surname unchanged, and the
        // API store's Member rows must hold that number too.
        Assert.True(Sqlite(db => db.SqliteCurrentSeasonMembers.AnyAsync(m => m.MemberId == detail.MemberId && m.IdNumber == "8001015009087" && m.Surname == "j5mem")));
        Assert.Contains(standIns.ApiRows("Member"), r => (string?)r?["idNumber"] == "8001015009087");
    }
}
