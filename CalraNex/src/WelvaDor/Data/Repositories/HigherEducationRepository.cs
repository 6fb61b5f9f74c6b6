/*
 * Loads the full list of education qualifications from the API, retrying through the inherited
 * executor and falling back to an empty list.
 */
using System.Text.Json;

namespace WelvaDor.Data.Repositories
{
    public class HigherEducationRepository(HttpClient httpClient, TokenStore tokenStore, IConnectivity connectivity, AppConfiguration appConfiguration, ILoggerFactory loggerFactory) : GenericRepository(httpClient, tokenStore, connectivity, appConfiguration), IHigherEducationRepository
    {
        #region Methods (1) 

        // Public Methods (1) 

        public async Task<IEnumerable<WelvaDor.Models.DomainModels.HighestEducationInfo>> GetHighestEducationCharacteristics(CancellationToken ct)
        {
            // Awaited once, before the retry loop starts.
            await EnsureAuthHeaderAsync();
            var ret = await retryExecutor.ExecuteAsync(async ( ct ) =>
            {
                    using var response = await _httpClient.GetAsync("/api/highereducation/all", cancellationToken: ct);
                    // A non-success status yields an empty sequence for this attempt rather than
                    // an exception.
                    if (!response.IsSuccessStatusCode)
                    {
                        return Enumerable.Empty<WelvaDor.Models.DomainModels.HighestEducationInfo>();
                    }

                await using var myStream = await response.Content.ReadAsStreamAsync(cancellationToken: ct);
                    // The body maps straight onto HighestEducationInfo with default serializer
                    // options, so JSON property names must match in case; a JSON null body gives
                    // an empty sequence.
                    return await JsonSerializer.DeserializeAsync<IEnumerable<WelvaDor.Models.DomainModels.HighestEducationInfo>>(myStream, cancellationToken:ct) 
                    ?? Enumerable.Empty<WelvaDor.Models.DomainModels.HighestEducationInfo>();

            }, ct);

            return ret;
        }

        #endregion Methods 
    }
}
