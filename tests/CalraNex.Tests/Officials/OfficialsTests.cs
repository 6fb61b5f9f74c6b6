// Jobs 48-52: the tech-table admin's officials (list and open, make a member an official, provision a new one,
// edit, remove) from the "Officials" tile, on the API seed of Sync/api-seed.json (officials 1 Dee Turf, 2 Ben Stick).
using System.Text.Json.Nodes;
using CalraNex.Headless;
using CalraNex.PageModels.FederationOfficial;
using CalraNex.Tests.Sync;

namespace CalraNex.Tests.Officials;

/// <summary>
/// Dispose closes the alerts each test leaves open, after every test.
/// </summary>
[Collection("app")]
public class OfficialsTests(StandIns standIns) : IDisposable
{
    public void Dispose() => DownloadAfterLoginTests.CloseAlerts();

    /// <summary>A tech-table admin signed in on a new device after the download, on the officials page.</summary>
    async Task<(HeadlessApp App, TextScreen Screen, FederationOfficialPageModel Model)> OfficialsAsync(string email)
    {
        // The base API seed supplies the officials and members; the account gets the
        // TechTableAdmin role.
        await DownloadAfterLoginTests.SeedAsync(standIns);
        await standIns.UserAsync(email, "Pass#1234", "TechTableAdmin");
        var (app, screen) = standIns.StartApp();
        DownloadAfterLoginTests.Started.Add(app);
        StandIns.SignIn(app, screen, email, "Pass#1234");
        // The download has to finish before the tile is tapped, so the list reads the downloaded
        // officials.
        DownloadAfterLoginTests.SyncNow(app);
        screen.Execute("tap Officials");
        app.Settle();
        // The page model is returned for tests that run its commands directly.
        return (app, screen, Assert.IsType<FederationOfficialPageModel>(app.CurrentPage.BindingContext));
    }

    static void Answer(HeadlessApp app, string title, string button)
    {
        // Waits for the alert with this title, answers it, then settles so its effect lands.
        DownloadAfterLoginTests.WaitForAlert(app, title).Answer(button);
        app.Settle();
    }

    static JsonNode? ApiOfficial(StandIns standIns, int memberId) =>
        standIns.ApiRows("FederationOfficial").LastOrDefault(r => (int?)r?["memberId"] == memberId);

    [Fact]
    public async Task The_officials_tile_lists_the_downloaded_officials_and_opens_one()
    {
        var (app, screen, _) = await OfficialsAsync("tta-list@j6.test");

        var page = screen.Render();
        // Each row reads name, member code, club, email and roles, separated by " | ".
        Assert.Contains("Ben Stick | M102 | Northgate HC | ben@calranex.test | Umpire", page);
        Assert.Contains("Dee Turf | M104 | Riverside HC | tt@calranex.test | Tech table", page);

        screen.Execute("tap Dee Turf");
        app.Settle();
        var details = screen.Render();
        Assert.Contains("FederationAdminMemberDetailPage", details);
        // The detail fields have no labels, so they are matched by their values.
        Assert.Contains("\"\": 8504045000084", details); // ID Number
        Assert.Contains("\"\": 0820000104", details); // Contact No

        // Saving with no change still asks Confirm and then reports success.
        screen.Execute("tap Save");
        Answer(app, "Confirm", "Save");
        Assert.Equal("Personal information updated successfully.", DownloadAfterLoginTests.WaitForAlert(app, "Saved").Message);
    }

    [Fact]
    public async Task A_selected_member_becomes_an_umpire_locally_and_on_the_server()
    {
        var (app, screen, _) = await OfficialsAsync("tta-add@j6.test");
        screen.Execute("tap Add Official");
        app.Settle();
        var select = Assert.IsType<FederationOfficialMemberSelectPageModel>(app.CurrentPage.BindingContext);
        select.IsUmpire = true; // the "Umpire" check box

        // The member has to be tapped after IsUmpire is set, so the member is added as an umpire.
        screen.Execute("tap Cleo");
        app.Settle();
        // The button's label counts the selection, and tapping it adds the selected members.
        screen.Execute("tap 1 Member Selected");
        app.Settle();

        Assert.Contains("Cleo Ball | M103 | Northgate HC | member@calranex.test | Umpire", screen.Render());
        using var db = DownloadAfterLoginTests.Db(app);
        // The umpire shows up four times: the local official row, the local role, the server's
        // official and the server's role.
        Assert.True(db.SqliteFederationOfficials.Single(o => o.MemberId == 103).IsUmpire);
        Assert.Contains(db.SqliteMemberRoles, r => r.MemberId == 103 && r.RoleName == "Umpire");
        Assert.Equal(true, (bool?)ApiOfficial(standIns, 103)?["isUmpire"]);
        Assert.Contains(standIns.ApiRows("MemberRole"), r => (int?)r?["memberId"] == 103 && (string?)r?["roleName"] == "Umpire");
    }

    [Fact]
    public async Task Provisioning_creates_the_member_in_sql_server_and_the_official()
    {
        var (app, screen, _) = await OfficialsAsync("tta-provision@j6.test");
        screen.Execute("tap Add Official");
        app.Settle();
        screen.Execute("tap Eli");
        app.Settle();
        // Provision opens the form for a new person.
        screen.Execute("tap Provision");
        app.Settle();
        screen.Execute("type Enter first name Fay");
        screen.Execute("type Enter surname Whistle");
        screen.Execute("type Enter email address fay@j6.test");
        screen.Execute("tap Create Official");
        // Creating asks Confirm, then shows Success.
        Answer(app, "Confirm", "Create");
        Answer(app, "Success", "OK");

        Assert.Contains("Fay Whistle | fay@j6.test", screen.Render());
        var memberId = Convert.ToInt32(await standIns.SqlAsync("SELECT MemberId FROM Members WHERE Email = @e", ("@e", "fay@j6.test")));
        using var db = DownloadAfterLoginTests.Db(app);
        Assert.Equal("Fay Whistle", db.SqliteFederationOfficials.Single(o => o.MemberId == memberId).MemberFullname);
        Assert.NotNull(ApiOfficial(standIns, memberId));
    }

    [Fact]
    public async Task Provisioning_with_a_members_email_is_refused()
    {
        var (app, screen, _) = await OfficialsAsync("tta-duplicate@j6.test");
        // The form is opened by route; the email entered belongs to a downloaded member.
        screen.Execute("go federationadminprovisionofficial");
        app.Settle();
        screen.Execute("type Enter first name Ada");
        screen.Execute("type Enter surname Again");
        screen.Execute("type Enter email address aa@calranex.test");
        screen.Execute("tap Create Official");

        Assert.Contains("already exists (Ada North)", DownloadAfterLoginTests.WaitForAlert(app, "Duplicate Email").Message);
        Assert.Null(await standIns.SqlAsync("SELECT MemberId FROM Members WHERE Email = @e", ("@e", "aa@calranex.test")));
    }

    [Fact]
    public async Task Editing_an_official_adds_the_tech_table_role()
    {
        var (app, screen, model) = await OfficialsAsync("tta-edit@j6.test");
        // The command runs directly with the list item, which bypasses any tap target.
        model.EditOfficialCommand.Execute(model.FilteredOfficials.Single(o => o.FullName == "Ben Stick"));
        app.Settle();
        // The switch and entry are found by their names, not by labels.
        screen.Execute("tap IsTechTableSwitch");
        screen.Execute("type CellphoneEntry 0829990102");
        screen.Execute("tap Save");
        Answer(app, "Success", "OK");

        // The row now carries both roles.
        Assert.Contains("Ben Stick | M102 | Northgate HC | ben@calranex.test | Umpire | Tech table", screen.Render());
        using var db = DownloadAfterLoginTests.Db(app);
        // The change shows up locally on the official and the role, and on the server on the
        // official flag and the member's cellphone.
        Assert.True(db.SqliteFederationOfficials.Single(o => o.FederationOfficialId == 2).IsTechTable);
        Assert.Contains(db.SqliteMemberRoles, r => r.MemberId == 102 && r.RoleName == "TechTable");
        Assert.Equal(true, (bool?)ApiOfficial(standIns, 102)?["isTechTable"]);
        Assert.Contains(standIns.ApiRows("Member"), r => (int?)r?["memberId"] == 102 && (string?)r?["cellphone"] == "0829990102");
    }

    [Fact]
    public async Task Removing_an_official_deletes_it_locally_and_on_the_server()
    {
        var (app, screen, model) = await OfficialsAsync("tta-remove@j6.test");
        // Run directly with the list item; the removal asks for confirmation first.
        model.RemoveOfficialCommand.Execute(model.FilteredOfficials.Single(o => o.FullName == "Dee Turf"));
        Answer(app, "Remove Official", "Remove");

        Assert.DoesNotContain("Dee Turf", screen.Render());
        using var db = DownloadAfterLoginTests.Db(app);
        // Locally the row is kept and marked IsDelete, while on the server the official row is
        // gone.
        Assert.True(db.SqliteFederationOfficials.Single(o => o.FederationOfficialId == 1).IsDelete);
        // Any TechTable role left locally for this member has to be marked deleted.
        Assert.DoesNotContain(db.SqliteMemberRoles, r => r.MemberId == 104 && r.RoleName == "TechTable" && r.IsDelete != true);
        Assert.Null(ApiOfficial(standIns, 104));
        Assert.DoesNotContain(standIns.ApiRows("MemberRole"), r => (int?)r?["memberId"] == 104 && (string?)r?["roleName"] == "TechTable");
    }
}
