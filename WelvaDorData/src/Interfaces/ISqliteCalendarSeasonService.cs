using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;


namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Keeps calendar seasons locally; the current season id is nullable when no current season can
    /// be found.
    /// </summary>
    public interface ISqliteCalendarSeasonService
    {
        /// <summary>
        /// Loads all Sqlite CalendarSeasons from SqlServer.
        /// </summary>
        Task<IEnumerable<SqliteCalendarSeason>> LoadSqliteCalendarSeasonsFromSqlServerAsync();

        /// <summary>
        /// Gets all Sqlite CalendarSeasons.
        /// </summary>
        Task<IEnumerable<SqliteCalendarSeason>> GetSqliteCalendarSeasonsAsync();
        /// <summary>
        /// Gets the SqliteCalendarSeason.
        /// </summary>
        Task<SqliteCalendarSeason> GetSqliteCalendarSeasonAsync();
        /// <summary>
        /// Gets the current calendar season for sqlite.
        /// </summary>
        Task<SqliteCalendarSeason> GetCurrentCalendarSeasonFromSqliteAsync();
        /// <summary>
        /// Gets the current calendar season, or the latest one when none is flagged current.
        /// </summary>
        Task<SqliteCalendarSeason?> GetCurrentOrLatestCalendarSeasonFromSqliteAsync();
        /// <summary>
        /// Gets the current SqliteCalendarSeasonId.
        /// </summary>
        Task<int?> GetCurrentCalendarSeasonAsync();
    }
}
