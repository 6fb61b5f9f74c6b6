// Runs the app as the program joins it: the SQL, API and SMTP stand-ins in-process on the ports the settings name,
// and CalraNex started through MauiProgram with the head's platform pieces, in a new data folder for each start.
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using CalraNex.Headless;
using CalraNex.Stubs.Backend;
using CalraNex.Stubs.SqlServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.SqlClient;

namespace CalraNex.Tests;

[CollectionDefinition("app", DisableParallelization = true)]
public sealed class AppCollection : ICollectionFixture<StandIns>;

public sealed class StandIns : IAsyncLifetime
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("calranex-standins-").FullName;
    public string MailFolder => Path.Combine(Folder, "mail");
    string StorePath => Path.Combine(Folder, "api", "store.json");
    TdsServer _sql = null!;
    WebApplication _api = null!;
    SmtpStandIn _smtp = null!;
    HeadlessApp? _app;
    readonly HttpClient _http = new() { BaseAddress = new Uri("http://127.0.0.1:5080/api/") };

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(Path.Combine(Folder, "api"));
        _sql = TdsServer.Start(14330, Path.Combine(Folder, "CalraNex.db"));
        _api = BackendApp.Build("--urls", "http://127.0.0.1:5080", "--store", StorePath);
        await _api.StartAsync();
        _smtp = new SmtpStandIn(2465, MailFolder, Path.Combine(Path.GetTempPath(), "calranex-tests-smtp-cert.pfx"));
        _smtp.Start();
    }

    public async Task DisposeAsync()
    {
        _smtp.Stop();
        await _api.DisposeAsync();
        _sql.Dispose();
    }

    /// <summary>Starts the app on this thread (its main thread) with a new device, and lets start-up settle.</summary>
    public (HeadlessApp App, TextScreen Screen) StartApp()
    {
        // An alert the last app left open would hold the app's process-wide one-dialog-at-a-time gate: cancel it.
        for (var i = 0; _app is { Alerts.Count: > 0 } && i < 20; i++)
        {
            _app.Alerts[^1].Answer(_app.Alerts[^1].Buttons[^1]);
            _app.Dispatcher.RunUntilIdle(100);
        }
        var app = _app = HeadlessApp.Start(Directory.CreateTempSubdirectory("calranex-device-").FullName, MauiProgram.CreateMauiApp);
        return (app, new TextScreen(app));
    }

    /// <summary>Runs T-SQL on the SQL Server stand-in (seed rows, read results).</summary>
    public async Task<object?> SqlAsync(string sql, params (string Name, object Value)[] args)
    {
        await using var connection = new SqlConnection("Server=127.0.0.1,14330;Database=CalraNex;User Id=sa;Password=test;Encrypt=False");
        await connection.OpenAsync();
        var command = new SqlCommand(sql, connection);
        foreach (var (name, value) in args) command.Parameters.AddWithValue(name, value);
        return await command.ExecuteScalarAsync();
    }

    /// <summary>An account on the SQL Server stand-in with the given roles (names as in AspNetRoles).</summary>
    public async Task UserAsync(string email, string password, params string[] roles)
    {
        var id = Guid.NewGuid().ToString();
        await SqlAsync("INSERT INTO AspNetUsers (Id, UserName, NormalizedUserName, Email, NormalizedEmail, EmailConfirmed, PasswordHash, " +
            "PhoneNumberConfirmed, TwoFactorEnabled, LockoutEnabled, AccessFailedCount) VALUES (@id, @email, @norm, @email, @norm, 1, @hash, 0, 0, 0, 0)",
            ("@id", id), ("@email", email), ("@norm", email.ToUpperInvariant()), ("@hash", new PasswordHasher<object>().HashPassword(null!, password)));
        foreach (var role in roles)
            await SqlAsync("INSERT INTO AspNetUserRoles (UserId, RoleId) SELECT @id, Id FROM AspNetRoles WHERE Name = @role", ("@id", id), ("@role", role));
    }

    /// <summary>Signs in through the login page, as a user does, from wherever the app is.</summary>
    public static void SignIn(HeadlessApp app, TextScreen screen, string email, string password)
    {
        screen.Execute("go login");
        app.Settle();
        screen.Execute($"type Enter email {email}");
        screen.Execute($"type PasswordEntry {password}");
        screen.Execute("tap Sign in");
        app.Settle();
    }

    /// <summary>Stores rows in the API stand-in as a client's upsert does (path under /api).</summary>
    public async Task SeedApiAsync(string path, object rows) =>
        (await _http.PostAsJsonAsync(path, rows)).EnsureSuccessStatusCode();

    /// <summary>The rows the API stand-in holds for a resource.</summary>
    public JsonArray ApiRows(string resource) =>
        JsonNode.Parse(File.Exists(StorePath) ? File.ReadAllText(StorePath) : "{}")?[resource]?.AsArray() ?? [];
}
