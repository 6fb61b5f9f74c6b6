/*
 * Checks AuthService registration and login through SqlServerDbContext against a TdsServer that
 * each test instance starts on its own port, with its database file in a new temp folder. xUnit
 * builds a new class instance per test, so every test gets a fresh server, database and
 * AuthService. The process-wide SecureStorage default is swapped for an in-memory one before
 * AuthService is built. AuthService gets a scope factory and in-memory Jwt settings. Dispose stops
 * the server before deleting the folder.
 */
using System.Reflection;
using CalraNex.Stubs.SqlServer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using WelvaDor.Data.DbContext;
using WelvaDor.Data.Models.Auth;
using WelvaDor.Data.Services.AuthService;
using Xunit;

namespace CalraNex.Tests.SqlServer;

// Login and register go through EF's SqlServerDbContext to the SQL Server stand-in, started here on a free port.
[Collection("app")] // it replaces SecureStorage, which the app tests use too
public sealed class AuthServiceSqlServerTests : IDisposable
{
    /// <summary>
    /// A new uniquely named folder per instance, so no two tests share a database file.
    /// </summary>
    readonly string _folder = Directory.CreateTempSubdirectory("calranex-sql-").FullName;
    readonly TdsServer _server;
    readonly AuthService _auth;

    public AuthServiceSqlServerTests()
    {
        // Port 0 lets the server pick a free port, which is read back from _server.Port for the
        // connection string.
        _server = TdsServer.Start(0, Path.Combine(_folder, "CalraNex.db"));
        // SetDefault is non-public and static, so it is reached by reflection; the ! makes a
        // missing method fail here rather than later.
        typeof(SecureStorage).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [new MemorySecureStorage()]);
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Jwt:Key"] = "base64:" + Convert.ToBase64String(new byte[32]),
            ["Jwt:Issuer"] = "calranex-tests",
            ["Jwt:Audience"] = "calranex-tests",
        }).Build();
        var services = new ServiceCollection();
        // The context is transient and its options scoped; AuthService reaches it only through
        // scopes created from the factory.
        services.AddDbContext<SqlServerDbContext>(o => o.UseSqlServer(
            $"Server=127.0.0.1,{_server.Port};Database=CalraNex;User Id=sa;Password=test;Encrypt=False;TrustServerCertificate=True"),
            ServiceLifetime.Transient, ServiceLifetime.Scoped);
        _auth = new AuthService(services.BuildServiceProvider().GetRequiredService<IServiceScopeFactory>(), config);
    }

    Task<RegisterResult> Register(string email) =>
        _auth.RegisterAsync(new RegisterRequest { Email = email, Password = "secret1", Roles = ["Umpire", "TechTable"] });

    [Fact]
    public async Task RegisteredUser_LogsInWithTheirRoles()
    {
        // The login uses different letter case from the registration, so success shows the email
        // lookup ignores case.
        Assert.True((await Register("ann@mail.example")).Succeeded);

        var user = await _auth.ValidateCredentialsAsync("Ann@Mail.example", "secret1");

        Assert.NotNull(user);
        // Order() sorts the roles, so the check does not depend on the order they come back in.
        Assert.Equal(["TechTable", "Umpire"], user.Roles.Order());
        Assert.False(string.IsNullOrEmpty(user.Token));
    }

    [Fact]
    public async Task WrongPassword_IsRefused()
    {
        await Register("ann@mail.example");

        // A wrong password yields null rather than an exception.
        Assert.Null(await _auth.ValidateCredentialsAsync("ann@mail.example", "secret2"));
    }

    [Fact]
    public async Task SecondRegistrationWithTheSameEmail_IsRefused()
    {
        await Register("ann@mail.example");

        // Only the case differs from the first registration, and it still counts as the same
        // email.
        var again = await Register("ANN@mail.example");

        Assert.False(again.Succeeded);
        Assert.Contains("already exists", again.ErrorMessage);
    }

    public void Dispose()
    {
        _server.Dispose();
        // The server is disposed first so it lets go of the file; an IOException on delete is
        // ignored so cleanup cannot fail the test.
        try { Directory.Delete(_folder, true); } catch (IOException) { }
    }

    sealed class MemorySecureStorage : ISecureStorage
    {
        readonly Dictionary<string, string> _values = new();
        /// <summary>
        /// A missing key gives null through GetValueOrDefault, as for an empty store.
        /// </summary>
        public Task<string?> GetAsync(string key) => Task.FromResult(_values.GetValueOrDefault(key));
        public Task SetAsync(string key, string value) { _values[key] = value; return Task.CompletedTask; }
        public bool Remove(string key) => _values.Remove(key);
        public void RemoveAll() => _values.Clear();
    }
}
