// Jobs 6, 12-14, 69-73: public fixtures, standings and their export, FIH rules, the tech-table admin
// dashboard and rankings and the team-manager tiles on rows seeded into the device's SQLite; the umpire pages after a download.
using System.Text.Json.Nodes;
using CalraNex.Headless;
using CalraNex.PageModels.Shared;
using CalraNex.PageModels.TechTableAdmin;
using CalraNex.PageModels.Umpire;
using CalraNex.PageModels.Shared.Fixtures;
using CalraNex.Services;
using CalraNex.Tests.Sync;
using CalraNex.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Tests.Dashboards;

/// <summary>
/// Tests in the "app" collection run one after another rather than in parallel, and share one
/// StandIns fixture; they also share MauiProgram.ServiceProvider and the headless alert and request
/// lists.
/// </summary>
[Collection("app")]
public class DashboardTests(StandIns standIns)
{
    /// <summary>Starts the app with a current season, an upcoming and a past fixture , and two standings rows.</summary>
    static (HeadlessApp App, TextScreen Screen) Start(StandIns standIns)
    {
        // The app is started before seeding so that MauiProgram.ServiceProvider belongs to this
        // run, and the rows below go into the SQLite database this app reads.
        var (app, screen) = standIns.StartApp();
        var services = MauiProgram.ServiceProvider;
        // A fresh context from the factory is disposed before the session loads, so the rows are
        // saved and the context is released before the app reads them.
        using (var db = services.GetRequiredService<IDbContextFactory<SqliteDbContext>>().CreateDbContext())
        {
            // Season 5 is marked current. The fixtures and standings below all use
            // CalendarSeasonId 5, so pages that filter on the current season see them.
            db.SqliteCalendarSeasons.Add(new SqliteCalendarSeason { CalendarSeasonId = 5, Name = "Season 2026", Description = "", IsCurrent = true, Ccyy = 2026 });
            // Fixture 901 is a week ahead and 902 three days back, both taken from today, so the
            // upcoming/past split holds on whatever day the test runs; only 901 has a home umpire.
            db.SqliteFederationFixtures.AddRange(
                new SqliteFederationFixture { FederationFixtureId = 901, CalendarSeasonId = 5, FixtureDateTime = DateTime.Today.AddDays(7), HomeLeagueName = "Harbour A", AwayLeagueName = "Ridge A", HomeAffiliateName = "Harbour HC", FederationFixtureLeagueName = "Premier", HomeUmpireMemberid = 301 },
                new SqliteFederationFixture { FederationFixtureId = 902, CalendarSeasonId = 5, FixtureDateTime = DateTime.Today.AddDays(-3), HomeLeagueName = "Ridge B", AwayLeagueName = "Harbour B", FederationFixtureLeagueName = "Premier" });
            // The two rows differ in LeagueGenderId (1 and 2); the standings test expects them in
            // the groups "Female" and "Male".
            db.SqliteLeagueStandings.AddRange(
                new SqliteLeagueStandings { AffiliateLeagueV1Id = 11, CalendarSeasonId = 5, LeagueGenderId = 1, LeagueName = "Premier", AffiliateLeagueName = "Harbour A", AffiliateName = "Harbour HC", Position = 1, Points = 9 },
                new SqliteLeagueStandings { AffiliateLeagueV1Id = 12, CalendarSeasonId = 5, LeagueGenderId = 2, LeagueName = "Premier", AffiliateLeagueName = "Ridge A", AffiliateName = "Ridge HC", Position = 1, Points = 7 });
            db.SaveChanges();
        }
        // LoadAsync starts on the test thread; Run then pumps the app's loop before blocking on
        // it.
        Run(app, services.GetRequiredService<ICurrentSessionService>().LoadAsync());
        return (app, screen);
    }

    /// <summary>
    /// Settle runs first so that any continuations the task has queued on the app's loop can run;
    /// GetAwaiter().GetResult() then blocks and rethrows a failure as the original exception rather
    /// than an AggregateException.
    /// </summary>
    static void Run(HeadlessApp app, Task task)
    {
        app.Settle();
        task.GetAwaiter().GetResult();
    }

    static T Go<T>(HeadlessApp app, TextScreen screen, string command)
    {
        screen.Execute(command);
        app.Settle();
        // Assert.IsType checks the exact type, so a page bound to a subclass or another model
        // fails here and also returns the cast context.
        return Assert.IsType<T>(app.CurrentPage.BindingContext);
    }

    [Fact]
    public void Public_fixtures_list_the_upcoming_fixtures_with_their_teams()
    {
        var (app, screen) = Start(standIns);
        var model = Go<PublicFixtureViewModel>(app, screen, "go publicfixtures");

        // Only 901 is dated after today, so the past fixture 902 must be filtered out; Single
        // checks that exactly one is left and yields it.
        Assert.Equal(901, Assert.Single(model.FilteredFixtures).FederationFixtureId);
        Assert.Contains("Harbour A", screen.Render());
    }

    [Fact]
    public void Standings_show_the_season_and_download_and_print_write_the_document()
    {
        var (app, screen) = Start(standIns);
        var model = Go<LeagueStandingsPageModel>(app, screen, "go leaguestandings");
        Assert.Equal(["Female", "Male"], model.GroupedItems.Select(g => g.GroupName));

        // Each tap is followed by Settle so its file write and platform request finish before the
        // cache folder and request list are read.
        screen.Execute("tap Download");
        app.Settle();
        screen.Execute("tap Print");
        app.Settle();

        // Any LeagueStandings_*.html file counts; the first one must contain the second seeded
        // team, which shows that the export carries the standings rows.
        var files = Directory.GetFiles(FileSystem.CacheDirectory, "LeagueStandings_*.html");
        Assert.NotEmpty(files);
        Assert.Contains("Ridge A", File.ReadAllText(files[0]));
        // The lock holds the request list still while Contains walks it, as long as its writers
        // lock the same object.
        lock (HeadlessEssentials.Requests)
        {
            Assert.Contains(HeadlessEssentials.Requests, r => r.StartsWith("share file " + FileSystem.CacheDirectory));
            Assert.Contains(HeadlessEssentials.Requests, r => r.StartsWith("open file " + FileSystem.CacheDirectory));
        }
    }

    [Fact]
    public void Fih_rules_show_the_configured_document_and_open_it()
    {
        // Nothing is seeded here: the page binds a DocumentInfo as its context, and the test only
        // checks that the Url it shows is the one that gets opened.
        var (app, screen) = standIns.StartApp();
        var info = Go<CalraNex.Models.DocumentInfo>(app, screen, "go fihrulespage");

        screen.Execute("tap Open FIH Rules");
        app.Settle();

        Assert.Empty(app.Alerts);
        lock (HeadlessEssentials.Requests) Assert.Contains($"open {info.Url}", HeadlessEssentials.Requests);
    }

    [Fact]
    public void Tech_table_admin_dashboard_counts_the_season_without_officials_and_rankings_list_the_standings()
    {
        var (app, screen) = Start(standIns);
        var model = Go<TechTableAdminDashboardPageModel>(app, screen, "go techtableadmindashboard");

        // With no officials seeded the count is 0; FixturesCount takes both season-5 fixtures, and
        // UpcomingFixturesCount only 901.
        Assert.Equal("Season 2026", model.CurrentSeasonName);
        Assert.Equal(0, model.OfficialsCount);
        Assert.Equal(2, model.FixturesCount);
        Assert.Equal(1, model.UpcomingFixturesCount);

        // The rankings route reuses LeagueStandingsPageModel on its own page type, so the page
        // class is checked as well.
        Go<LeagueStandingsPageModel>(app, screen, "go techtableadminrankings");
        Assert.IsType<CalraNex.Pages.TechTableAdmin.TechTableAdminRankingsPage>(app.CurrentPage);
    }

    [Fact]
    public async Task Umpire_downloads_and_the_dashboard_and_fixtures_show_the_assigned_fixture()
    {
        var id = Random.Shared.Next(70000, 80000);
        var email = $"ump{id}@j9.test";
        await DownloadAfterLoginTests.SeedAsync(standIns);
        await standIns.SeedApiAsync("Member/UpsertCurrentSeasonMember", new JsonObject { ["memberId"] = id, ["name"] = "Uma", ["surname"] = "Whistle",
            ["email"] = email, ["calendarSeasonId"] = 3, ["memberCode"] = $"M{id}", ["isActive"] = true });
        // The fixture's homeUmpireMemberid is the new member's id, which assigns it to the umpire
        // who signs in below.
        await standIns.SeedApiAsync("FederationFixture/UpsertFederationFixture", new JsonObject { ["federationFixtureId"] = id, ["calendarSeasonId"] = 3,
            ["fixtureDateTime"] = DateTime.Today.AddDays(7), ["associationFederationId"] = 1, ["homeUmpireMemberid"] = id, ["homeAffiliateName"] = "Harbour HC",
            ["homeLeagueName"] = "Harbour A", ["awayLeagueName"] = "Ridge A", ["federationFixtureLeagueName"] = "Premier" });
        await standIns.UserAsync(email, "Pass#1234", "Umpire");
        var (app, screen) = standIns.StartApp();
        DownloadAfterLoginTests.Started.Add(app);
        StandIns.SignIn(app, screen, email, "Pass#1234");
        // The download has to finish before the dashboard opens, because its counts come from the
        // rows the download writes on the device.
        DownloadAfterLoginTests.SyncNow(app);

        var dashboard = Go<UmpireDashboardPageModel>(app, screen, "tap Dashboard");
        // Exactly one game, the seeded fixture assigned to this umpire.
        Assert.Equal(1, dashboard.GamesUmpiredCount);
        Assert.Contains("Harbour HC", screen.Render());

        // Going back returns to the landing page, where the Fixtures tile is.
        screen.Execute("back");
        app.Settle();
        var fixtures = Go<FixtureViewModel>(app, screen, "tap Fixtures");
        Assert.Equal(id, Assert.Single(fixtures.FilteredFixtures).FederationFixtureId);
        // Alerts the download left open are closed so that later tests' alerts are not held back.
        DownloadAfterLoginTests.CloseAlerts();
    }

    /// <summary>
    /// Each row gives a tile label and the exact page type it must open; no one signs in, and the
    /// landing page is reached by route.
    /// </summary>
    [Theory]
    [InlineData("Dashboard", typeof(CalraNex.Pages.TechTableAdmin.TechTableAdminDashboardPage))]
    [InlineData("Officials", typeof(CalraNex.Pages.FederationOfficial.FederationOfficialsPage))]
    [InlineData("Pending Uploads", typeof(CalraNex.Pages.Shared.PendingUploadPage))]
    public void Team_manager_tiles_open_their_pages(string tile, Type page)
    {
        var (app, screen) = standIns.StartApp();
        screen.Execute("go teammanagercoachlanding");
        app.Settle();

        screen.Execute($"tap {tile}");
        app.Settle();

        Assert.IsType(page, app.CurrentPage);
        // No alert shows that the tile opened its page without an error.
        Assert.Empty(app.Alerts);
    }
}
