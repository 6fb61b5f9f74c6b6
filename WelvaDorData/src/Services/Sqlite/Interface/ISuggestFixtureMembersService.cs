/*
 * Declares one call that suggests league members for a fixture side within a league and season.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    public interface ISuggestFixtureMembersService
    {
        Task<IEnumerable<SqliteAffiliateLeagueMember>> SuggestAsync(int fixtureId, int leagueId, bool isHomeTeam, int calendarSeasonId);
    }
}
