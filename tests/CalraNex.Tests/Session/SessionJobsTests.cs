// Sign-in and session jobs (jobs.md A, B) through the app's pages as MauiProgram joins them, on the stand-ins.
using CalraNex.Headless;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Alerts;
using Microsoft.Maui.Storage;
using MimeKit;
using WelvaDor.Data.Models.Sqlite;
using static CalraNex.Tests.Sync.DownloadAfterLoginTests;

namespace CalraNex.Tests.Session;

[Collection("app")]
public class SessionJobsTests(StandIns standIns)
{
    static string NewEmail(string who) => $"{who}-{Guid.NewGuid():N}@session.test";

    /// <summary>Runs the app until the probe finds what a job's effect should leave (its delays and mails outlast Settle).</summary>
    static T Until<T>(HeadlessApp app, Func<T?> probe, string what)
    {
        var end = Environment.TickCount64 + 10000;
        while (Environment.TickCount64 < end)
        {
            if (probe() is { } found && !Equals(found, false)) return found;
            app.Dispatcher.RunOne(50);
        }
        throw new TimeoutException($"no {what}; page {app.CurrentPage.GetType().Name}, alerts: {string.Join(", ", app.Alerts.Select(a => a.Title))}");
    }

    /// <summary>Runs the app until an alert with this title is open.</summary>
    static OpenAlert Alert(HeadlessApp app, string title) =>
        Until(app, () => app.Alerts.LastOrDefault(a => a.Title == title), $"alert \"{title}\"");

    /// <summary>A scalar from the SQL stand-in once the app runs (the app's loop is this thread's context, so it is run meanwhile).</summary>
    object? Sql(HeadlessApp app, string sql, string email) => app.Dispatcher.RunUntil(standIns.SqlAsync(sql, ("@email", email)));

    /// <summary>The mail the SMTP stand-in holds for this address with this subject.</summary>
    MimeMessage? Mail(string email, string subject) =>
        Directory.Exists(standIns.MailFolder)
            ? Directory.GetFiles(standIns.MailFolder, "*.eml").Select(f => MimeMessage.Load(f))
                .FirstOrDefault(m => m.To.Mailboxes.Any(a => a.Address == email) && m.Subject.Contains(subject))
            : null;

    /// <summary>Carries out the commands, then lets the app settle (a "go" needs its own Do: navigation ends on the loop).</summary>
    static void Do(HeadlessApp app, TextScreen screen, params string[] commands)
    {
        foreach (var command in commands) screen.Execute(command);
        app.Settle();
    }

    /// <summary>Signs in and declines the download the app offers afterwards.</summary>
    static void SignIn(HeadlessApp app, TextScreen screen, string email, string password)
    {
        StandIns.SignIn(app, screen, email, password);
        Alert(app, "Sync Data").Answer("Later");
        app.Settle();
    }

    [Theory]
    [InlineData("TechTableAdmin", typeof(CalraNex.Pages.TechTableAdmin.TechTableAdminLandingPage))]
    [InlineData("AffiliateAdmin", typeof(CalraNex.Pages.AffiliateAdmin.AffiliateAdminLandingPage))]
    [InlineData("Umpire", typeof(CalraNex.Pages.Umpire.UmpireLandingPage))]
    public async Task Each_role_opens_its_landing_page(string role, Type page)
    {
        var email = NewEmail(role);
        await standIns.UserAsync(email, "Secret1!", role);
        var (app, screen) = standIns.StartApp();

        SignIn(app, screen, email, "Secret1!");

        Assert.IsType(page, app.CurrentPage);
        // The landing page is the root of the role's own flyout section, not a page over the main one.
        Assert.DoesNotContain("//main", Shell.Current.CurrentState.Location.ToString());
        // The bearer token is kept in secure storage only.
        Assert.Null(Preferences.Get("AuthToken", (string?)null));
    }

    [Fact]
    public async Task Wrong_password_is_refused_with_the_pages_message()
    {
        var email = NewEmail("wrong");
        await standIns.UserAsync(email, "Secret1!");
        var (app, screen) = standIns.StartApp();

        StandIns.SignIn(app, screen, email, "Secret9!");

        Assert.Equal("Invalid credentials.", AlertMessages.Shown[^1]);
        Assert.IsType<CalraNex.Pages.LoginPage>(app.CurrentPage);
        Assert.Null(await SecureStorage.GetAsync("auth_token"));
    }

    [Fact]
    public async Task Check_for_updates_offers_a_newer_version()
    {
        var (app, screen) = standIns.StartApp();
        var version = Path.Combine(standIns.Folder, "api", "update", "version.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(version)!);
        File.WriteAllText(version, "99.0.0.0");
        try
        {
            Do(app, screen, "go about");
            Do(app, screen, "tap Check for Updates");
            var alert = Alert(app, "Update Available");
            Assert.Contains("Version 99.0.0.0 is available", alert.Message);
            alert.Answer("Later");
            app.Settle(); // lets the answered alert release the app's one-dialog gate
        }
        finally { File.Delete(version); }
    }

    [Fact]
    public async Task A_pending_member_role_is_granted_at_sign_in_and_opens_its_landing_page()
    {
        var email = NewEmail("pending");
        await standIns.UserAsync(email, "Secret1!");
        await standIns.SqlAsync("INSERT INTO SqlServerMemberRoles (RoleId, MemberEmail, IsSynced) SELECT Id, @email, 0 FROM AspNetRoles WHERE Name = 'Umpire'",
            ("@email", email));
        var (app, screen) = standIns.StartApp();

        SignIn(app, screen, email, "Secret1!");

        Assert.Equal(1, Sql(app, "SELECT COUNT(*) FROM AspNetUserRoles ur JOIN AspNetUsers u ON u.Id = ur.UserId " +
            "JOIN AspNetRoles r ON r.Id = ur.RoleId WHERE u.Email = @email AND r.Name = 'Umpire'", email));
        Assert.IsType<CalraNex.Pages.Umpire.UmpireLandingPage>(app.CurrentPage);
    }

    [Fact]
    public void Register_creates_the_account_and_returns_to_sign_in()
    {
        var email = NewEmail("register");
        var (app, screen) = standIns.StartApp();

        Do(app, screen, "go register");
        Do(app, screen, "type Enter your name Reg", $"type Enter your email {email}", "type PasswordEntry Secret1!", "type ConfirmPasswordEntry Secret1!", "tap Register");

        Assert.Contains("Account created successfully. Please sign in.", AlertMessages.Shown);
        Assert.IsType<CalraNex.Pages.LoginPage>(app.CurrentPage);
        Assert.Equal(1, Sql(app, "SELECT COUNT(*) FROM AspNetUsers WHERE Email = @email", email));
    }

    [Fact]
    public async Task A_mailed_reset_code_resets_the_password()
    {
        var email = NewEmail("reset");
        await standIns.UserAsync(email, "Secret1!", "Umpire");
        var (app, screen) = standIns.StartApp();

        Do(app, screen, "go forgotpassword");
        Do(app, screen, $"type Enter your email {email}", "tap Send Verification Code");
        Until(app, () => app.CurrentPage is CalraNex.Pages.VerifyResetOtpPage, "code page"); // opened once the mail is sent
        var mail = Mail(email, "reset code")!;
        var code = Regex.Match(mail.HtmlBody, @"verification code: (\d{6})").Groups[1].Value;
        Do(app, screen, $"type Enter 6-digit code {code}", "type Enter new password Newer1!", "type Confirm new password Newer1!", "tap Reset Password");
        Alert(app, "Success").Answer("OK");
        app.Settle();

        SignIn(app, screen, email, "Newer1!");
        Assert.IsType<CalraNex.Pages.Umpire.UmpireLandingPage>(app.CurrentPage);
    }

    [Fact]
    public async Task Change_password_saves_it_and_mails_the_user()
    {
        var email = NewEmail("change");
        await standIns.UserAsync(email, "Secret1!", "Umpire");
        var (app, screen) = standIns.StartApp();
        SignIn(app, screen, email, "Secret1!");

        Do(app, screen, "go ChangePasswordPage");
        Do(app, screen, "type Current password Secret1!", "type New password Newer1!", "type Confirm new password Newer1!");
        screen.Execute("tap Save"); // the page stays busy while its alert is open, so Settle would wait it out
        Alert(app, "Password Changed").Answer("OK");
        Until(app, () => Mail(email, "password was changed"), "password-changed mail");
        app.Settle();

        Assert.IsType<CalraNex.Pages.MainPage>(app.CurrentPage);
        StandIns.SignIn(app, screen, email, "Secret1!");
        Assert.Equal("Invalid credentials.", AlertMessages.Shown[^1]);
    }

    /// <summary>A user with this role, whose member row is on the device (as the download leaves it), signed in.</summary>
    async Task<(HeadlessApp App, TextScreen Screen, int MemberId)> SignInMemberAsync(string name, string role, int firstId)
    {
        var email = NewEmail(name);
        var memberId = firstId + (email.GetHashCode() & 0xFFFF);
        await standIns.UserAsync(email, "Secret1!", role);
        var (app, screen) = standIns.StartApp();
        using (var db = Db(app))
        {
            db.SqliteAllCurrentSeasonMembers.Add(new SqliteAllCurrentSeasonMember { MemberId = memberId, Email = email, MemberEmail = email });
            db.SaveChanges();
        }
        SignIn(app, screen, email, "Secret1!");
        return (app, screen, memberId);
    }

    [Fact]
    public async Task Set_pin_saves_it_and_uploads_it()
    {
        var (app, screen, memberId) = await SignInMemberAsync("pin", "Umpire", 500000);

        Do(app, screen, "go //setotp");
        Do(app, screen, "type PIN 4821", "type Confirm PIN 4821", "tap Set PIN");
        // The page shows its success while it waits 1.5 s before going back (from this menu root there is no page to go back to).
        var model = (CalraNex.PageModels.SetOtpPageModel)app.CurrentPage.BindingContext;
        Until(app, () => model.HasSuccess || model.HasError, "PIN message");

        Assert.Equal("", model.ErrorMessage);

        var row = standIns.ApiRows("MemberOtp").Single(r => (int?)r?["memberId"] == memberId);
        Assert.False(string.IsNullOrEmpty((string?)row!["hashedOtpPin"]));
        Assert.NotEqual("4821", (string?)row["hashedOtpPin"]);
    }

    [Fact]
    public async Task Coach_otp_tile_opens_set_pin_and_the_pin_is_uploaded()
    {
        var (app, screen, memberId) = await SignInMemberAsync("coachpin", "TeamManagerCoach", 600000);

        Do(app, screen, "tap OTP");
        Assert.IsType<CalraNex.Pages.SetOtpPage>(app.CurrentPage);
        Do(app, screen, "type PIN 4822", "type Confirm PIN 4822", "tap Set PIN");
        Until(app, () => standIns.ApiRows("MemberOtp").Any(r => (int?)r?["memberId"] == memberId), "uploaded PIN");
    }

    [Fact]
    public async Task Sign_out_returns_to_the_main_page()
    {
        var email = NewEmail("signout");
        await standIns.UserAsync(email, "Secret1!", "Umpire");
        var (app, screen) = standIns.StartApp();
        SignIn(app, screen, email, "Secret1!");

        Do(app, screen, "menu", "tap Sign Out");

        Assert.IsType<CalraNex.Pages.MainPage>(app.CurrentPage);
        Assert.Null(await SecureStorage.GetAsync("auth_token"));
    }

    [Fact]
    public async Task A_tech_table_user_signed_in_offline_keeps_the_tech_table_menu()
    {
        var email = NewEmail("tt-offline");
        await standIns.UserAsync(email, "Secret1!", "TechTable");
        await SeedAsync(standIns);
        await standIns.SeedApiAsync("MemberRole/UpsertMemberRole", new JsonObject { ["sqlServerMemberRoleId"] = 900000 + (email.GetHashCode() & 0xFFFF),
            ["memberId"] = 104, ["roleId"] = "9722F9A2-AF8D-4251-A651-803BA2BEA110", ["memberEmail"] = email, ["roleName"] = "TechTable" });
        var (app, screen) = standIns.StartApp();
        StandIns.SignIn(app, screen, email, "Secret1!");
        SyncNow(app);
        Do(app, screen, "menu", "tap Online");
        Alert(app, "Work Offline").Answer("Work Offline");
        Do(app, screen, "menu", "tap Sign Out");

        StandIns.SignIn(app, screen, email, "Secret1!");

        Assert.Contains("You are logged in offline. Some features may be unavailable.", AlertMessages.Shown);
        Do(app, screen, "menu");
        Assert.Contains("[menu Tech Table]", screen.Render());
    }

    [Fact]
    public async Task After_a_restart_standings_and_the_add_members_list_read_the_current_season()
    {
        var (first, _) = await SignInAffiliateAdminAsync(standIns, "aa-restart@m1.test");
        SyncNow(first);

        // The same device started again: the session is restored from it, with no download.
        var app = HeadlessApp.Start(Path.GetDirectoryName(FileSystem.Current.AppDataDirectory)!, MauiProgram.CreateMauiApp);
        Started.Add(app);
        var screen = new TextScreen(app);
        Do(app, screen, "go leaguestandings");
        var standings = (CalraNex.PageModels.Shared.LeagueStandingsPageModel)app.CurrentPage.BindingContext;
        Assert.Subset(standings.FilteredItems.Select(s => s.AffiliateLeagueName).ToHashSet(), new HashSet<string?> { "Northgate Men 1", "Riverside Men 1" });

        Do(app, screen, "menu", "tap Teams");
        Do(app, screen, "tap Add Member"); // Northgate Men 1: Ada and Ben play in it, and they are its club's only men
        var addMembers = (CalraNex.Pages.CurrentActiveMembersByAffiliateGenderPageModel)app.CurrentPage.BindingContext;
        Assert.Equal("Northgate Men 1 Members", addMembers.PageTitle);
        Assert.Empty(addMembers.FilteredMembers);
    }
}
