using CalraNex.Models;
using Microsoft.Maui.Storage;
using System.Threading.Tasks;

namespace CalraNex.Services
{
    /// <summary>
    /// Manages embedded document resources (PDFs, etc.)
    /// </summary>
    public interface IDocumentService
    {
        /// <summary>Gets metadata about the FIH Rules PDF without opening it.</summary>
        Task<DocumentInfo> GetFihRulesInfoAsync();

        /// <summary>Opens the FIH Rules PDF in the default viewer.</summary>
        Task OpenFihRulesAsync();

        /// <summary>Gets metadata about the 2026 League Bylaws PDF without opening it.</summary>
        Task<DocumentInfo> GetBylawsInfoAsync();

        /// <summary>Opens the 2026 League Bylaws PDF in the default viewer.</summary>
        Task OpenBylawsAsync();
    }
}
