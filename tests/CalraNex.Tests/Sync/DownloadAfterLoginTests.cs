// The download after login (DataSyncDownService.RunSyncRoutineAsync) on the API seed in api-seed.json.
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using CalraNex.Headless;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using WelvaDor.Data.Context;

namespace CalraNex.Tests.Sync;

[Collection("app")]
public class DownloadAfterLoginTests(StandIns standIns) : IDisposable
{
    // Apps started by these tests; an alert left open would hold the app's one-dialog-at-a-time lock for the next app.
    internal static readonly List<HeadlessApp> Started = [];

    public void Dispose() => CloseAlerts();

    /// <summary>Lets the started apps finish and answers whatever they still show (Cancel, Later or OK: the last button).</summary>
    internal static void CloseAlerts()
    {
        foreach (var app in Started)
            for (int i = 0; i < 10; i++)
            {
                app.Dispatcher.RunUntilIdle(200, 5000); // also lets an answered alert release that lock
                if (app.Alerts.Count == 0) break;
                app.Alerts[^1].Answer(app.Alerts[^1].Buttons[^1]);
            }
        Started.Clear();
    }

    /// <summary>Stores every resource of api-seed.json in the API stand-in, as API_SEED does for a new store.</summary>
    internal static async Task SeedAsync(StandIns standIns)
    {
        foreach (var (resource, rows) in JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(ThisFile())!, "api-seed.json")))!.AsObject())
            await standIns.SeedApiAsync($"{resource}/Upsert{resource}", rows);
        // The seed's season 3 is the current one (other tests store other current seasons).
        foreach (var season in standIns.ApiRows("CalendarSeason").Where(s => (int?)s?["calendarSeasonId"] != 3).Select(s => s!.DeepClone().AsObject()))
        {
            season["isCurrent"] = false;
            await standIns.SeedApiAsync("CalendarSeason/UpsertCalendarSeason", new JsonArray(season));
        }
    }

    static string ThisFile([CallerFilePath] string path = "") => path;

    /// <summary>An affiliate admin of the seed's Northgate HC (affiliate 1) with an account, signed in on a new device.</summary>
    internal static async Task<(HeadlessApp App, TextScreen Screen)> SignInAffiliateAdminAsync(StandIns standIns, string email)
    {
        await SeedAsync(standIns);
        await standIns.SeedApiAsync("AffiliateAdmin/UpsertAffiliateAdmin", new JsonObject
        {
            ["affiliateAdminId"] = 1000 + (email.GetHashCode() & 0xFFFFF), ["associationFederationAffiliateId"] = 1, ["affiliateMemberV1Id"] = 201,
            ["calendarSeasonId"] = 3, ["adminAffiliateName"] = "Northgate HC", ["memberId"] = 101, ["memberEmail"] = email, ["isMemberActive"] = true
        });
        await standIns.UserAsync(email, "Pass#1234", "AffiliateAdmin");
        var (app, screen) = standIns.StartApp();
        Started.Add(app);
        StandIns.SignIn(app, screen, email, "Pass#1234");
        return (app, screen);
    }

    /// <summary>Answers "Sync Now" to the sync prompt and OK once the sync is complete.</summary>
    internal static void SyncNow(HeadlessApp app)
    {
        WaitForAlert(app, "Sync Data").Answer("Sync Now");
        WaitForAlert(app, "Sync Complete").Answer("OK");
        app.Settle();
    }

    /// <summary>Runs the app until an alert with this title is open (a sync keeps its overlay busy until then, so Settle would wait it out).</summary>
    internal static OpenAlert WaitForAlert(HeadlessApp app, string title)
    {
        var end = Environment.TickCount64 + 60000;
        while (Environment.TickCount64 < end)
        {
            if (app.Alerts.LastOrDefault(a => a.Title == title) is { } alert) return alert;
            app.Dispatcher.RunOne(50);
        }
        throw new TimeoutException($"no alert \"{title}\"; open: {string.Join(", ", app.Alerts.Select(a => a.Title))}");
    }

    /// <summary>Answers what going back online asks, as a user would: upload now, no download; true once the journal's upload ended.</summary>
    internal static bool AnswerReconnection(HeadlessApp app)
    {
        var alert = app.Alerts.FirstOrDefault(a => a.Title is "Pending Uploads" or "Sync Data" or "Upload Complete");
        alert?.Answer(alert.Title == "Upload Complete" ? "OK" : alert.Title == "Sync Data" ? "Later" : "Upload Now");
        return alert?.Title == "Upload Complete";
    }

    internal static SqliteDbContext Db(HeadlessApp app) =>
        app.MauiApp.Services.GetRequiredService<IDbContextFactory<SqliteDbContext>>().CreateDbContext();

    [Fact]
    public async Task Affiliate_admin_login_downloads_their_affiliate_and_the_dashboard_shows_it()
    {
        var (app, screen) = await SignInAffiliateAdminAsync(standIns, "aa-download@j2.test");

        SyncNow(app);

        using var db = Db(app);
        Assert.Equal("Northgate HC", db.SqliteAffiliateAdmins.Single().AdminAffiliateName);
        Assert.Equal(new[] { 101, 102, 103 }, db.SqliteCurrentSeasonMembers.Select(m => m.MemberId).OrderBy(i => i).ToArray());
        Assert.Subset(db.SqliteFederationFixtures.Select(f => f.FederationFixtureId).ToHashSet(), new HashSet<int> { 501, 502 }); // the store is shared with other tests
        Assert.Equal(3, db.SqliteCalendarSeasons.Single(s => s.IsCurrent).CalendarSeasonId);
        Assert.Contains("Northgate HC", screen.Render());
    }

    [Fact]
    public async Task Later_on_the_sync_prompt_downloads_nothing()
    {
        var (app, _) = await SignInAffiliateAdminAsync(standIns, "aa-later@j2.test");

        WaitForAlert(app, "Sync Data").Answer("Later");
        app.Settle();

        using var db = Db(app);
        Assert.Empty(db.SqliteAffiliateAdmins);
        Assert.Empty(db.SqliteFederationFixtures);
    }
}
