/*
 * Declares two async lookups that return read-only lists of AffiliateMemberInfo.
 * GetMembersByAffiliatesAsync takes a List, so an IReadOnlyList from GetAffiliatesForAdminAsync
 * must be copied first, for example with ToList.
 */
using WelvaDor.Data.Models;

namespace WelvaDor.Data.Services.Interfaces;

public interface IAffiliateMemberService
{
    Task<IReadOnlyList<AffiliateMemberInfo>> GetAffiliateMembersByAffiliateAsync(List<int> affiliateIds,CancellationToken cancellationToken = default);

    Task<IReadOnlyList<AffiliateMemberInfo>> GetMembersByAffiliatesAsync(List<AffiliateAdminInfo> affiliates, CancellationToken cancellationToken = default);
}
