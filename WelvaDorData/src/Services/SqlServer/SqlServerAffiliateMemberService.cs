/*
 * Fetches all affiliate members for one calendar season in a single GET, with a 10-second timeout
 * and no retry. The members come back sorted by affiliate name, then member name, then surname.
 * Network, timeout and JSON errors are logged and give an empty list.
 */
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using WelvaDor.Data.Services.Sqlite.Interface;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using System.Net.Http;
using System.Net.Http.Json;

namespace WelvaDor.Data.Services.SqlServer
{
    public class SqlServerAffiliateMemberService : ISqlServerAffiliateMemberService
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;

        public SqlServerAffiliateMemberService(
            HttpClient http,
            IConfiguration config)
        {
            _http = http;
            _baseUrl = config.GetSection("Api")["BaseUrl"]
                       ?? "https://leagues.example/api";
        }

        public async Task<IEnumerable<SqlServerAffiliateMember>> GetSqlServerAffiliateMembersFromApiAsync(int calendarSeasonId)
        {
            // The check sits outside the try, so a season id of zero or below throws to the caller
            // instead of returning an empty list.
            if (calendarSeasonId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(calendarSeasonId), "Calendar season ID must be greater than zero.");
            }
            Console.WriteLine("Entering GetSqlServerAffiliateMembersFromApiAsync");

            var apiUrl = $"{_baseUrl}/AffiliateMember-all?calendarSeasonId={calendarSeasonId}";

            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)); // shorter per call
                var request = _http.GetAsync(apiUrl, cts.Token); // no retry
                var response = await request.ConfigureAwait(false);
                // The status code is not checked, so whatever body comes back is parsed.
                var json = await response.Content.ReadAsStringAsync();

                // OrderBy and ThenBy sort stably, so members with the same affiliate, name and
                // surname keep the order the API sent. ToList runs the sort here, inside the try.
                return (JsonSerializer.Deserialize<List<SqlServerAffiliateMember>>(json)
                       ?? new List<SqlServerAffiliateMember>()).OrderBy(x => x.AffiliateName).ThenBy(x => x.MemberName).ThenBy(x => x.MemberSurname).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
                return new List<SqlServerAffiliateMember>(); // return empty instead of crashing
            }
        }
    }
}
