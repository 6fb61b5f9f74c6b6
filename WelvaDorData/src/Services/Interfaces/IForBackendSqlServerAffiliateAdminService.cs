/*
 * Declares one parameterless async read of SqlServer calendar-season affiliate admin rows.
 */
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.Interfaces;

public interface IForBackendSqlServerAffiliateAdminService
{
    Task<IEnumerable<SqlServerCalendarSeasonAffiliateAdmin>> GetSqlServerAffiliateAdminsFromApiAsync();
}
