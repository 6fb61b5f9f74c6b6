/*
 * Tests the device's SQLite store without starting the app. Each test gets its own instance of
 * this class, so each has its own database file in the temp folder, a context factory over that
 * file, and a schema that the constructor builds from the context model. The tests build the
 * store's services by hand over that factory and read rows back through fresh contexts. Those
 * reads therefore show what was written to the file, not what a context is still tracking. Dispose
 * deletes the file after each test.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services;
using WelvaDor.Data.Services.Sqlite;
using Xunit;

namespace CalraNex.Tests.Data;

/// <summary>
/// The local SQLite store as the app uses it: a context factory over a database file.
/// </summary>
public sealed class SqliteStoreTests : IDisposable
{
    /// <summary>
    /// The GUID in the name keeps each instance's file apart, including from tests in other classes
    /// that may run at the same time.
    /// </summary>
    private readonly string _dbPath = Path.Combine(Path.GetTempPath(), $"f1-{Guid.NewGuid():N}.db3");
    private readonly IDbContextFactory<SqliteDbContext> _factory;

    public SqliteStoreTests()
    {
        // Pooling=False lets Dispose delete the file, because Microsoft.Data.Sqlite's pool can
        // keep a connection open after its context is disposed.
        _factory = new ServiceCollection()
            .AddDbContextFactory<SqliteDbContext>(o => o.UseSqlite($"Data Source={_dbPath};Pooling=False"))
            .BuildServiceProvider()
            .GetRequiredService<IDbContextFactory<SqliteDbContext>>();
        // EnsureCreated builds the tables from the context's model, not from migrations, so every
        // set queried below must be mapped by the model itself.
        using var ctx = _factory.CreateDbContext();
        ctx.Database.EnsureCreated();
    }

    /// <summary>
    /// Runs after each test; File.Delete does nothing when the file is already gone.
    /// </summary>
    public void Dispose() => File.Delete(_dbPath);

    [Fact]
    public async Task Schema_from_context_holds_the_added_entities()
    {
        using (var ctx = _factory.CreateDbContext())
        {
            // IsDelete is left unset here, so the read below shows the value the store gives a new
            // role.
            ctx.SqliteMemberRoles.Add(new SqliteMemberRole { MemberId = 7, RoleId = "r-umpire", RoleName = "Umpire" });
            ctx.SqliteAssociationFederations.Add(new SqliteAssociationFederation { AssociationFederationId = 3, AssociationId = 1, Name = "North", Description = "North federation" });
            await ctx.SaveChangesAsync();
        }

        // A second context reads the rows, so the results come from the database file and not from
        // the first context's change tracker.
        using var read = _factory.CreateDbContext();
        var role = await read.SqliteMemberRoles.SingleAsync();
        Assert.Equal(false, role.IsDelete);
        Assert.Equal("North", (await read.Set<SqliteAssociationFederation>().SingleAsync()).Name);
        // These sets are only queried, to show their tables exist in the created schema; a query
        // against a missing table would throw.
        Assert.Empty(await read.OfficialPins.ToListAsync());
        Assert.Empty(await read.Set<SqliteCalendarSeasonFixture>().ToListAsync());
        Assert.Empty(await read.SqliteEntityUpdates.ToListAsync());
    }

    [Fact]
    public async Task Edited_member_is_saved_locally_and_listed_as_sync_required()
    {
        // The CRUD service and its change log share the test's factory, so both write to the same
        // file.
        var crud = new SqliteCrudService<SqliteCurrentSeasonMember>(_factory, new LogChangeService(_factory));
        // The server and league services are not reached on this local path.
        var service = new SqliteCurrentSeasonMemberService(null!, crud, null!, new MapperService());
        await service.AddAsync(new SqliteCurrentSeasonMember { MemberId = 41, MemberName = "Ann", AssociationFederationAffiliateId = 5, CalendarSeasonId = 2 });

        // As AffiliateMemberDetailsPageModel saves personal details.
        var entity = await service.GetByIdAsync(41);
        // Repeats the page's edit on the loaded entity: new fields, the sync flag set, then a save
        // through the service.
        entity!.IdNumber = "8001015009087";
        entity.Cellphone = "0820000000";
        entity.SyncRequired = true;
        await service.UpdateMemberAsync(entity);

        // Lists the members of affiliate 5, where the member was added, and keeps those flagged
        // SyncRequired; the one result must carry the new fields and the unchanged name.
        var pending = (await service.GetSqliteCurrentSeasonMembersAsync(new List<int> { 5 })).Where(m => m.SyncRequired == true).ToList();
        var member = Assert.Single(pending);
        Assert.Equal(("8001015009087", "0820000000", "Ann"), (member.IdNumber, member.Cellphone, member.MemberName));
    }

    [Fact]
    public async Task A_second_change_of_a_kind_marked_synced_leaves_no_pending_row()
    {
        var journal = new SqliteEntityUpdateService(new SqliteCrudService<SqliteEntityUpdate>(_factory, new LogChangeService(_factory)));
        // A row for the same EntityUpdated value exists before the change below is recorded.
        await journal.AddAsync(new SqliteEntityUpdate { EntityUpdated = "AffiliateAdmin" });

        // As the pages record a change and then its upload.
        var change = new SqliteEntityUpdate { EntityUpdated = "AffiliateAdmin" };
        // Adding the change and then updating it gives two rows of one kind in total, yet one row
        // must remain, and it must be flagged IsSyncToSqlServerSuccess.
        await journal.AddAsync(change);
        await journal.UpdateAsync(change);

        var row = Assert.Single(await journal.GetSqliteEntityUpdatesAsync());
        Assert.Equal(true, row.IsSyncToSqlServerSuccess);
    }

    [Fact]
    public async Task Equal_official_pins_are_stored_under_different_hashes_and_each_still_verifies()
    {
        // The PIN service takes a single context made here, not the factory.
        var pins = new SqliteOfficialPinService(_factory.CreateDbContext());
        Assert.True(await pins.SetPinAsync(1, "4821"));
        Assert.True(await pins.SetPinAsync(2, "4821"));

        // Members 1 and 2 both use PIN 4821, yet their stored hashes differ; member 2's hash must
        // still accept 4821 and reject 4822.
        Assert.NotEqual((await pins.GetPinByMemberIdAsync(1))!.PinHash, (await pins.GetPinByMemberIdAsync(2))!.PinHash);
        Assert.True(await pins.VerifyPinAsync(2, "4821"));
        Assert.False(await pins.VerifyPinAsync(2, "4822"));
    }

    [Fact]
    public async Task Members_not_in_a_league_leave_out_those_already_in_one_this_season()
    {
        // Unlike the edit test, this one needs the league member service, built over the same
        // factory.
        var service = new SqliteCurrentSeasonMemberService(null!, new SqliteCrudService<SqliteCurrentSeasonMember>(_factory, new LogChangeService(_factory)),
            new SqliteAffiliateLeagueMemberService(_factory, null!), new MapperService());
        // Members 61 and 62 get affiliate member ids 161 and 162, with affiliate 5, gender 2 and
        // season 3 for both.
        foreach (var id in new[] { 61, 62 })
            await service.AddAsync(new SqliteCurrentSeasonMember { MemberId = id, AffiliateMemberV1Id = id + 100, AssociationFederationAffiliateId = 5, GenderId = 2, CalendarSeasonId = 3 });
        using (var ctx = _factory.CreateDbContext())
        {
            // Puts member 61 (affiliate member 161) in league 9 for season 3, written straight to
            // the table.
            ctx.SqliteAffiliateLeagueMembers.Add(new SqliteAffiliateLeagueMember { AffiliateLeagueMemberV1Id = 1, AffiliateLeagueV1Id = 9, AssociationFederationAffiliateId = 5,
                AffiliateMemberV1Id = 161, MemberId = 61, GenderId = 2, CalendarSeasonId = 3 });
            await ctx.SaveChangesAsync();
        }

        // For affiliate 5 and gender 2 only member 62 may come back, since 61 already has a league
        // row this season.
        Assert.Equal(62, Assert.Single(await service.GetSqliteCurrentSeasonMembersNotInLeagueAsync(5, 2)).MemberId);
    }
}
