using CalraNex.PageModels.Shared;

namespace CalraNex.Services.Interfaces;

/// <summary>
/// Service for generating styled league standings output from HTML.
/// </summary>
public interface ILeagueStandingsPdfService
{
    /// <summary>
    /// Generates HTML content for printing with native browser rendering.
    /// Useful for triggering browser print dialog instead of PDF.
    /// </summary>
    /// <param name="rows">Standings data</param>
    /// <param name="title">League title</param>
    /// <returns>Complete HTML string with styles and data</returns>
    Task<string> GenerateStandingsHtmlAsync(IEnumerable<LeagueStandingRow> rows, string title);
}
