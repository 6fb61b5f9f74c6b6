/*
 * Builds the library's download and upload services by hand over a SQLite file in the temp folder
 * and an in-process HTTP handler, then checks what they leave in the database and what they sent.
 * Each test first seeds local rows or canned answers keyed by "METHOD /path", runs one service
 * call, then reads SQLite back through a new context from the pooled factory, so it sees only what
 * was saved. The handler answers any path missing from its table with 404 and an empty body, and
 * it records every request and body for the assertions.
 */
using System.Net;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services;
using WelvaDor.Data.Services.ForSyncing;
using WelvaDor.Data.Services.ForSyncingDatabase;
using WelvaDor.Data.Services.Sqlite;
using WelvaDor.Data.Services.SqlServer;
using Xunit;

namespace CalraNex.Tests.Sync;

/// <summary>The download and upload services against a local HTTP handler and a SQLite file.</summary>
public sealed class SyncServiceTests : IDisposable
{
    /// <summary>
    /// A new file name per instance; xUnit builds the class anew for each test, so every test gets
    /// an empty database of its own, which Dispose deletes.
    /// </summary>
    readonly string _dbPath = Path.Combine(Path.GetTempPath(), $"calranex-sync-{Guid.NewGuid():N}.db3");
    readonly DbContextOptions<SqliteDbContext> _options;
    readonly PooledDbContextFactory<SqliteDbContext> _factory;
    /// <summary>
    /// The host is never reached, because every HttpClient here is built on the handler; only the
    /// "/api" prefix matters, as part of the paths the handler matches.
    /// </summary>
    readonly IConfiguration _config = new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string?> { ["Api:BaseUrl"] = "http://127.0.0.1:5080/api" }).Build();
    readonly Handler _handler = new();

    public SyncServiceTests()
    {
        // Pooling is off so that no pooled connection keeps the file open when Dispose deletes it.
        _options = new DbContextOptionsBuilder<SqliteDbContext>().UseSqlite($"Data Source={_dbPath};Pooling=False").Options;
        _factory = new PooledDbContextFactory<SqliteDbContext>(_options);
        using var db = _factory.CreateDbContext();
        // Creates the schema straight from the model, so each test starts with every table present
        // and empty.
        db.Database.EnsureCreated();
    }

    public void Dispose() => File.Delete(_dbPath);

    [Fact]
    public async Task Venue_download_replaces_local_rows_with_the_servers()
    {
        using (var db = _factory.CreateDbContext())
        {
            // Row 9 is not in the server's answer, so it must be gone afterwards; this proves the
            // download replaces rows rather than merging them.
            db.SqliteFederationVenues.Add(new SqliteFederationVenue { FederationVenueId = 9, FederationVenueName = "Old field" });
            db.SaveChanges();
        }
        _handler.Answers["GET /api/FederationVenue/GetFederationVenues"] = (HttpStatusCode.OK,
            """[{"FederationVenueId":1,"FederationVenueName":"North Turf","IsActive":true},{"FederationVenueId":2,"FederationVenueName":"South Turf","IsActive":null}]""");
        var sqlite = new SqliteFederationVenueService(new SqliteDbContext(_options),
            new SqliteCrudService<SqliteFederationVenue>(_factory, new LogChangeService(_factory)),
            new SqlServerFederationVenueService(new HttpClient(_handler), _config), new MapperService());

        // Drops and recreates the venue table, then fills it from the GET answered above.
        await new SyncSqliteFromSql_FederationVenueService(sqlite, new SqliteDropAndRecreateTableService(_factory))
            .RecreateAndLoadSqliteFederationVenuesAsync();

        using var check = _factory.CreateDbContext();
        var venues = check.SqliteFederationVenues.OrderBy(v => v.FederationVenueId).ToList();
        Assert.Equal(new[] { "North Turf", "South Turf" }, venues.Select(v => v.FederationVenueName));
        // The server's null IsActive for South Turf must come back as false; the cast lets the
        // values be compared as bool? whatever type IsActive has.
        Assert.Equal(new bool?[] { true, false }, venues.Select(v => (bool?)v.IsActive));
    }

    [Fact]
    public async Task Card_is_posted_and_no_longer_pending()
    {
        // Both card tests answer the health path, which the status service built in AddCardAsync
        // can query through the same handler.
        _handler.Answers["GET /api/health"] = (HttpStatusCode.OK, "Healthy");
        _handler.Answers["POST /api/FixtureCardEvent/UpsertFixtureCardEvents"] = (HttpStatusCode.OK, "{}");

        var card = await AddCardAsync();

        // Single also proves that exactly one request carried a body; the check expects PascalCase
        // property names in the JSON.
        Assert.Contains("\"FederationFixtureId\":44", _handler.Bodies.Single());
        // Reload uses a fresh context, so the flag is the saved value, not the tracked instance's.
        Assert.False(Reload(card).SyncRequired);
    }

    [Fact]
    public async Task Card_rejected_by_the_server_stays_pending()
    {
        _handler.Answers["GET /api/health"] = (HttpStatusCode.OK, "Healthy");
        _handler.Answers["POST /api/FixtureCardEvent/UpsertFixtureCardEvents"] = (HttpStatusCode.BadRequest, "bad card");

        var card = await AddCardAsync();

        // Even a rejected card is posted exactly once, and its flag stays set.
        Assert.Single(_handler.Bodies);
        Assert.True(Reload(card).SyncRequired);
    }

    async Task<SqliteFixtureCardEvent> AddCardAsync()
    {
        // One client is shared by the card API service and the status service, so every call they
        // make reaches the same recording handler.
        var http = new HttpClient(_handler);
        var service = new SqliteFixtureCardEventService(new SqliteDbContext(_options),
            new SqliteCrudService<SqliteFixtureCardEvent>(_factory, new LogChangeService(_factory)),
            new SqlServerFixtureCardEventService(http, _config), new MapperService(), _factory,
            new SqliteDropAndRecreateTableService(_factory),
            new SqlServerStatus(new SqlServerOnlineStatusService(http, _config)));
        var card = new SqliteFixtureCardEvent { FederationFixtureId = 44, FixtureMemberId = 7, MemberId = 70, CalendarSeasonId = 3, IsHomeTeam = true, CardTime = "12" };
        await service.AddAsync(card);
        return card;
    }

    /// <summary>
    /// Finds the card by the FixtureCardEventId left on the instance after AddAsync saved it.
    /// </summary>
    SqliteFixtureCardEvent Reload(SqliteFixtureCardEvent card)
    {
        using var db = _factory.CreateDbContext();
        return db.SqliteFixtureCardEvents.Single(c => c.FixtureCardEventId == card.FixtureCardEventId);
    }

    [Fact]
    public async Task Member_roles_by_email_ask_the_server_for_that_user_with_the_bearer_token()
    {
        _handler.Answers["GET /api/MemberRole/GetMemberRoles"] = (HttpStatusCode.OK, "[]");
        // Only CurrentUser is set, with token tok-1 and an expiry an hour ahead.
        var auth = new WelvaDor.Data.Services.AuthService.AuthService(null!, _config)
            { CurrentUser = new("u1", "ann", "tok-1", ["Member"], "ann@mail.example", DateTime.UtcNow.AddHours(1)) };

        await new SqlServerMemberRoleService(new HttpClient(_handler), _config, auth).GetSqlServerMemberRolesFromApiAsync("ann@mail.example");

        var request = _handler.Requests.Single();
        // The email goes into the query string with "@" escaped as %40, so the server is asked for
        // that one user.
        Assert.Equal("?memberEmail=ann%40mail.example", request.RequestUri!.Query);
        Assert.Equal("Bearer tok-1", request.Headers.Authorization?.ToString());
    }

    [Fact]
    public async Task Home_and_away_fixture_members_keep_to_their_own_tables()
    {
        using (var db = _factory.CreateDbContext())
        {
            // A row in the plain fixture-member table that loading home members must leave alone
            // (member 71 is checked below).
            db.SqliteCalendarSeasonFixtureMembers.Add(new SqliteCalendarSeasonFixtureMember { CalendarSeasonFixtureMemberId = 1, CalendarSeasonFixtureId = 8, AffiliateLeagueId = 11, MemberId = 71 });
            // Two away rows in different leagues (12 and 13), so the away query's filter can be
            // seen to pick one.
            db.SqliteCalendarSeasonFixtureMembersAway.AddRange(
                new SqliteCalendarSeasonFixtureMemberAway { CalendarSeasonFixtureMemberId = 5, CalendarSeasonFixtureId = 8, AwayAffiliateLeagueId = 12, AwayMemberId = 75 },
                new SqliteCalendarSeasonFixtureMemberAway { CalendarSeasonFixtureMemberId = 6, CalendarSeasonFixtureId = 9, AwayAffiliateLeagueId = 13, AwayMemberId = 76 });
            db.SaveChanges();
        }
        _handler.Answers["GET /api/SqlServerCalendarSeasonFixtureMembersHome"] = (HttpStatusCode.OK,
            """
            [{"calendarSeasonFixtureMemberId":3,"calendarSeasonFixtureId":8,"homeAffiliateLeagueId":11,"homeMemberId":73,"homeMemberName":"Hana"},
             {"calendarSeasonFixtureMemberId":4,"calendarSeasonFixtureId":8,"homeAffiliateLeagueId":11,"homeMemberId":74,"homeMemberName":"Hugo"}]
            """);
        var home = new SqliteCalendarSeasonFixtureMembersHomeService(new SqliteDbContext(_options),
            new SqlServerCalendarSeasonFixtureMembersHomeService(new HttpClient(_handler), _config),
            new SqliteCrudService<SqliteCalendarSeasonFixtureMemberHome>(_factory, new LogChangeService(_factory)), new MapperService());
        // The away service gets no API service, because this test only reads its local rows.
        var away = new SqliteCalendarSeasonFixtureMembersAwayService(new SqliteDbContext(_options), null!,
            new SqliteCrudService<SqliteCalendarSeasonFixtureMemberAway>(_factory, new LogChangeService(_factory)), new MapperService());

        await home.LoadSqliteCalendarSeasonFixtureMembersHomeFromSqlServerAsync();

        // Only the two home members from the answer, 73 and 74, are expected in the home table.
        Assert.Equal(new[] { 73, 74 }, (await home.GetSqliteCalendarSeasonFixtureMembersHomeAsync()).Select(m => m.HomeMemberId).Order());
        using (var db = _factory.CreateDbContext())
            Assert.Equal(71, db.SqliteCalendarSeasonFixtureMembers.Single().MemberId);
        // Of the seeded away rows, league 12 yields just member 75.
        Assert.Equal(75, Assert.Single(await away.GetSqliteCalendarSeasonFixtureMembersAwayAsync(3, 12)).AwayMemberId);
    }

    [Fact]
    public async Task Reloading_affiliate_admin_members_keeps_the_affiliate_admins()
    {
        using (var db = _factory.CreateDbContext())
        {
            // An affiliate admin row that must still be there after the admin-member table is
            // recreated and reloaded.
            db.SqliteAffiliateAdmins.Add(new SqliteAffiliateAdmin { AffiliateAdminId = 1, AssociationFederationAffiliateId = 7, CalendarSeasonId = 3, MemberEmail = "ada@mail.example", RowVersion = [1] });
            db.SaveChanges();
        }
        _handler.Answers["GET /api/AffiliateAdminMember/GetAffiliateAdminMembers"] = (HttpStatusCode.OK,
            """
            [{"affiliateAdminId":1,"affiliateAdminMemberMemberId":40,"affiliateAdminMemberMemberCode":"M40","affiliateAdminMemberMemberName":"Ada","affiliateAdminMemberSurname":"Admin",
              "affiliateAdminMemberAffiliateName":"Riverside HC","affiliateAdminMemberAffiliateDescription":"","affiliateAdminCode":"A1","affiliateAdminName":"Ada","affiliateAdminSurname":"Admin"}]
            """);
        var members = new SqliteAffiliateAdminMemberService(new SqliteDbContext(_options),
            new SqlServerAffiliateAdminMemberService(new HttpClient(_handler), _config),
            new SqliteCrudService<WelvaDor.Data.Models.SqlServer.SqliteAffiliateAdminMember>(_factory, new LogChangeService(_factory)), new MapperService());

        // Recreates and reloads the admin-member table from the GET above; the assertions check
        // that the admin row from before survives next to the new member 40.
        await new SyncSqliteFromSql_AffiliateAdminMemberService(members, new SqliteDropAndRecreateTableService(_factory)).RecreateAndLoadSqliteAffiliateAdminsAsync();

        using var check = _factory.CreateDbContext();
        Assert.Equal("ada@mail.example", check.SqliteAffiliateAdmins.Single().MemberEmail);
        Assert.Equal(40, check.SqliteAffiliateAdminMembers.Single().AffiliateAdminMemberMemberId);
    }

    /// <summary>Answers "METHOD /path" from a table and keeps the requests and their bodies.</summary>
    sealed class Handler : HttpMessageHandler
    {
        public Dictionary<string, (HttpStatusCode, string)> Answers { get; } = new();
        public List<string> Bodies { get; } = new();
        public List<HttpRequestMessage> Requests { get; } = new();

        /// <summary>
        /// Records the request and its body, then answers from the table.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add(request);
            // GETs carry no content and add no body, so Bodies holds only the posted payloads.
            if (request.Content != null)
                Bodies.Add(await request.Content.ReadAsStringAsync(cancellationToken));
            // Matching uses AbsolutePath, which drops the query string: a GET to
            // GetMemberRoles?memberEmail=ann%40mail.example still matches "GET
            // /api/MemberRole/GetMemberRoles".
            var (status, body) = Answers.TryGetValue($"{request.Method} {request.RequestUri!.AbsolutePath}", out var answer)
                ? answer : (HttpStatusCode.NotFound, "");
            // Every answer is labelled as UTF-8 JSON, even plain text such as "Healthy" or "bad
            // card".
            return new HttpResponseMessage(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        }
    }
}
