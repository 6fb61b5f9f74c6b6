using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Contract for calendar season affiliate members in the local store.
    /// </summary>
    public interface ISqliteCalendarSeasonAffiliateMemberService
    {
        /// <summary>
        /// Deletes all SQLite affiliate members from the SQLite database.
        /// </summary>
        /// <param name="CalendarSeasonId">The calendar season id.</param>
        /// <returns>True, if all SQLite affiliate members are deleted successfully; otherwise, false.</returns>
        Task<bool> DeleteSqliteAffiliateMembersAsync(int CalendarSeasonId);

        /// <summary>
        /// Retrieves all affiliate members from SQL Server.
        /// </summary>
        /// <param name="CalendarSeasonId">The calendar season id.</param>
        /// <returns>An enumerable collection of SQLite affiliate members.</returns>
        Task<IEnumerable<SqliteCalendarSeasonAffiliateMember>> LoadSqliteCalendarSeasonAffiliateMembersFromSqlServerAsync(int CalendarSeasonId);

        /// <summary>
        /// Retrieves a list of sqlite affiliate members by calendar season.
        /// </summary>
        /// <param name="CalendarSeasonId">The calendar season ID.</param>
        /// <returns>Enumerable collection of sqlite affiliate members.</returns>
        Task<IEnumerable<SqliteCalendarSeasonAffiliateMember>> GetSqliteAffiliateMembersAsync(int CalendarSeasonId);
    }
}
