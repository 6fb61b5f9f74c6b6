/*
 * Holds the current calendar season id for the session. LoadAsync fills it from the SQLite season
 * service. Until LoadAsync runs, or if no current season exists, the id stays 0.
 */
using WelvaDor.Data.Models.Sqlite;
using System.Threading.Tasks;

namespace CalraNex.Services
{
    public class CurrentSessionService : ICurrentSessionService
    {
        private ISqliteCalendarSeasonService _calendarSeasonService;

        public int CurrentCalendarSeasonId { get; private set; }

        public CurrentSessionService(ISqliteCalendarSeasonService calendarSeasonService)
        {
            _calendarSeasonService=calendarSeasonService;
        }

        public async Task LoadAsync()
        {
            SqliteCalendarSeason? currentSeason = await _calendarSeasonService.GetCurrentCalendarSeasonFromSqliteAsync();
            CurrentCalendarSeasonId = currentSeason?.CalendarSeasonId ?? 0;
        }
    }
}
