/*
 * Fetches affiliate member counts from the API in one GET with a fixed 10-second timeout and no
 * retry. Any failure is logged and turned into an empty list, whether it is a timeout, a network
 * error or a body that is not valid JSON. Callers therefore cannot tell an error apart from having
 * no counts.
 */
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using WelvaDor.Data.Services.Sqlite.Interface;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace WelvaDor.Data.Services.SqlServer
{
    public class SqlServerAffiliateMemberCountService
    {

        private readonly HttpClient _http;
        private readonly string _baseUrl;
        public SqlServerAffiliateMemberCountService(
            HttpClient http,
            IConfiguration config)
        {
            _http = http;
            _baseUrl = config.GetSection("Api")["BaseUrl"]
                       ?? "https://leagues.example/api";
        }

        public async Task<IEnumerable<SqlServerAffiliateMemberCount>> GetSqlServerAffiliateMemberCountsFromApiAsync()
        {
            Console.WriteLine("Entering GetSqlServerAffiliateMemberCountsFromApiAsync");

            var apiUrl = _baseUrl + "/AffiliateMember/AffiliateMember-counts";

            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)); // shorter per call
                var request = _http.GetAsync(apiUrl, cts.Token); // no retry
                var response = await request.ConfigureAwait(false);
                // The status code is never checked, so the body of an error response is parsed
                // too; if it does not parse, the catch below handles it.
                var json = await response.Content.ReadAsStringAsync();

                // A body holding the JSON literal null also yields an empty list.
                return JsonSerializer.Deserialize<List<SqlServerAffiliateMemberCount>>(json)
                       ?? new List<SqlServerAffiliateMemberCount>();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
                return new List<SqlServerAffiliateMemberCount>(); // return empty instead of crashing
            }
        }
    }
}
