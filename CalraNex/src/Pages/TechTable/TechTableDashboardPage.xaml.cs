/*
 * Loads the page model each time the page appears, and exports the model's currently filtered
 * fixtures either as a CSV file or as a styled HTML table. Both export handlers follow one path:
 * stop with an alert on an empty list, build the text, write it to the app cache directory under a
 * season-and-date file name, then hand the file to the platform share sheet. Any exception in an
 * export is written to the console and its message is shown through the alert service.
 */
using System.Net;
using System.Text;
using WelvaDor.Data.Services.Interfaces;
using CalraNex.PageModels.TechTable;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;

namespace CalraNex.Pages.TechTable;

public partial class TechTableDashboardPage : ContentPage
{
    private readonly TechTableDashboardPageModel _viewModel;
    private readonly IAlertService _alertService;

    public TechTableDashboardPage(TechTableDashboardPageModel viewModel, IAlertService alertService)
    {
        InitializeComponent();
        _viewModel   = viewModel;
        _alertService = alertService;
        BindingContext = _viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // This runs on every appearance, not only the first, so returning to the page reloads the
        // model.
        await _viewModel.LoadAsync();
    }

    private async void OnDownloadClicked(object? sender, EventArgs e)
    {
        try
        {
            var fixtures = _viewModel.FilteredFixtures;
            // This guard stops a header-only file from being written and shared.
            if (fixtures.Count == 0)
            {
                await _alertService.ShowAsync("Download", "No fixtures to download for the current filters.", "OK");
                return;
            }

            var csv  = BuildCsv(fixtures);
            // Only spaces in the season name are replaced, so a season named "Spring League" gives
            // TechTable_Spring_League_ followed by today's yyyyMMdd and .csv. A second export on
            // the same day reuses the name, and WriteAllTextAsync overwrites the earlier file.
            var name = $"TechTable_{_viewModel.CurrentSeasonName.Replace(" ", "_")}_{DateTime.Today:yyyyMMdd}.csv";
            var path = Path.Combine(FileSystem.CacheDirectory, name);
            await File.WriteAllTextAsync(path, csv, Encoding.UTF8);

            // The share request comes after the awaited write, so the file exists when the share
            // sheet opens.
            await Share.Default.RequestAsync(new ShareFileRequest
            {
                Title = "Download Tech Table Fixtures",
                File  = new ShareFile(path, "text/csv")
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[TechTableLandingPage] Download failed: {ex}");
            await _alertService.ShowAsync("Download Error", ex.Message, "OK");
        }
    }

    private async void OnPrintClicked(object? sender, EventArgs e)
    {
        try
        {
            var fixtures = _viewModel.FilteredFixtures;
            if (fixtures.Count == 0)
            {
                await _alertService.ShowAsync("Print", "No fixtures to print for the current filters.", "OK");
                return;
            }

            // Printing is done by sharing the HTML file to whichever app the user picks. The file
            // name follows the CSV scheme with an .html extension.
            var html = BuildHtml(fixtures, _viewModel.CurrentSeasonName);
            var name = $"TechTable_{_viewModel.CurrentSeasonName.Replace(" ", "_")}_{DateTime.Today:yyyyMMdd}.html";
            var path = Path.Combine(FileSystem.CacheDirectory, name);
            await File.WriteAllTextAsync(path, html, Encoding.UTF8);

            await Share.Default.RequestAsync(new ShareFileRequest
            {
                Title = "Print Tech Table Fixtures",
                File  = new ShareFile(path, "text/html")
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[TechTableLandingPage] Print failed: {ex}");
            await _alertService.ShowAsync("Print Error", ex.Message, "OK");
        }
    }

    internal static string BuildCsv(IEnumerable<ViewModels.TechTableAdmin.AdminFixtureItem> fixtures)
    {
        var sb = new StringBuilder();
        // The header lists 14 columns, matching the 14 values per row in the same order. Date and
        // time go in separate columns, and scores and card totals are written without CsvEscape.
        sb.AppendLine("Date,Time,League,Home Team,Away Team,Home Score,Away Score,Status,Tech Table,Home Umpire,Away Umpire,Yellow Cards,Red Cards,Green Cards");
        foreach (var f in fixtures)
            sb.AppendLine($"{CsvEscape(f.FixtureDateTime.ToString("dd MMM yyyy"))},{CsvEscape(f.FixtureDateTime.ToString("HH:mm"))},{CsvEscape(f.FederationFixtureLeagueName)},{CsvEscape(f.HomeAffiliateName)},{CsvEscape(f.AwayAffiliateName)},{f.HomeScore},{f.AwayScore},{CsvEscape(f.FixtureStatus)},{CsvEscape(f.TechTablePersonName)},{CsvEscape(f.HomeUmpireName)},{CsvEscape(f.AwayUmpireName)},{f.TotalYellowCards},{f.TotalRedCards},{f.TotalGreenCards}");
        return sb.ToString();
    }

    /// <summary>
    /// A field is quoted only if it holds a comma, a double quote or a newline, and inner quotes
    /// are doubled, so a"b,c becomes "a""b,c".
    /// </summary>
    private static string CsvEscape(string value)
    {
        if (value.Contains(',') || value.Contains('"') || value.Contains('\n'))
            return $"\"{value.Replace("\"", "\"\"")}\"";
        return value;
    }

    /// <summary>
    /// Every text value, including the season name, passes through HtmlEncode, while the date,
    /// scores and card counts are inserted directly. Unlike the CSV, the umpire columns are left
    /// out and both scores share one cell, such as 3 – 1.
    /// </summary>
    private static string BuildHtml(IEnumerable<ViewModels.TechTableAdmin.AdminFixtureItem> fixtures, string seasonName)
    {
        var sb = new StringBuilder();
        sb.AppendLine("<!DOCTYPE html><html><head><meta charset='utf-8'/>");
        sb.AppendLine("<style>body{font-family:sans-serif;font-size:13px;padding:16px}");
        sb.AppendLine("h2{color:#1e293b}table{width:100%;border-collapse:collapse}");
        sb.AppendLine("th{background:#3b82f6;color:white;padding:6px 8px;text-align:left}");
        sb.AppendLine("td{padding:5px 8px;border-bottom:1px solid #e2e8f0}");
        sb.AppendLine("tr:nth-child(even){background:#f8fafc}</style></head><body>");
        sb.AppendLine($"<h2>Tech Table – {WebUtility.HtmlEncode(seasonName)}</h2>");
        // The generated stamp uses local time with hours and minutes, while file names carry only
        // the date.
        sb.AppendLine($"<p>Generated: {DateTime.Now:dd MMM yyyy HH:mm}</p>");
        sb.AppendLine("<table><thead><tr>");
        // These ten headers match the ten cells written per row. The three emoji columns hold the
        // yellow, red and green card totals, in that order.
        sb.AppendLine("<th>Date</th><th>League</th><th>Home</th><th>Away</th><th>Score</th><th>Status</th><th>Tech Table</th><th>🟡</th><th>🔴</th><th>🟢</th>");
        sb.AppendLine("</tr></thead><tbody>");
        foreach (var f in fixtures)
        {
            sb.AppendLine($"<tr>");
            sb.AppendLine($"<td>{f.FixtureDateTime:dd MMM yyyy HH:mm}</td>");
            sb.AppendLine($"<td>{WebUtility.HtmlEncode(f.FederationFixtureLeagueName)}</td>");
            sb.AppendLine($"<td>{WebUtility.HtmlEncode(f.HomeAffiliateName)}</td>");
            sb.AppendLine($"<td>{WebUtility.HtmlEncode(f.AwayAffiliateName)}</td>");
            sb.AppendLine($"<td>{f.HomeScore} – {f.AwayScore}</td>");
            sb.AppendLine($"<td>{WebUtility.HtmlEncode(f.FixtureStatus)}</td>");
            sb.AppendLine($"<td>{WebUtility.HtmlEncode(f.TechTablePersonName)}</td>");
            sb.AppendLine($"<td>{f.TotalYellowCards}</td>");
            sb.AppendLine($"<td>{f.TotalRedCards}</td>");
            sb.AppendLine($"<td>{f.TotalGreenCards}</td>");
            sb.AppendLine($"</tr>");
        }
        sb.AppendLine("</tbody></table></body></html>");
        return sb.ToString();
    }
}
