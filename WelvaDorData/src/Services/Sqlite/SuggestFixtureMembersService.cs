/*
 * Suggests a lineup for a fixture by reusing the active league members who played the previous
 * fixture. Gaps left by players no longer active are filled with the active members who have
 * appeared least often this calendar season. Member lists come from two services, and season
 * counts come from a short-lived context.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using Microsoft.EntityFrameworkCore;

namespace WelvaDor.Data.Services.Sqlite;

public class SuggestFixtureMembersService(
    ISqliteAffiliateLeagueMemberService memberService,
    ISqliteFixtureMemberService fixtureMemberService,
    IDbContextFactory<SqliteDbContext> ctxFactory
) : ISuggestFixtureMembersService
{
    public async Task<IEnumerable<SqliteAffiliateLeagueMember>> SuggestAsync(
        int fixtureId, int leagueId, bool isHomeTeam, int calendarSeasonId
    )
    {
        // Inactive members are dropped here, so a last-round player who is now inactive counts as
        // missing later.
        var all = (await memberService.GetSqliteAffiliateLeagueMembersFromSqliteAsync(leagueId))
            .Where(m => m.IsActive)
            .ToList();

        if (all.Count == 0) return [];

        var lastRound = (await fixtureMemberService.GetPreviousFixtureMembersAsync(fixtureId, leagueId)).ToList();

        // With no previous fixture, every active member is suggested.
        if (lastRound.Count == 0) return all;

        // ToDictionary throws if two active members share an AffiliateMemberV1Id.
        var byMemberApiId = all.ToDictionary(m => m.AffiliateMemberV1Id);
        var suggested = new List<SqliteAffiliateLeagueMember>();
        var missing = 0;
        
        foreach (var fm in lastRound)
        {
            if (byMemberApiId.TryGetValue(fm.AffiliateMemberV1Id, out var m))
                suggested.Add(m);
            else
                missing++;
        }

        // Example: 11 last-round players with 2 now inactive gives missing = 2.
        if (missing <= 0) return suggested;

        var suggestedIds = suggested.Select(m => m.AffiliateMemberV1Id).ToHashSet();

        using var ctx = ctxFactory.CreateDbContext();
        // Counts appearances in other fixtures of this league and season, treating a null
        // IsDeleted as not deleted.
        var counts = await ctx.SqliteFixtureMembers
            .Where(fm => fm.AffiliateLeagueV1Id == leagueId
                         && fm.CalendarSeasonId == calendarSeasonId
                         && fm.FederationFixtureId != fixtureId
                         && (fm.IsDeleted == null || fm.IsDeleted == false))
            .GroupBy(fm => fm.AffiliateMemberV1Id)
            .Select(g => new { AffiliateMemberV1Id = g.Key, Count = g.Count() })
            .ToListAsync()
            .ConfigureAwait(false);

        var countById = counts.ToDictionary(x => x.AffiliateMemberV1Id, x => x.Count);

        // Members with no appearances default to 0 and come first; Take returns fewer than missing
        // if too few candidates remain.
        var extra = all
            .Where(m => !suggestedIds.Contains(m.AffiliateMemberV1Id))
            .OrderBy(m => countById.GetValueOrDefault(m.AffiliateMemberV1Id, 0))
            .Take(missing)
            .ToList();
        
        suggested.AddRange(extra);

        return suggested;
    }
}
