/*
 * A test page that calls the affiliate league service client and also posts directly to the API.
 * The constructor resolves the client from MauiProgram.ServiceProvider, builds an HttpClient
 * rooted at the configured base URL, shows that URL, and starts attaching a stored bearer token
 * without waiting for it. Each of the three button handlers turns StatusLabel blue while it works,
 * green on success and red on failure, and puts JSON or exception text in ResultsEditor. The
 * upsert handler awaits the token step again before it posts one hard-coded fixture.
 */
using WelvaDor.Data.Models.Sqlite;
using CalraNex.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http.Json;
using System.Text.Json;

namespace CalraNex.Pages;

public partial class MicroserviceTestPage : ContentPage
{
    private readonly IAffiliateLeagueMicroserviceClient _microserviceClient;
    private readonly HttpClient _httpClient;

    public MicroserviceTestPage()
    {
        InitializeComponent();
        // GetRequiredService throws when the interface is not registered, so the page cannot be
        // built without it.
        _microserviceClient = MauiProgram.ServiceProvider.GetRequiredService<IAffiliateLeagueMicroserviceClient>();
        _httpClient = new HttpClient { BaseAddress = new Uri(ApiConfiguration.GetApiBaseUrl()) };
        ApiUrlLabel.Text = $"API Base URL: {ApiConfiguration.GetApiBaseUrl()}";
        // This is not awaited, so the constructor returns before the token is read and a request
        // sent straight away may go out without an Authorization header.
        _ = AttachAuthTokenAsync();
    }

    private async Task AttachAuthTokenAsync()
    {
        // The token comes from SecureStorage under "auth_token"; when it is missing or blank,
        // whatever header is already set stays in place.
        var token = await Microsoft.Maui.Storage.SecureStorage.GetAsync("auth_token");
        if (!string.IsNullOrWhiteSpace(token))
        {
            _httpClient.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        }
    }

    /// <summary>
    /// Because this is async void, any exception that escaped would not reach a caller, so both
    /// catch blocks stop it here; HttpRequestException is caught first because the general catch
    /// would otherwise take it.
    /// </summary>
    private async void OnTestConnectionClicked(object sender, EventArgs e)
    {
        try
        {
            StatusLabel.Text = "Testing connection...";
            StatusLabel.TextColor = Colors.Blue;

            var leagues = await _microserviceClient.GetAllAffiliateLeaguesAsync();

            StatusLabel.Text = $"✓ Success! Fetched {leagues.Count} leagues";
            StatusLabel.TextColor = Colors.Green;

            // Display results
            var result = JsonSerializer.Serialize(leagues, new JsonSerializerOptions
            {
                WriteIndented = true
            });
            ResultsEditor.Text = result;
        }
        catch (HttpRequestException httpEx)
        {
            StatusLabel.Text = $"✗ Connection Error: {httpEx.Message}";
            StatusLabel.TextColor = Colors.Red;
            ResultsEditor.Text = $"Make sure your microservice is running on:\n{ApiConfiguration.GetApiBaseUrl()}\n\nError Details:\n{httpEx}";
        }
        catch (Exception ex)
        {
            StatusLabel.Text = $"✗ Error: {ex.Message}";
            StatusLabel.TextColor = Colors.Red;
            ResultsEditor.Text = ex.ToString();
        }
    }

    private async void OnSyncClicked(object sender, EventArgs e)
    {
        try
        {
            StatusLabel.Text = "Syncing...";
            StatusLabel.TextColor = Colors.Blue;

            // The sync returns no data, so on success ResultsEditor keeps whatever the last run
            // wrote.
            await _microserviceClient.SyncCurrentSeasonMembersAsync();

            StatusLabel.Text = "✓ Sync completed successfully!";
            StatusLabel.TextColor = Colors.Green;
        }
        catch (Exception ex)
        {
            StatusLabel.Text = $"✗ Sync Error: {ex.Message}";
            StatusLabel.TextColor = Colors.Red;
            ResultsEditor.Text = ex.ToString();
        }
    }

    private async void OnTestUpsertFederationFixturesClicked(object sender, EventArgs e)
    {
        try
        {
            StatusLabel.Text = "Testing UpsertFederationFixtures...";
            StatusLabel.TextColor = Colors.Blue;
            // Clears the previous run's output so a failure does not leave stale text on screen.
            ResultsEditor.Text = string.Empty;

            // Awaiting here ensures the header is set before the post, even if the constructor's
            // call has not finished yet.
            await AttachAuthTokenAsync();

            var fixtures = new List<WelvaDor.Data.Models.Dto.FederationFixtureDto>
            {
                new WelvaDor.Data.Models.Dto.FederationFixtureDto
                {
                    FederationFixtureId = 0,
                    CalendarSeasonId = 1,
                    AssociationFederationId = 1,
                    FixtureDateTime = new DateTime(2026, 5, 10, 10, 0, 0, DateTimeKind.Utc),
                    AffiliateLeagueId_Home = 90,
                    AffiliateLeagueId_Away = 119,
                    HomeLeagueId = 90,
                    HomeLeagueName = "Test Home League",
                    AwayLeagueId = 119,
                    AwayLeagueName = "Test Away League",
                    HomeAffiliateName = "Affiliate 7",
                    AwayAffiliateName = "Affiliate 8",
                    FederationFixtureLeagueId = 1,
                    FederationFixtureLeagueName = "Test Federation League",
                    Remarks = "Test fixture from MicroserviceTestPage"
                }
            };

            // The URL is built as an absolute string, so the post goes to this full address
            // instead of being resolved against BaseAddress.
            var url = ApiConfiguration.GetApiBaseUrl() + "/FederationFixture/UpsertFederationFixtures";

            var response = await _httpClient.PostAsJsonAsync(url, fixtures);
            // The body is read before the status check so that error responses are shown as well.
            var body = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                StatusLabel.Text = $"✓ Success! Status: {(int)response.StatusCode} {response.ReasonPhrase}";
                StatusLabel.TextColor = Colors.Green;
            }
            else
            {
                StatusLabel.Text = $"✗ Failed — Status: {(int)response.StatusCode} {response.ReasonPhrase}";
                StatusLabel.TextColor = Colors.Red;
            }

            // A non-blank body is parsed into a JsonElement and written back indented; a body that
            // is not JSON throws here, and the general catch then replaces the output with the
            // exception text.
            ResultsEditor.Text = string.IsNullOrWhiteSpace(body)
                ? $"(empty response body) — Status: {(int)response.StatusCode} {response.ReasonPhrase}"
                : JsonSerializer.Serialize(
                    JsonSerializer.Deserialize<JsonElement>(body),
                    new JsonSerializerOptions { WriteIndented = true });
        }
        catch (HttpRequestException httpEx)
        {
            StatusLabel.Text = $"✗ Connection Error: {httpEx.Message}";
            StatusLabel.TextColor = Colors.Red;
            ResultsEditor.Text = $"Make sure the API is running on:\n{ApiConfiguration.GetApiBaseUrl()}\n\nError:\n{httpEx}";
        }
        catch (Exception ex)
        {
            StatusLabel.Text = $"✗ Error: {ex.Message}";
            StatusLabel.TextColor = Colors.Red;
            ResultsEditor.Text = ex.ToString();
        }
    }
}
