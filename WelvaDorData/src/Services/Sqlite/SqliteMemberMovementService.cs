/*
 * Wraps the generic CRUD service for local member movements. It reads all rows, optionally
 * filtered by calendar season in memory, and adds movements one at a time. Of the constructor
 * arguments, only the CRUD service is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SqliteMemberMovementService : ISqliteMemberMovementService
    {
        private SqliteCrudService<SqliteMemberMovement> _sqliteCrudMemberMovementService;

        public SqliteMemberMovementService
        (
            ISqlServerMemberMovementService sqlServerMemberMovementService,
            SqliteCrudService<SqliteMemberMovement> crudMemberMovementService,
            MapperService mapperService
        )
        {
            _sqliteCrudMemberMovementService = crudMemberMovementService;
        }

        /// <summary>
        /// Returns every local row through GetAllAsync; no server service is called here.
        /// </summary>
        public async Task<IEnumerable<SqliteMemberMovement>> LoadSqliteMemberMovementsFromSqlServerAsync()
        {
            var result = await _sqliteCrudMemberMovementService.GetAllAsync().ConfigureAwait(false);
            return result;
        }

        public async Task<IEnumerable<SqliteMemberMovement>> GetMemberMovementsAsync(int calendarSeasonId)
        {
            var rows = await _sqliteCrudMemberMovementService.GetAllAsync().ConfigureAwait(false);   // IEnumerable<SqliteMemberMovement>
            // The filter runs in memory over all loaded rows and is deferred until the result is
            // enumerated.
            return rows.Where(m => m.CalendarSeasonId == calendarSeasonId);
        }

        public async Task AddRangeAsync(IEnumerable<SqliteMemberMovement> movements)
        {
            // Movements are added one after another, each awaited. An exception stops the loop, so
            // the remaining movements are not attempted.
            foreach (var movement in movements)
                await _sqliteCrudMemberMovementService.AddAsync(movement).ConfigureAwait(false);
        }
    }
}
