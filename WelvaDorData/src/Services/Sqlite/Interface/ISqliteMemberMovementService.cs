/*
 * Declares the member movement operations on the local store: reading movements for a season,
 * adding them in a batch, and loading them from SQL Server.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    public interface ISqliteMemberMovementService
    {
        Task<IEnumerable<Models.Sqlite.SqliteMemberMovement>> GetMemberMovementsAsync(int calendarSeasonId);
        Task AddRangeAsync(IEnumerable<Models.Sqlite.SqliteMemberMovement> movements);
        /// <summary>
        /// Unlike the season-scoped read, this loader takes no season id.
        /// </summary>
        Task<IEnumerable<Models.Sqlite.SqliteMemberMovement>> LoadSqliteMemberMovementsFromSqlServerAsync();
    }
}
