/*
 * Declares three async queries keyed by username, each with an optional CancellationToken that
 * defaults to none. Two return a bool, and one returns a read-only list of AffiliateAdminInfo.
 */
using WelvaDor.Data.Models;

namespace WelvaDor.Data.Services.Interfaces;

public interface IAffiliateAdminService
{
    Task<bool> IsAffiliateAdminAsync(string username, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<AffiliateAdminInfo>> GetAffiliatesForAdminAsync(string username, CancellationToken cancellationToken = default);

    Task<bool> CheckAffiliatesForAdminAsync(string username, CancellationToken cancellationToken = default);
}
