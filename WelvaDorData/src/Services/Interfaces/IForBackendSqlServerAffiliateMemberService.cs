/*
 * Declares one parameterless async read of SqlServer affiliate member rows.
 */
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.Interfaces;

public interface IForBackendSqlServerAffiliateMemberService
{
    Task<IEnumerable<SqlServerAffiliateMember>> GetSqlServerAffiliateMembersFromApiAsync();
}
