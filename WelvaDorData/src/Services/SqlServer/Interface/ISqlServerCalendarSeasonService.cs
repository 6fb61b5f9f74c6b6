/*
 * Declares one parameterless async read that returns a collection of SqlServerCalendarSeason
 * records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerCalendarSeasonService
    {
        Task<IEnumerable<SqlServerCalendarSeason>> GetSqlServerCalendarSeasonsFromApiAsync();
    }
}
