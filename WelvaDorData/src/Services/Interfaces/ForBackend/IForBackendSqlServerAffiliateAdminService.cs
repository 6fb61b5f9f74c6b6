/*
 * Declares two async reads of SqlServer calendar-season affiliate admin rows, one unfiltered and
 * one for a given email.
 */
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.Interfaces.ForBackend;

public interface IForBackendSqlServerAffiliateAdminService
{
    Task<IEnumerable<SqlServerCalendarSeasonAffiliateAdmin>> GetSqlServerAffiliateAdminsAsync();
    Task<IEnumerable<SqlServerCalendarSeasonAffiliateAdmin>> GetSqlServerAffiliateAdminsForEmailAsync(string email);
    
}
