using CalraNex.Stubs.Backend;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json.Nodes;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services;
using WelvaDor.Data.Services.Email;
using WelvaDor.Data.Services.ForSyncing;
using WelvaDor.Data.Services.ForSyncingDatabase;
using WelvaDor.Data.Services.Sqlite;
using WelvaDor.Data.Services.SqlServer;
using Xunit;

namespace CalraNex.Tests.Backend;

/// <summary>The library's API and mail clients against the API and SMTP stand-ins, started in-process.</summary>
public sealed class BackendStandInTests : IAsyncLifetime
{
    readonly string _dir = Directory.CreateTempSubdirectory("calranex-backend-").FullName;
    string StorePath => Path.Combine(_dir, "store.json");
    WebApplication _api = null!;
    IConfiguration _config = null!;

    public async Task InitializeAsync()
    {
        // The store file is written before the API is built on it; the first test expects exactly
        // these two names back through the API.
        File.WriteAllText(StorePath, """
            { "CardOffence": [ { "cardOffenceId": 1, "cardOffence": "Dangerous play" }, { "cardOffenceId": 2, "cardOffence": "Dissent" } ] }
            """);
        // Port 0 lets the system pick a free port, so tests don't clash over one; the bound
        // address is read from Urls only after StartAsync.
        _api = BackendApp.Build("--urls", "http://127.0.0.1:0", "--store", StorePath);
        await _api.StartAsync();
        _config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Api:BaseUrl"] = _api.Urls.First() + "/api"
        }).Build();
    }

    public async Task DisposeAsync()
    {
        await _api.DisposeAsync();
        // The recursive delete also removes the SQLite file and mail folder that the tests create
        // under this folder.
        Directory.Delete(_dir, true);
    }

    [Fact]
    public async Task Card_offences_the_api_holds_are_loaded_into_sqlite()
    {
        // Pooling=False closes the SQLite file when each context is disposed, so no pooled
        // connection keeps the file open when DisposeAsync deletes the folder.
        var services = new ServiceCollection()
            .AddDbContextFactory<SqliteDbContext>(o => o.UseSqlite($"Data Source={Path.Combine(_dir, "local.db3")};Pooling=False"))
            .BuildServiceProvider();
        var factory = services.GetRequiredService<IDbContextFactory<SqliteDbContext>>();
        // EnsureCreated builds the tables from the model, so the load has a schema to write into.
        using (var ctx = factory.CreateDbContext())
            ctx.Database.EnsureCreated();
        // The service graph is wired by hand; the SQL Server side is given _config, whose only key
        // is Api:BaseUrl.
        var service = new SqliteCardOffenceService(
            new SqliteCrudService<SqliteCardOffence>(factory, new LogChangeService(factory)),
            new SqlServerCardOffenceService(new HttpClient(), _config),
            new MapperService(), factory, new SqliteDropAndRecreateTableService(factory));

        await service.LoadSqliteCardOffencesFromSqlServerAsync();

        using var check = factory.CreateDbContext();
        // AsEnumerable reads the rows into memory first, and sorting by name keeps the assertion
        // independent of row order.
        var names = check.Set<SqliteCardOffence>().AsEnumerable().Select(c => c.CardOffence).OrderBy(n => n);
        Assert.Equal(["Dangerous play", "Dissent"], names);
    }

    [Fact]
    public async Task Affiliate_leagues_synced_up_arrive_in_the_api_store()
    {
        var service = new SyncSqliteToSql_AffiliateLeagueService(new HttpClient(), _config);
        var league = new SqliteAffiliateLeague
        {
            LeagueId = 4, GenderId = 2, AssociationFederationAffiliateId = 7, CalendarSeasonId = 3,
            AffiliateLeagueName = "Men A", AffiliateLeagueDateFrom = new DateTime(2025, 1, 1), IsActive = true
        };

        // The member id 42 passed here is checked on the stored row below.
        Assert.True(await service.SyncUpAffiliateLeaguesBulkAsync([league], byMemberId: 42));

        // The store is read straight from the file the API wrote, with camelCase keys, and
        // Assert.Single then requires exactly one matching league.
        var stored = new JsonStore(StorePath).Find("AffiliateLeague", new JsonObject { ["calendarSeasonId"] = "3" });
        var row = Assert.Single(stored);
        Assert.Equal("Men A", row["affiliateLeagueName"]!.GetValue<string>());
        Assert.Equal(42, row["byMemberId"]!.GetValue<int>());
    }

    [Fact]
    public async Task A_reset_code_mail_is_delivered_over_implicit_tls()
    {
        var mail = Path.Combine(_dir, "mail");
        // Port 0 again gives a free port; smtp.Port then supplies the real port to the mail
        // settings. The certificate path is the same one AppHarness uses.
        var smtp = new SmtpStandIn(0, mail, Path.Combine(Path.GetTempPath(), "calranex-tests-smtp-cert.pfx"));
        smtp.Start();
        try
        {
            var email = new EmailService(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Smtp:Host"] = "127.0.0.1", ["Smtp:Port"] = smtp.Port.ToString(),
                ["Smtp:User"] = "noreply@mail.example", ["Smtp:Password"] = "secret"
            }).Build());

            // The reset code 482913 in the HTML body is what the check below looks for in the
            // written message.
            await email.SendAsync("player@mail.example", "Player", "Your reset code", "<p>Your code is 482913</p>");

            // Assert.Single requires exactly one .eml file, so the one send must produce exactly
            // one message.
            var message = File.ReadAllText(Assert.Single(Directory.GetFiles(mail, "*.eml")));
            Assert.Contains("To: Player <player@mail.example>", message);
            Assert.Contains("482913", message);
        }
        finally
        {
            smtp.Stop();
        }
    }
}
