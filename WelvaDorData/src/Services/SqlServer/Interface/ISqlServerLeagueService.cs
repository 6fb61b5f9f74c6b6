/*
 * Declares one parameterless async read that returns a collection of SqlServerLeague records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerLeagueService
    {
        Task<IEnumerable<SqlServerLeague>> GetSqlServerLeaguesFromApiAsync();
    }
}
