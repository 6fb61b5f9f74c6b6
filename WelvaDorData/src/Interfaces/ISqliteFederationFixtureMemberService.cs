using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Fixture member data is stored in the server view shape, not in a separate local model.
    /// </summary>
    public interface ISqliteFederationFixtureMemberService
    {
        /// <summary>
        /// Loads Sqlite Federation Fixture Member view from SqlServer.
        /// </summary>
        Task<IEnumerable<SqlServerFixtureMemberView>> LoadSqliteFederationFixtureMembersFromSqlServerAsync(int calendarSeasonId);
        /// <summary>
        /// Gets all Sqlite Federation Fixture Members.
        /// </summary>
        Task<IEnumerable<SqlServerFixtureMemberView>> GetSqliteFederationFixtureMembersAsync(int calendarSeasonId);
        /// <summary>
        /// Gets all Sqlite FederationFixtures by CalendarSeason.
        /// </summary>
        Task<IEnumerable<SqliteFederationFixture>> GetFederationFixturesByCalendarSeasonAsync(int calendarSeasonId);
    }
}
