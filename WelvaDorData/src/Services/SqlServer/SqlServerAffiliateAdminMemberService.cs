/*
 * Fetches lists of affiliate admin member views from the API. One overload sends an unfiltered
 * GET. The other sends a POST filtered by season id and email. Both give the request a 10-second
 * timeout and deserialize the body into a list. On any exception they log it and return an empty
 * list, so callers receive an empty list rather than an error.
 */
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace WelvaDor.Data.Services.SqlServer;

public class SqlServerAffiliateAdminMemberService : ISqlServerAffiliateAdminMemberService
{
    private readonly HttpClient _http;
    private readonly string _baseUrl;

    public SqlServerAffiliateAdminMemberService(HttpClient http, IConfiguration config)
    {
        _http    = http;
        // Endpoint paths are appended after a slash, so the configured value should end without
        // one.
        _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.app.example/api";
    }

    public async Task<IEnumerable<SqlServerAffiliateAdminMemberView>> GetSqlServerAffiliateAdminMembersFromApiAsync()
    {
        Console.WriteLine("Entering GetSqlServerAffiliateAdminsFromApiAsync");

        var url = _baseUrl + "/AffiliateAdminMember/GetAffiliateAdminMembers";

        try
        {
            // The timeout covers sending and receiving headers; the ReadAsStringAsync below is not
            // given this token.
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            var response = await _http.GetAsync(url, cts.Token).ConfigureAwait(false);
            // The body is deserialized whatever the status code. An error body that isn't a JSON
            // array throws and ends in the catch, returning an empty list.
            var json = await response.Content.ReadAsStringAsync();
            // Default serializer options match property names case-sensitively, so JSON names must
            // match the view's property names exactly. A literal "null" body also yields an empty
            // list.
            return JsonSerializer.Deserialize<List<SqlServerAffiliateAdminMemberView>>(json)
                   ?? new List<SqlServerAffiliateAdminMemberView>();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error: {ex}");
            return new List<SqlServerAffiliateAdminMemberView>();
        }
    }

    public async Task<IEnumerable<SqlServerAffiliateAdminMemberView>> GetSqlServerAffiliateAdminMembersFromApiAsync(int calendarSeasonId, string userEmail)
    {
        Console.WriteLine("Entering GetSqlServerAffiliateAdminsFromApiAsync");

        // The season id travels in the query string, and the email travels in the JSON body as
        // {"email": ...}.
        var url = $"{_baseUrl}/AffiliateMember/affiliateMembers-by-AffiliateAdmin-email?calendarSeasonId={calendarSeasonId}";

        try
        {
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            var body = new { email = userEmail };
            var response = await _http.PostAsync(url, new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json"), cts.Token).ConfigureAwait(false);
            var json = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<List<SqlServerAffiliateAdminMemberView>>(json)
                   ?? new List<SqlServerAffiliateAdminMemberView>();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error: {ex}");
            return new List<SqlServerAffiliateAdminMemberView>();
        }
    }
}
