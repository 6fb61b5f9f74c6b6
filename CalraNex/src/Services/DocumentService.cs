using CalraNex.Models;
using Microsoft.Extensions.Configuration;
using System.Diagnostics;

namespace CalraNex.Services
{
    /// <summary>
    /// Service for managing and opening external document links
    /// </summary>
    public class DocumentService : IDocumentService
    {
        private readonly IConfiguration _configuration;

        public DocumentService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Runs synchronously despite the async signature; a missing "Documents:FihRulesUrl" key
        /// surfaces as InvalidOperationException on the returned task rather than a null URL.
        /// </summary>
        public async Task<DocumentInfo> GetFihRulesInfoAsync()
        {
            var url = _configuration["Documents:FihRulesUrl"]
                ?? throw new InvalidOperationException("FIH Rules document URL is not configured.");

            return new DocumentInfo
            {
                Url = url,
                Title = "FIH Rules of Hockey",
                Description = "Official FIH Rules of Hockey document"
            };
        }

        public async Task<DocumentInfo> GetBylawsInfoAsync()
        {
            var url = _configuration["Documents:BylawsUrl"]
                ?? throw new InvalidOperationException("Bylaws document URL is not configured.");

            return new DocumentInfo
            {
                Url = url,
                Title = "Bylaws",
                Description = "Organization bylaws document"
            };
        }

        /// <summary>
        /// Any configuration exception from the lookup propagates to the caller before a browser is
        /// launched.
        /// </summary>
        public async Task OpenFihRulesAsync()
        {
            var info = await GetFihRulesInfoAsync();
            await OpenUrlAsync(info.Url);
        }

        /// <summary>
        /// Opens the Bylaws document URL in the default browser
        /// </summary>
        public async Task OpenBylawsAsync()
        {
            var info = await GetBylawsInfoAsync();
            await OpenUrlAsync(info.Url);
        }

        /// <summary>
        /// Opens a URL in the default browser
        /// </summary>
        /// <param name="url">The URL to open</param>
        private static async Task OpenUrlAsync(string url)
        {
            // The platform's launcher opens the URL in the default browser or viewer.
            await Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(url);
        }
    }
}
