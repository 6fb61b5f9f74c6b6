// Tech table jobs 53-59: a tech-table user signed in through the login page, with the season, members, teams and
// fixtures in the device's SQLite as the download leaves them; the jobs run through the screen and their page models.
using CalraNex.Headless;
using CalraNex.PageModels.Shared.Fixtures;
using CalraNex.PageModels.TechTable;
using CalraNex.Pages.TechTable;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Tests.TechTable;

/// <summary>
/// Shares the "app" collection with the sync tests, so these run one after another on the same
/// StandIns.
/// </summary>
[Collection("app")]
public class TechTableFixturesTests(StandIns standIns)
{
    // Ids unique to this test: the tech-table member is id+1, fixtures id+1 (upcoming, Lions at home) and id+2 (played).
    readonly int _id = Random.Shared.Next(1000, 9000) * 10;

    /// <summary>
    /// Signs a new TechTable user in, turns down the sync prompt, then writes the season, leagues,
    /// members and fixtures straight into the device's SQLite, so each test starts from known rows.
    /// </summary>
    async Task<(HeadlessApp App, TextScreen Screen)> StartAsync()
    {
        // With Next giving 1234, _id is 12340: members 12341 to 12344, affiliate leagues 12341
        // (Lions) and 12342 (Tigers), fixtures 12341 and 12342.
        var email = $"tt{_id}@j7.test";
        await standIns.UserAsync(email, "Pass#1234", "TechTable");
        var (app, screen) = standIns.StartApp();
        StandIns.SignIn(app, screen, email, "Pass#1234");
        // Waits up to 10 seconds for the prompt; if it never opens, the ?. below answers nothing.
        for (var end = Environment.TickCount64 + 10000; Environment.TickCount64 < end && !app.Alerts.Any(a => a.Title == "Sync Data");)
            app.Dispatcher.RunOne(50);
        app.Alerts.FirstOrDefault(a => a.Title == "Sync Data")?.Answer("Later");
        app.Settle();

        await using var db = await app.MauiApp.Services.GetRequiredService<IDbContextFactory<SqliteDbContext>>().CreateDbContextAsync();
        db.SqliteCalendarSeasons.Add(new SqliteCalendarSeason { CalendarSeasonId = 1, Name = "Season J7", Description = "", IsCurrent = true, Ccyy = 2026 });
        db.SqliteLeagues.Add(new SqliteLeague { LeagueId = 3, LeagueName = "Premier", LeagueDescription = "Premier" });
        db.SqliteAffiliateLeagues.AddRange(
            new SqliteAffiliateLeague { AffiliateLeagueV1Id = _id + 1, LeagueId = 3, GenderId = 2, AssociationFederationAffiliateId = 11, CalendarSeasonId = 1, IsActive = true, AffiliateLeagueName = "Lions Premier" },
            new SqliteAffiliateLeague { AffiliateLeagueV1Id = _id + 2, LeagueId = 3, GenderId = 2, AssociationFederationAffiliateId = 12, CalendarSeasonId = 1, IsActive = true, AffiliateLeagueName = "Tigers Premier" });
        // Only the first member has an email; Name and Surname come from splitting the full name
        // at its space.
        foreach (var (n, name, mail) in new[] { (1, "Tess Table", email), (2, "Una Umpire", ""), (3, "Vic Vale", ""), (4, "Wes Wing", "") })
            db.SqliteAllCurrentSeasonMembers.Add(new SqliteAllCurrentSeasonMember { MemberId = _id + n, MemberName = name, Name = name.Split(' ')[0], Surname = name.Split(' ')[1],
                Email = mail, MemberCode = $"M{_id + n}", AffiliateMemberV1Id = _id + n, AssociationFederationAffiliateId = 11, GenderId = 2, IsActive = true, CalendarSeasonId = 1 });
        // Links the signed-in email to member id+1, the TechTableAssociationMemberId on both
        // fixtures.
        db.SqliteCurrentSeasonMembers.Add(new SqliteCurrentSeasonMember { MemberId = _id + 1, Email = email, MemberEmail = email, AffiliateMemberV1Id = _id + 1, CalendarSeasonId = 1 });
        // Fixture id+1 is in 3 days, Pending, with Lions (id+1) at home against id+3-1 = id+2;
        // fixture id+2 was 5 days ago, Signed Off, with Tigers (id+2) at home against id+3-2 =
        // id+1.
        foreach (var (n, days, status) in new[] { (1, 3, "Pending"), (2, -5, "Signed Off") })
            db.SqliteFederationFixtures.Add(new SqliteFederationFixture { FederationFixtureId = _id + n, CalendarSeasonId = 1, FixtureDateTime = DateTime.Today.AddDays(days).AddHours(15),
                AssociationFederationId = 1, AffiliateLeagueId_Home = _id + n, AffiliateLeagueId_Away = _id + 3 - n, TechTableAssociationMemberId = _id + 1,
                HomeAffiliateName = n == 1 ? "Lions" : "Tigers", AwayAffiliateName = n == 1 ? "Tigers" : "Lions", HomeLeagueName = "Premier", AwayLeagueName = "Premier",
                FederationFixtureLeagueId = 3, FederationFixtureLeagueName = "Premier", FederationFixtureGenderId = 2, FixtureStatus = status, FixtureStatusId = n == 1 ? 1 : 4 });
        await db.SaveChangesAsync();
        return (app, screen);
    }

    /// <summary>
    /// Runs the commands in order, settling after each so the next one acts on the updated page.
    /// </summary>
    static void Do(HeadlessApp app, TextScreen screen, params string[] commands)
    {
        foreach (var command in commands) { screen.Execute(command); app.Settle(); }
    }

    /// <summary>Runs the app until an alert with this title is open (an upload may still be running).</summary>
    static OpenAlert Alert(HeadlessApp app, string title)
    {
        // Checks for the alert before each pass, and the loop's step pumps one dispatcher item,
        // for up to 20 seconds.
        for (var end = Environment.TickCount64 + 20000; Environment.TickCount64 < end; app.Dispatcher.RunOne(50))
            if (app.Alerts.LastOrDefault(a => a.Title == title) is { } alert) return alert;
        throw new TimeoutException($"no alert \"{title}\"; open: {string.Join(", ", app.Alerts.Select(a => a.Title))}");
    }

    [Fact]
    public async Task Dashboard_shows_my_fixtures_and_a_row_opens_its_team_sheet()
    {
        var (app, screen) = await StartAsync();
        Do(app, screen, "tap Dashboard");
        var vm = (TechTableDashboardPageModel)app.CurrentPage.BindingContext;
        // Two fixtures name this member at the tech table, one signed off and one upcoming, hence
        // (2, 1, 1).
        Assert.Equal((2, 1, 1), (vm.TotalMatchesSat, vm.CompletedMatchesCount, vm.UpcomingFixturesCount));

        Do(app, screen, "tap GoToFixture");
        Assert.IsType<TechTableFixtureDetailPage>(app.CurrentPage);
        Assert.Contains("Lions – Lions Premier", screen.Render());
    }

    [Fact]
    public async Task Fixture_list_and_one_fixture_export_to_csv_files_and_an_empty_filter_says_so()
    {
        var (app, screen) = await StartAsync();
        Do(app, screen, "tap Dashboard", "tap Download");
        // The season's name, with its space as an underscore, is in the file name, and Single
        // requires exactly one match.
        var csv = Directory.GetFiles(FileSystem.CacheDirectory, "TechTable_Season_J7_*.csv").Single();
        Assert.Contains("Lions,Tigers", File.ReadAllText(csv));

        var vm = (TechTableDashboardPageModel)app.CurrentPage.BindingContext;
        // Exports the played fixture id+2, where Tigers are at home, so its row reads Tigers
        // before Lions.
        vm.DownloadFixtureResourceCommand.Execute(vm.FilteredFixtures.First(f => f.FederationFixtureId == _id + 2));
        app.Settle();
        Assert.Contains("Tigers,Lions", File.ReadAllText(Directory.GetFiles(FileSystem.CacheDirectory, $"TechTable_Fixture_{_id + 2}_*.csv").Single()));

        // A search that matches no fixture leaves nothing to print, and Print reports that in an
        // alert.
        Do(app, screen, "type Search league, team… nobody", "tap Print");
        Assert.Equal("No fixtures to print for the current filters.", Alert(app, "Print").Message);
    }

    [Fact]
    public async Task Submit_score_on_a_fixture_opens_its_scorecard()
    {
        var (app, screen) = await StartAsync();
        Do(app, screen, "tap Fixtures", "tap Submit Score");
        Assert.IsType<CalraNex.Pages.TechTable.TechTableFixtureScorecardPage>(app.CurrentPage);
    }

    [Fact]
    public async Task Fixtures_page_lists_and_searches_the_season()
    {
        var (app, screen) = await StartAsync();
        Do(app, screen, "tap Fixtures");
        var vm = (FixtureViewModel)app.CurrentPage.BindingContext;
        Assert.Equal(2, vm.FilteredFixtures.Count);
        Assert.Contains("Lions", screen.Render());

        // The two words together match no fixture, while "tig" matches both, since Tigers play in
        // each.
        Do(app, screen, "type Search fixtures... tigers premier");
        Assert.Empty(vm.FilteredFixtures);
        Do(app, screen, "type Search fixtures... tig");
        Assert.Equal(2, vm.FilteredFixtures.Count);
    }

    [Fact]
    public async Task Create_fixture_popup_saves_and_uploads_the_fixture()
    {
        var (app, screen) = await StartAsync();
        // Home is Tigers (id+2) and away Lions (id+1), which the server row is then checked for.
        Do(app, screen, "tap Fixtures", "tap +", "tap Male", "pick LeaguePicker Premier", "pick HomeLeaguePicker Tigers", "pick AwayLeaguePicker Lions", "tap Save");
        // Polls the server rows for up to 20 seconds, as the upload runs after the popup closes.
        bool Uploaded() => standIns.ApiRows("FederationFixture").Any(r => (int?)r!["affiliateLeagueId_Home"] == _id + 2 && (int?)r["affiliateLeagueId_Away"] == _id + 1);
        for (var end = Environment.TickCount64 + 20000; Environment.TickCount64 < end && !Uploaded();) app.Dispatcher.RunOne(50);
        Assert.True(Uploaded());
    }

    [Fact]
    public async Task Assign_officials_saves_both_umpires_and_refuses_the_same_person_twice()
    {
        var (app, screen) = await StartAsync();
        // Picking the same member for both umpire slots is refused with an alert before anything
        // is saved.
        Do(app, screen, "tap Fixtures", "tap Assign Officials", "type Umpire1Entry Una", "tap Una Umpire", "type Umpire2Entry Una", "tap Una Umpire", "tap Save");
        Assert.Equal("Umpire 1 and Umpire 2 cannot be the same person.", Alert(app, "Invalid Selection").Message);

        // OK closes the refusal, the second slot gets another member, and the saved fixture
        // carries both names on the server.
        Do(app, screen, "answer OK", "type Umpire2Entry Vic", "tap Vic Vale", "tap Save");
        var row = standIns.ApiRows("FederationFixture").Single(r => (int?)r!["federationFixtureId"] == _id + 1)!;
        Assert.Equal(("Una Umpire", "Vic Vale"), ((string?)row["homeUmpireFullname"], (string?)row["awayUmpireFullname"]));
    }

    [Fact]
    public async Task Team_sheet_adds_a_chosen_member_and_uploads_it()
    {
        var (app, screen) = await StartAsync();
        var connectivity = app.MauiApp.Services.GetRequiredService<CalraNex.Services.IConnectivityService>();
        // Waits up to 20 seconds for the first server check to report online before changing the
        // team sheet.
        for (var end = Environment.TickCount64 + 20000; Environment.TickCount64 < end && !connectivity.IsOnline;) app.Dispatcher.RunOne(50); // its first server check
        // Adds the fourth member to the upcoming fixture's sheet and goes back so the sheet is
        // rendered again.
        Do(app, screen, $"go techtablefixturedetail?fixtureId={_id + 1}", "tap Choose Member", "tap Wes Wing", "tap Add Selected", "back");
        Assert.Contains("Wes Wing", screen.Render());
        // Two upload paths post fixture members, one camelCase and one PascalCase: the store keeps the names as posted.
        static int? Field(System.Text.Json.Nodes.JsonNode? r, string name) =>
            (int?)r!.AsObject().FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        bool Uploaded() => standIns.ApiRows("FixtureMember").Any(r => Field(r, "federationFixtureId") == _id + 1);
        for (var end = Environment.TickCount64 + 20000; Environment.TickCount64 < end && !Uploaded();) app.Dispatcher.RunOne(50);
        Assert.True(Uploaded());
    }
}
