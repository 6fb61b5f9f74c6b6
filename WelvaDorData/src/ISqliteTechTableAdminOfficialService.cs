/*
 * Declares the local official store: loading from the server-side copy, reading all officials or
 * one season's, adding or updating, and deleting by id, each asynchronous.
 */
using WelvaDor.Data.Models.Sqlite;
using System.Collections.Generic;
using System.Threading.Tasks;

public interface ISqliteTechTableAdminOfficialService
{
    Task<IEnumerable<SqliteFederationOfficial>> LoadSqliteTechTableAdminOfficialsFromSqlServerAsync();
    Task<IEnumerable<SqliteFederationOfficial>> GetSqliteTechTableAdminOfficialsAsync();

    Task<IEnumerable<SqliteFederationOfficial>> GetSqliteTechTableAdminOfficialsBySeasonAsync(int calendarSeasonId);

    Task AddSqliteTechTableAdminOfficialAsync(SqliteFederationOfficial official);
    Task DeleteSqliteTechTableAdminOfficialsAsync(int federationOfficialId);
}
