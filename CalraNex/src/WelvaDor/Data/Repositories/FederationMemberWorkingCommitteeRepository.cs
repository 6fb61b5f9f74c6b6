/*
 * Fetches and changes a member's working-committee assignments over the HTTP API, using the
 * client, token store and retry executor inherited from GenericRepository. The two member lookups
 * await EnsureAuthHeaderAsync, then run the request inside retryExecutor, turn a non-success
 * status into an empty list and map each MemberWorkingCommittee to the domain WorkingCommittee.
 * The federation, id, add and remove calls send the request directly and let ProcessApiResult turn
 * the response into a value, falling back to an empty array, null or false.
 */
using WelvaDor.Models.APIModels;
using WelvaDor.Models.DomainModels;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using WorkingCommittee = WelvaDor.Models.DomainModels.WorkingCommittee;

namespace WelvaDor.Data.Repositories;

public class FederationMemberWorkingCommitteeRepository(HttpClient httpClient, TokenStore tokenStore, IConnectivity connectivity, AppConfiguration appConfiguration) : GenericRepository(httpClient, tokenStore, connectivity, appConfiguration), IFederationMemberWorkingCommitteeRepository
{
    #region Methods (6) 

    // Public Methods (6) 

    public async Task<IEnumerable<WelvaDor.Models.DomainModels.WorkingCommittee>> GetAssignedWorkingCommitteesAsync(CancellationToken ct, int memberId)
    {
        // Awaited once, before the retry loop starts, not inside each attempt.
        await EnsureAuthHeaderAsync();

        var ret = await retryExecutor.ExecuteAsync(async ( ct ) => {
            var requestUri = $"api/federations/memberworkingcommittees?mid={WebUtility.UrlEncode(memberId.ToString())}";

            using var response = await _httpClient.GetAsync(requestUri, ct).ConfigureAwait(false);
            // A failed status ends this attempt with an empty list rather than an exception.
            if (!response.IsSuccessStatusCode)
            {
                return Array.Empty<WelvaDor.Models.DomainModels.WorkingCommittee>();
            }

            await using var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var payload = await JsonSerializer.DeserializeAsync<IEnumerable<MemberWorkingCommittee>>(stream, cancellationToken: ct).ConfigureAwait(false);
            return payload?.Select(x => x.ToDomainModel()) ?? Array.Empty<WelvaDor.Models.DomainModels.WorkingCommittee>();
        }, ct);

        return ret;
    }

    public async Task<IEnumerable<WelvaDor.Models.DomainModels.WorkingCommittee>> GetUnassignedWorkingCommitteesAsync(CancellationToken ct, int memberId)
    {
        await EnsureAuthHeaderAsync();

        var ret = await retryExecutor.ExecuteAsync(async (ct) =>
        {
            // Same flow as the assigned lookup, differing only in the endpoint path.
            var requestUri = $"api/federations/memberworkingcommitteesvailable?mid={WebUtility.UrlEncode(memberId.ToString())}";

            using var response = await _httpClient.GetAsync(requestUri, ct).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return Array.Empty<WelvaDor.Models.DomainModels.WorkingCommittee>();
            }

            await using var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var payload = await JsonSerializer.DeserializeAsync<IEnumerable<MemberWorkingCommittee>>(stream, cancellationToken: ct).ConfigureAwait(false);
            return payload?.Select(x => x.ToDomainModel()) ?? Array.Empty<WelvaDor.Models.DomainModels.WorkingCommittee>();
        }, ct);

        return ret;
    }
    public async Task<IEnumerable<WorkingCommittee>> GetWorkingCommitteesByFederationId(int federationId, CancellationToken ct)
    {
        var response = await _httpClient.GetAsync($"/api/federationworkingcommittees/byfederationid?fid={federationId}", ct);
        // ProcessApiResult yields the array, or the empty fallback, which is then mapped to domain
        // objects lazily.
        var items = await ProcessApiResult<MemberWorkingCommittee[]>(response, Array.Empty<MemberWorkingCommittee>(), ct);
        return items.Select(x => x.ToDomainModel());
    }

    public async Task<WorkingCommittee?> GetWorkingCommitteeById(int workingCommitteeId, CancellationToken ct)
    {
        var response = await _httpClient.GetAsync($"/api/federationworkingcommittees/byid?id={workingCommitteeId}", ct);
        // Deserializes straight into the domain type rather than MemberWorkingCommittee, with null
        // as the fallback.
        return await ProcessApiResult<WorkingCommittee>(response, default, ct);
    }

    public async Task<bool> AddMemberToWorkingCommittee(int memberId, int workingCommitteeId, CancellationToken ct)
    {
        // Both ids travel in the query string, and the body is an empty JSON object.
        var response = await _httpClient.PostAsJsonAsync($"/api/federationworkingcommittees/addmember?mid={memberId}&wid={workingCommitteeId}", new { }, ct);
        return await ProcessApiResult<bool>(response, false, ct);
    }

    public async Task<bool> RemoveMemberFromWorkingCommittee(int memberId, int workingCommitteeId, CancellationToken ct)
    {
        // Removal uses DELETE with the same query parameters as the add call, and false is the
        // fallback result.
        var response = await _httpClient.DeleteAsync($"/api/federationworkingcommittees/removemember?mid={memberId}&wid={workingCommitteeId}", ct);
        return await ProcessApiResult<bool>(response, false, ct);
    }
    #endregion Methods 
}
