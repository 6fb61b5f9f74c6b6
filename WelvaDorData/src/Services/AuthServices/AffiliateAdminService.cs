/*
 * Calls a remote HTTP API to look up affiliate admins and the affiliates they manage. Request URLs
 * are built from the base API address plus three paths, each of which falls back to a built-in
 * default when blank; one method uses the full list URL directly. Three methods POST the same
 * by-email request and differ only in how they shape the response. A non-success status becomes
 * null, an empty list or false, depending on the method; exceptions from the request itself are
 * not caught.
 */
using WelvaDor.Data.Constants;
using WelvaDor.Data.Models;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.Interfaces;
using Microsoft.Extensions.Configuration;
using System.Net.Http.Json;
using System.Text.Json;


namespace WelvaDor.Data.Services.AuthServices
{
    public sealed class AffiliateAdminService : IAffiliateAdminService
    {
        private readonly HttpClient _http;
        private readonly string _allUrl;
        private readonly string _baseApi;
        private readonly string _affiliatesPath;
        private readonly string _byEmailPath;
        private readonly string _isAdminPath;
        private readonly string _affiliateMembersByAffiliateIdsApi;  

        public AffiliateAdminService(
            HttpClient http,
            string allUrl,
            string baseApi,
            string affiliatesPath,
            string byEmailPath,
            string isAdminPath)
        {
            // The client, list URL and base API are required and throw at construction; the three
            // paths are optional.
            _http = http ?? throw new ArgumentNullException(nameof(http));
            _allUrl = string.IsNullOrWhiteSpace(allUrl) ? throw new ArgumentException("allUrl required.", nameof(allUrl)) : allUrl;
            _baseApi = string.IsNullOrWhiteSpace(baseApi) ? throw new ArgumentException("baseApi required.", nameof(baseApi)) : baseApi;
            _affiliatesPath = string.IsNullOrWhiteSpace(affiliatesPath) ? "/affiliate-admins/affiliates" : affiliatesPath;
            _byEmailPath = string.IsNullOrWhiteSpace(byEmailPath) ? "/affiliate-admins/by-email" : byEmailPath;
            _isAdminPath = string.IsNullOrWhiteSpace(isAdminPath) ? "/affiliate-admins/is-admin" : isAdminPath;
        }

        /// <summary>
        /// Uses _allUrl as given, not _baseApi. A non-success status yields null, and a JSON null
        /// body also yields null.
        /// </summary>
        public async Task<List<SqlServerCalendarSeasonAffiliateAdmin>?> GetAffiliateAdminsAsync(CancellationToken cancellationToken = default)
    {
            var response = await _http.GetAsync(_allUrl, cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

            var admins = await response.Content.ReadFromJsonAsync<List<SqlServerCalendarSeasonAffiliateAdmin>>(cancellationToken).ConfigureAwait(false);
            return admins;
        }


    /// <summary>
    /// A blank email gives an empty list without any request, while a failed request gives null, so
    /// callers can tell the two apart.
    /// </summary>
    public async Task<List<SqlServerCalendarSeasonAffiliateAdmin>?> GetByEmailAsync(string email, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(email))
        {
            return new List<SqlServerCalendarSeasonAffiliateAdmin>();
        }

            // TrimEnd stops a doubled slash: a base ending in "api/" plus
            // "/affiliate-admins/by-email" becomes "api/affiliate-admins/by-email".
            var url = _baseApi.TrimEnd('/') + _byEmailPath;
            // The body field is named username even though it carries the email.
            using var response = await _http.PostAsJsonAsync(url, new { username = email }, cancellationToken).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

            return (await response.Content.ReadFromJsonAsync<List<SqlServerCalendarSeasonAffiliateAdmin>>(cancellationToken).ConfigureAwait(false)) ?? new List<SqlServerCalendarSeasonAffiliateAdmin>();
    }


    public async Task<bool> IsAffiliateAdminAsync(string username, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(username))
        {
            return false;
        }

            // The username is escaped for the query string, e.g. "a b@c" is sent as "a%20b%40c".
            var url = _baseApi.TrimEnd('/') + _isAdminPath + "?username=" + Uri.EscapeDataString(username);
            var response = await _http.GetAsync(url, cancellationToken).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            return false;
        }

            var raw = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

            // Accepts a bare "true" or "false" body first.
            if (bool.TryParse(raw, out var b))
            {
                return b;
            }

            // Otherwise it expects an object with an isAdmin property. Invalid JSON or a
            // non-boolean value throws, is caught and ends as false.
            try
            {
                using var doc = JsonDocument.Parse(raw);
                if (doc.RootElement.TryGetProperty("isAdmin", out var v))
                {
                    return v.GetBoolean();
                }
            }
            catch
            {
            }

            return false;
    }

        public async Task<IReadOnlyList<AffiliateAdminInfo>> GetAffiliatesForAdminAsync(string username, CancellationToken cancellationToken = default)
    {
            var url = _baseApi.TrimEnd('/') + _byEmailPath;
            using var response = await _http.PostAsJsonAsync(url, new { username }, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
        {
            return Array.Empty<AffiliateAdminInfo>();
        }

            var list = await response.Content.ReadFromJsonAsync<List<SqlServerCalendarSeasonAffiliateAdmin>>(cancellationToken).ConfigureAwait(false)
          ?? new List<SqlServerCalendarSeasonAffiliateAdmin>();

            // Drops entries with a non-positive id or a blank name, so the result can be shorter
            // than the response.
            return list
            .Where(a => a.AffiliateAdminId > 0 && !string.IsNullOrWhiteSpace(a.AdminAffiliateName))
                .Select(a => new AffiliateAdminInfo
            {
                    AffiliateAdminId = a.AffiliateAdminId,
                    AdminAffiliateName = a.AdminAffiliateName ?? string.Empty
            })
                .ToList();
    }


        /// <summary>
        /// Expects a JSON array of integers; a failed request or a null body gives an empty list.
        /// </summary>
        public async Task<List<int>> GetAffiliatesAsync(CancellationToken cancellationToken = default)
        {
            var url = _baseApi.TrimEnd('/') + _affiliatesPath;
            var response = await _http.GetAsync(url, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return new List<int>();
            }

            var affiliates = await response.Content.ReadFromJsonAsync<List<int>>(cancellationToken).ConfigureAwait(false)
                ?? new List<int>();

            return affiliates;
        }

        /// <summary>
        /// True only when the by-email request succeeds and returns at least one entry.
        /// </summary>
        public async Task<bool> CheckAffiliatesForAdminAsync(string username, CancellationToken cancellationToken = default)
        {
            var url = _baseApi.TrimEnd('/') + _byEmailPath;
            using var response = await _http.PostAsJsonAsync(url, new { username }, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }

            var affiliates = await response.Content.ReadFromJsonAsync<List<SqlServerCalendarSeasonAffiliateAdmin>>(cancellationToken).ConfigureAwait(false)
                ?? new List<SqlServerCalendarSeasonAffiliateAdmin>();

            if (affiliates.Count > 0)
            {
                return true;
            }

            return false;
        }
    }
}
