// Member pages and broadcasts (jobs.md C 16-19, E 41-42): the member's profile after sign-in, and broadcasts
// on rows in the device's SQLite database (broadcasts are kept only there).
using System.Text.Json.Nodes;
using CalraNex.Headless;
using CalraNex.PageModels;
using CalraNex.Pages;
using CalraNex.Pages.FederationAdmin;
using CalraNex.Tests.Sync;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Tests.Member;

/// <summary>
/// IDisposable makes xUnit call Dispose after each test, on the new instance it creates for that
/// test.
/// </summary>
[Collection("app")]
public class MemberTests(StandIns standIns) : IDisposable
{
    /// <summary>
    /// Set by Start, so Dispose knows which app's alerts to close; it stays null when a test never
    /// starts the app.
    /// </summary>
    HeadlessApp? _app;

    (HeadlessApp App, TextScreen Screen) Start() { var started = standIns.StartApp(); _app = started.App; return started; }

    // An alert left open holds back every later alert in the process (WinUIDialogHelper's semaphore), so each test closes its own.
    public void Dispose()
    {
        // Tests that never started the app have nothing to close.
        if (_app is null) return;
        // Settle first, so that alerts still on their way are open before the loop.
        _app.Settle();
        // ToList copies the list, since answering an alert can change Alerts while it is walked;
        // the last button is the one that gets pressed.
        foreach (var alert in _app.Alerts.ToList()) alert.Answer(alert.Buttons[^1]);
        // A second Settle lets the answered dialogs finish closing.
        _app.Settle();
    }

    /// <summary>
    /// Each call opens a new context, and the caller disposes it.
    /// </summary>
    static SqliteDbContext Db() => MauiProgram.ServiceProvider.GetRequiredService<IDbContextFactory<SqliteDbContext>>().CreateDbContext();

    static void Eventually(HeadlessApp app, Func<bool> done)
    {
        // Up to 40 rounds of Settle(100), stopping as soon as done is true; the final assert
        // checks once more, so a timeout fails here.
        for (var i = 0; i < 40 && !done(); i++) app.Settle(100);
        Assert.True(done());
    }

    // The download prompt comes a little after sign-in; an alert left open would hold back the app's later ones.
    static void DeclineDownload(HeadlessApp app, TextScreen screen)
    {
        // Waits up to 40 rounds for the first alert, then answers Later whether or not one has
        // appeared.
        for (var i = 0; i < 40 && app.Alerts.Count == 0; i++) app.Settle(100);
        screen.Execute("answer Later");
    }

    /// <summary>A member-only user with two matches on the server signs in, downloads, and lands on the profile page.</summary>
    async Task<(HeadlessApp App, TextScreen Screen, MemberLandingPageModel Model, int Id)> MemberAsync(string name, int id)
    {
        // The address comes from name, so each caller needs a different name to get its own
        // account.
        var email = $"{name}@j3.example";
        await DownloadAfterLoginTests.SeedAsync(standIns);
        await standIns.SeedApiAsync("Member/UpsertCurrentSeasonMember", new JsonObject { ["memberId"] = id, ["name"] = "Ann", ["surname"] = name,
            ["email"] = email, ["cellphone"] = "0820000000", ["idNumber"] = "9001010000000", ["calendarSeasonId"] = 3, ["memberCode"] = $"M{id}", ["isActive"] = true, ["affiliateName"] = "Northgate HC" });
        // Two matches for fixtures 501 and 502 in team 11, with row ids made from the member id:
        // for 601 they are 6010 and 6011, so callers with different ids do not collide.
        await standIns.SeedApiAsync("FixtureMember/UpsertFixtureMember", new JsonArray(
            new JsonObject { ["fixtureMemberId"] = id * 10, ["federationFixtureId"] = 501, ["affiliateLeagueV1Id"] = 11, ["memberId"] = id, ["calendarSeasonId"] = 3 },
            new JsonObject { ["fixtureMemberId"] = id * 10 + 1, ["federationFixtureId"] = 502, ["affiliateLeagueV1Id"] = 11, ["memberId"] = id, ["calendarSeasonId"] = 3 }));
        await standIns.UserAsync(email, "secret1", "Member");
        var (app, screen) = Start();
        StandIns.SignIn(app, screen, email, "secret1");
        DownloadAfterLoginTests.SyncNow(app);
        // The landing page only appears after the download, so the test waits for it.
        Eventually(app, () => app.CurrentPage is MemberLandingPage);
        var model = (MemberLandingPageModel)app.CurrentPage.BindingContext;
        // The model fills FullName after the page shows, so the test waits again before handing
        // the model back.
        Eventually(app, () => model.FullName == $"Ann {name}");
        return (app, screen, model, id);
    }

    static void AddBroadcasts()
    {
        using var db = Db();
        // The two broadcasts are a month apart, and only the second sets Importance, which leaves
        // the first on its default.
        db.AddRange(new SqliteFederationBroadcast { Title = "Pitch closed", Body = "Main pitch closed on Saturday.", DateCreated = new DateTime(2026, 2, 1) },
            new SqliteFederationBroadcast { Title = "AGM notice", Body = "The AGM is on 12 March.", DateCreated = new DateTime(2026, 3, 1), Importance = "High" });
        db.SaveChanges();
    }

    [Fact]
    public async Task Member_lands_on_the_profile_with_league_stats()
    {
        var (_, screen, model, _) = await MemberAsync("stats", 601);
        Assert.Contains("Northgate HC", screen.Render());

        // A member's download carries no team names, so the row is named by the team's id.
        var row = Assert.Single(model.LeagueStats);
        // Both matches are in team 11, so they fold into one row named "League 11" with 2 played,
        // and the total is also 2.
        Assert.Equal(("League 11", 2), (row.LeagueName, row.MatchesPlayed));
        Assert.Equal(2, model.MatchesPlayed);
    }

    [Fact]
    public async Task Member_edits_the_cellphone_and_it_is_uploaded_at_sign_out()
    {
        var (app, screen, model, id) = await MemberAsync("edit", 611);
        // Save is disabled until a field changes.
        Assert.False(model.SaveCommand.CanExecute(null));

        // The type command finds the entry by its placeholder text, and the rest of the command is
        // the value.
        screen.Execute("type 10-digit cellphone number 0831112222");
        screen.Execute("tap Save");
        app.Settle();

        using (var db = Db())
        {
            var member = db.SqliteCurrentSeasonMembers.Single(m => m.MemberId == id);
            // Saving writes the local row and flags SyncRequired, which marks it for a later
            // upload.
            Assert.Equal(("0831112222", true), (member.Cellphone, member.SyncRequired));
        }
        // After saving there is nothing unsaved, so Save is disabled again.
        Assert.False(model.SaveCommand.CanExecute(null));

        var connectivity = app.MauiApp.Services.GetRequiredService<CalraNex.Services.IConnectivityService>();
        Eventually(app, () => connectivity.IsOnline); // the pending changes are asked about only online
        screen.Execute("menu");
        screen.Execute("tap Sign Out");
        // Sign-out asks about the pending change; choosing Sync & Sign Out uploads it before
        // signing out.
        DownloadAfterLoginTests.WaitForAlert(app, "Unsynced Changes").Answer("Sync & Sign Out");
        Eventually(app, () => standIns.ApiRows("Member").Any(r => (int?)r?["memberId"] == id && (string?)r?["cellphone"] == "0831112222"));
        using var check = Db();
        // NotEqual(true) accepts false or null, so either way the row is no longer flagged for
        // upload.
        Assert.NotEqual(true, check.SqliteCurrentSeasonMembers.Single(m => m.MemberId == id).SyncRequired);
    }

    [Fact]
    public void Broadcasts_list_newest_first_with_normal_as_the_default_priority()
    {
        var (app, _) = Start();
        // The rows are added after Start, so they land in this run's database.
        AddBroadcasts();
        // The model is taken straight from the service provider, with no navigation, and its load
        // task is pumped on the app's loop.
        var model = MauiProgram.ServiceProvider.GetRequiredService<BroadcastsPageModel>();

        var load = model.LoadBroadcastsAsync();
        Eventually(app, () => load.IsCompleted);

        // Newest first puts the March broadcast ahead of the February one, and the broadcast with
        // no Importance shows as "Normal".
        Assert.Equal(new[] { ("AGM notice", "High"), ("Pitch closed", "Normal") }, model.Broadcasts.Select(b => (b.Title, b.Priority)));
    }

    [Fact]
    public void A_broadcast_opens_in_full_and_closes_back()
    {
        var (app, screen) = Start();
        var item = new BroadcastItem { Title = "AGM notice", Message = "The AGM is on 12 March at the club house.", Priority = "High" };

        // The item is handed over as a navigation parameter, so nothing is read from the database;
        // the task is not awaited, and Settle runs the navigation.
        Shell.Current.GoToAsync("BroadcastDetailPage", new Dictionary<string, object> { ["broadcast"] = item });
        app.Settle();
        Assert.IsType<BroadcastDetailPage>(app.CurrentPage);
        Assert.Contains("The AGM is on 12 March at the club house.", screen.Render());

        screen.Execute("tap Close");
        app.Settle();
        // Closing goes back to MainPage, where the app started.
        Assert.IsType<MainPage>(app.CurrentPage);
    }

    /// <summary>A federation admin signs in, declines the download, and opens Broadcasts from the menu.</summary>
    async Task<(HeadlessApp App, TextScreen Screen)> BroadcastsPageAsync(string name)
    {
        // A federation admin with no member rows; declining the download leaves just the two
        // broadcasts added here.
        await standIns.UserAsync($"{name}@j3.example", "secret1", "FederationAdmin");
        var (app, screen) = Start();
        AddBroadcasts();
        StandIns.SignIn(app, screen, $"{name}@j3.example", "secret1");
        DeclineDownload(app, screen);
        app.Settle();
        screen.Execute("tap Broadcasts");
        app.Settle();
        Assert.IsType<FederationBroadcastsPage>(app.CurrentPage);
        return (app, screen);
    }

    [Fact]
    public async Task Federation_admin_opens_broadcasts_from_the_menu_and_searches_them()
    {
        var (app, screen) = await BroadcastsPageAsync("fedlist");
        var model = (FederationBroadcastsPageModel)app.CurrentPage.BindingContext;
        // Both broadcasts show before any search.
        Assert.Equal(2, model.FilteredBroadcasts.Count);

        // The filter acts on typing alone, with no Settle, and the lowercase "agm" still finds
        // "AGM notice".
        screen.Execute("type Search broadcasts... agm");
        Assert.Equal("AGM notice", Assert.Single(model.FilteredBroadcasts).Title);
    }

    [Fact]
    public async Task Federation_admin_creates_edits_and_deletes_a_broadcast()
    {
        var (app, screen) = await BroadcastsPageAsync("fededit");
        // Do settles after every command; Titles reads all titles, sorted, through a new context
        // each time, so it sees what each step saved.
        void Do(params string[] commands) { foreach (var c in commands) { screen.Execute(c); app.Settle(); } }
        string[] Titles() { using var db = Db(); return db.SqliteFederationBroadcasts.Select(b => b.Title).OrderBy(t => t).ToArray(); }

        // "+" opens an empty detail page, and Create Broadcast saves a third row.
        Do("tap +", "type Enter broadcast title Fixtures out", "type Enter broadcast message The new fixtures are out.", "tap Create Broadcast");
        Assert.Equal(new[] { "AGM notice", "Fixtures out", "Pitch closed" }, Titles());

        // Tapping a title opens that broadcast for editing, and Update Broadcast renames it in
        // place.
        Do("tap Fixtures out", "type Enter broadcast title Fixtures are out", "tap Update Broadcast");
        Assert.Equal(new[] { "AGM notice", "Fixtures are out", "Pitch closed" }, Titles());

        // Delete asks for confirmation, answered with Delete, which leaves two rows and returns to
        // the list.
        Do("tap Pitch closed", "tap Delete Broadcast", "answer Delete");
        Assert.Equal(new[] { "AGM notice", "Fixtures are out" }, Titles());
        Assert.IsType<FederationBroadcastsPage>(app.CurrentPage);
    }

    [Fact]
    public void Broadcast_without_a_title_is_refused()
    {
        var (app, screen) = Start();
        AddBroadcasts();
        // The detail page is opened by route, and only a message is typed, so the title is empty.
        screen.Execute("go FederationBroadcastDetailPage");
        app.Settle();
        screen.Execute("type Enter broadcast message No title here.");
        screen.Execute("tap Create Broadcast");
        app.Settle();

        // The validation message shows on the page, and the page stays open.
        Assert.Contains("~~~ Please enter a title.", screen.Render());
        Assert.IsType<FederationBroadcastDetailPage>(app.CurrentPage);
        using var db = Db();
        // Still only the two seeded rows: nothing was saved.
        Assert.Equal(2, db.SqliteFederationBroadcasts.Count());
    }
}
