/*
 * Loads all personality records from the API inside the inherited retry executor, returning an
 * empty list when the call fails or the body is null.
 */
using System.Text.Json;

namespace WelvaDor.Data.Repositories
{
    public class InstitutionPersonalityRepository(HttpClient httpClient, TokenStore tokenStore, IConnectivity connectivity, AppConfiguration appConfiguration, ILoggerFactory loggerFactory) : GenericRepository(httpClient, tokenStore, connectivity, appConfiguration), IInstitutionPersonalityRepository
    {
        #region Methods (1) 

        // Public Methods (1) 

        public async Task<IEnumerable<WelvaDor.Models.DomainModels.InstitutionPersonality>> GetPersonalities(CancellationToken ct)
        {
            // Awaited once, before the retry loop, rather than per attempt.
            await EnsureAuthHeaderAsync();
            var ret = await retryExecutor.ExecuteAsync(async ( ct ) =>
            {
                    using var response = await _httpClient.GetAsync("/api/personalities/all", cancellationToken: ct);
                    // A non-success status ends this attempt with an empty sequence instead of
                    // throwing.
                    if (!response.IsSuccessStatusCode)
                    {
                        return Enumerable.Empty<WelvaDor.Models.DomainModels.InstitutionPersonality>();
                    }

                await using var myStream = await response.Content.ReadAsStreamAsync(cancellationToken: ct);
                    // Deserialized straight into the domain type with default, case-sensitive
                    // serializer options; a JSON null body becomes an empty sequence.
                    return await JsonSerializer.DeserializeAsync<IEnumerable<WelvaDor.Models.DomainModels.InstitutionPersonality>>(myStream, cancellationToken:ct) 
                    ?? Enumerable.Empty<WelvaDor.Models.DomainModels.InstitutionPersonality>();

            }, ct);

            return ret;
        }

        #endregion Methods 
    }
}
