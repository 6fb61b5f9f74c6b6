using CalraNex.PageModels.Shared;
using CalraNex.ViewModels.TechTable;

namespace CalraNex.Services.Interfaces;

/// <summary>
/// Service for generating scorecard PDFs from HTML templates
/// </summary>
public interface IScorecardPdfService
{
    /// <summary>
    /// Generates a scorecard PDF for a fixture
    /// </summary>
    /// <param name="viewModel">The tech table fixture scorecard view model containing match data</param>
    /// <returns>Path to the generated PDF file</returns>
    Task<string> GenerateScorecardPdfAsync(TechTableFixtureScorecardViewModel viewModel);

    /// <summary>
    /// Uploads a scorecard PDF to the server
    /// </summary>
    /// <param name="filePath">Local path to the PDF file</param>
    /// <param name="fileName">Name of the file on server</param>
    /// <returns>True if upload successful, false otherwise</returns>
    Task<bool> UploadScorecardAsync(string filePath, string fileName);
}
