/*
 * Declares three async reads of SqlServer affiliate member rows: unfiltered, for an email, or for
 * a set of association federation affiliate ids. A same-named interface in another namespace is a
 * distinct type.
 */
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.Interfaces.ForBackend;

public interface IForBackendSqlServerAffiliateMemberService
{
    Task<IEnumerable<SqlServerAffiliateMember>> GetSqlServerAffiliateMembersAsync();
    Task<IEnumerable<SqlServerAffiliateMember>> GetSqlServerAffiliateMembersForEmailAsync(
        string email);
    Task<IEnumerable<SqlServerAffiliateMember>> GetSqlServerAffiliateMembersByAssociationIdsAsync(
        IEnumerable<int> associationFederationAffiliateIds);
}
