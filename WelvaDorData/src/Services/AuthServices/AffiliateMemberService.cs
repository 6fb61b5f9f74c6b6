/*
 * Calls a remote affiliate-admin API through the injected HttpClient and turns its JSON into
 * member lists or a yes/no admin answer. The constructor fixes every URL once. The full-list URL
 * and the base API are required, the admin-check path falls back to a default, and the by-email
 * path is the same literal for every instance. Listing reads the full-list URL, email lookups POST
 * an Email body to the by-email path, and admin checks GET the admin path with a username query.
 * GetMembersByAffiliatesAsync downloads the full list and filters it locally.
 */
using System.Net.Http.Json;
using System.Text.Json;
using WelvaDor.Data.Models;
using WelvaDor.Data.Models.Dto;
using WelvaDor.Data.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Polly;

namespace WelvaDor.Data.Services.AuthServices;

public sealed class AffiliateMemberService : IAffiliateMemberService
{
    private readonly HttpClient _http;
    private readonly string _allUrl;          // {ApiBaseUrlAll}/AffiliateAdmins
    private readonly string _baseApi;
    private readonly string _affiliatesPath;  // {base}/affiliate-admins/affiliates
    private readonly string _byEmailPath;
    private readonly string _isAdminPath;    // {base}/affiliate-admins/is-admin
    private readonly string _affiliateMembersByAffiliateIdsApi;

    public AffiliateMemberService(
        HttpClient http,
        string allUrl,
        string baseApi,
        string affiliatesPath,
        string affiliateMembersByAffiliateIdsApi,
        string isAdminPath)
    {
        _http = http ?? throw new ArgumentNullException(nameof(http));
        // allUrl and baseApi must be non-blank or construction throws ArgumentException, while the
        // paths below fall back to defaults when blank, so only these two can stop construction.
        _allUrl = !string.IsNullOrWhiteSpace(allUrl) ? allUrl : throw new ArgumentException("allUrl required.", nameof(allUrl));
        _baseApi = !string.IsNullOrWhiteSpace(baseApi) ? baseApi : throw new ArgumentException("baseApi required.", nameof(baseApi));
        _affiliatesPath = string.IsNullOrWhiteSpace(affiliatesPath) ? "/affiliate-admins/affiliates" : affiliatesPath;
        // This path comes from no parameter, so it cannot be changed per instance.
        _byEmailPath = "/affiliate-admins/by-email";
        _isAdminPath = string.IsNullOrWhiteSpace(isAdminPath) ? "/affiliate-admins/is-admin" : isAdminPath;
         _affiliateMembersByAffiliateIdsApi = string.IsNullOrWhiteSpace(affiliateMembersByAffiliateIdsApi) ? "/affiliate-admins/members-by-affiliate-ids" : affiliateMembersByAffiliateIdsApi;
    }
    
    /// <summary>
    /// Returns null when the status is not a success (or the body is a JSON null), so a failed call
    /// can be told apart from an empty list. A body that is not valid JSON for the list type makes
    /// ReadFromJsonAsync throw instead.
    /// </summary>
    public async Task<List<AffiliateMemberDto>?> GetAffiliateMembersAsync(
        CancellationToken cancellationToken = default)
    {
        var response = await _http.GetAsync(_allUrl, cancellationToken)
            .ConfigureAwait(false);
        
        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        return await response.Content
            .ReadFromJsonAsync<List<AffiliateMemberDto>>(cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<List<AffiliateMemberDto>?> GetByEmailAsync(string email, CancellationToken cancellationToken = default)
    {
        // A blank email gives an empty list with no request sent, while an HTTP failure below
        // gives null, so the two outcomes stay distinct.
        if (string.IsNullOrWhiteSpace(email))
            return new List<AffiliateMemberDto>();

        // POST {baseApi}{byEmailPath} with a JSON body holding the email
        var url = $"{_baseApi.TrimEnd('/')}{_byEmailPath}";
        using var response = await _http.PostAsJsonAsync(url, new { Email = email }, cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            return null;
        var list = await response.Content
            .ReadFromJsonAsync<List<AffiliateMemberDto>>(cancellationToken)
            .ConfigureAwait(false);
        // A JSON null body becomes an empty list, so a null result from this method means only a
        // non-success status.
        return list ?? new List<AffiliateMemberDto>();
    }

    /// <summary>
    /// A blank name, a failed status, an unparseable body and a non-boolean isAdmin value all end
    /// in false, so false covers both a negative answer and every failure path.
    /// </summary>
    public async Task<bool> IsAffiliateMemberAsync(string username, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(username))
            return false;
        // The username is percent-escaped, so "a b&c" is sent as "a%20b%26c" and cannot split the
        // query string.
        var url = $"{_baseApi.TrimEnd('/')}{_isAdminPath}?username={Uri.EscapeDataString(username)}";
        using var response = await _http.GetAsync(url, cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            return false;
        var content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        // A bare body of true or false, in any letter case, is accepted first. Otherwise the body
        // is read as a JSON object with an isAdmin property, and that property name is matched
        // case-sensitively.
        if (bool.TryParse(content, out var b))
            return b;
        try
        {
            using var doc = JsonDocument.Parse(content);
            // GetBoolean throws when isAdmin holds anything but true or false, and the catch turns
            // that, and malformed JSON, into false.
            if (doc.RootElement.TryGetProperty("isAdmin", out var prop))
                return prop.GetBoolean();
        }
        catch
        {
            // ignore
        }
        return false;
    }
    
    /// <summary>
    /// Unlike GetByEmailAsync, the base is not trimmed and a failed status gives an empty array,
    /// not null. An entry is kept only when its affiliate id is above zero (a null id fails the
    /// pattern) and its name is non-blank. Each result carries only AffiliateId, and duplicate ids
    /// are kept.
    /// </summary>
    public async Task<IReadOnlyList<AffiliateMemberInfo>> GetMembersForAffiliatesAsync(
        string username,
        CancellationToken cancellationToken = default)
    {
        var url = $"{_baseApi}{_byEmailPath}";
        using var response = await _http.PostAsJsonAsync(url, new { Email = username }, cancellationToken).ConfigureAwait(false);
        
        if (!response.IsSuccessStatusCode)
            return Array.Empty<AffiliateMemberInfo>();

        var list = await response.Content
            .ReadFromJsonAsync<List<AffiliateMemberDto>>(cancellationToken)
            .ConfigureAwait(false);

        return (list ?? new List<AffiliateMemberDto>())
            .Where(a => a.AssociationFederationAffiliateId is > 0 && !string.IsNullOrWhiteSpace(a.AffiliateName))
            .Select(a => new AffiliateMemberInfo
            {
               AffiliateId = a.AssociationFederationAffiliateId
            })
            .ToList();
    }
    
    public Task<IReadOnlyList<AffiliateMemberInfo>> GetAffiliateMembersByAffiliateAsync(
        List<int> affiliateIds,
        CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<AffiliateMemberInfo>>(Array.Empty<AffiliateMemberInfo>());

    public Task<IReadOnlyList<AffiliateMemberInfo>> GetMembersByAffiliateIdAsync(
        List<AffiliateAdminInfo> affiliates,
        CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<AffiliateMemberInfo>>(Array.Empty<AffiliateMemberInfo>());

    /// <summary>
    /// Validation runs synchronously and returns a completed task, so the async helper is entered
    /// only with a non-empty id set. The ids come from AffiliateAdminId: admins with 5, null, 5, 0
    /// and 7 give the set {5, 7}. Input that is all null or zero returns empty with no request.
    /// </summary>
    public Task<IReadOnlyList<AffiliateMemberInfo>> GetMembersByAffiliatesAsync(
        List<AffiliateAdminInfo> affiliates,
        CancellationToken cancellationToken = default)
    {
        if (affiliates == null || affiliates.Count == 0)
            return Task.FromResult<IReadOnlyList<AffiliateMemberInfo>>(Array.Empty<AffiliateMemberInfo>());

        var targetIds = new HashSet<int>(
            affiliates
                .Where(a => a.AffiliateAdminId.HasValue && a.AffiliateAdminId.Value > 0)
                .Select(a => a.AffiliateAdminId!.Value));

        if (targetIds.Count == 0)
            return Task.FromResult<IReadOnlyList<AffiliateMemberInfo>>(Array.Empty<AffiliateMemberInfo>());

        return GetMembersByAffiliatesAsyncImpl(targetIds, cancellationToken);
    }

    /// <summary>
    /// Each call downloads the whole member list and filters it in memory. A member matches when
    /// its AssociationFederationAffiliateId is one of the admin ids in the set. A failed download
    /// (null) and an empty list both give an empty result.
    /// </summary>
    private async Task<IReadOnlyList<AffiliateMemberInfo>> GetMembersByAffiliatesAsyncImpl(
        HashSet<int> targetIds,
        CancellationToken cancellationToken)
    {
        var all = await GetAffiliateMembersAsync(cancellationToken).ConfigureAwait(false);
        if (all == null || all.Count == 0)
            return Array.Empty<AffiliateMemberInfo>();

        return all
            .Where(m => m.AssociationFederationAffiliateId.HasValue && m.AssociationFederationAffiliateId.Value > 0
                        && targetIds.Contains(m.AssociationFederationAffiliateId.Value))
            .Select(m => new AffiliateMemberInfo
            {
                AffiliateId = m.AssociationFederationAffiliateId,
                MemberId = m.AffiliateMemberV1Id,
                MemberName = m.MemberName,
                MemberSurname = m.MemberSurname,
                AffiliateName = m.AffiliateName
            })
            .ToList();
    }
}
