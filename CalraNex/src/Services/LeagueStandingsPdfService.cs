/*
 * Renders league standing rows as a standalone, printable HTML page and saves it to the app cache
 * directory, returning the saved file's path; no PDF is produced here. GenerateStandingsHtmlAsync
 * derives a timestamped file name from the title and writes the markup that BuildHtml builds as
 * one string.
 */
using System.Text;
using CalraNex.PageModels.Shared;
using CalraNex.Services.Interfaces;

namespace CalraNex.Services;

public class LeagueStandingsPdfService : ILeagueStandingsPdfService
{
    /// <summary>
    /// The rows are turned into a list once before rendering. The timestamp has one-second
    /// resolution, so two calls with the same title in the same second produce the same path, and
    /// the later write replaces the earlier file.
    /// </summary>
    public async Task<string> GenerateStandingsHtmlAsync(
        IEnumerable<LeagueStandingRow> rows, string title)
    {
        // Spaces and slashes are replaced so the title makes a valid file name, e.g. "U12 A/B"
        // becomes "U12_A-B"; other characters that are invalid in file names become "_".
        var safeName = title.Replace(" ", "_").Replace("/", "-");
        // The set of invalid characters comes from the running platform, so the same title can
        // give different file names on different systems.
        safeName = string.Join("_", safeName.Split(Path.GetInvalidFileNameChars()));
        var fileName = $"LeagueStandings_{safeName}_{DateTime.Now:yyyyMMdd_HHmmss}.html";
        var filePath = Path.Combine(FileSystem.CacheDirectory, fileName);
        await File.WriteAllTextAsync(filePath, BuildHtml(rows.ToList(), title));
        return filePath;
    }

    /// <summary>
    /// Text values (the title and the team and league names) are HTML-encoded; numeric columns are
    /// written as they are.
    /// </summary>
    private static string BuildHtml(IReadOnlyList<LeagueStandingRow> rows, string title)
    {
        var sb = new StringBuilder();

        sb.AppendLine("<!DOCTYPE html>");
        sb.AppendLine("<html>");
        sb.AppendLine("<head>");
        sb.AppendLine("<meta charset='UTF-8'>");
        sb.AppendLine("<meta name='viewport' content='width=device-width, initial-scale=1.0'>");
        sb.AppendLine($"<title>League Standings — {System.Net.WebUtility.HtmlEncode(title)}</title>");
        sb.AppendLine("<style>");
        // Removes the page margin when the page is printed.
        sb.AppendLine("@media print { body { margin: 0; } .no-print { display: none; } }");
        sb.AppendLine(@"body  { font-family: Arial, sans-serif; margin: 20px; background: white; color: black; }
.hdr  { text-align: center; margin-bottom: 24px;
        border-bottom: 3px solid #1E3A5F; padding-bottom: 16px; }
.hdr h1 { color: #1E3A5F; margin: 8px 0; font-size: 22px; }
.hdr p  { color: #666; font-size: 13px; margin: 4px 0; }
table { width: 100%; border-collapse: collapse; font-size: 13px; }
thead tr { background: #1E3A5F; color: white; }
th   { padding: 8px 6px; text-align: center; font-weight: bold; }
th.l { text-align: left; padding-left: 10px; }
td   { padding: 7px 6px; text-align: center; border-bottom: 1px solid #E2E8F0; }
td.team-n { text-align: left; padding-left: 10px; font-weight: bold; font-size: 13px; }
td.team-s { color: #64748B; font-size: 11px; }
tr.even { background: #F1F5F9; }
tr.odd  { background: white; }
.won  { color: #16A34A; font-weight: bold; }
.lst  { color: #DC2626; }
.drw  { color: #B45309; }
.pts  { font-weight: bold; color: #4338CA; }");
        sb.AppendLine("</style>");
        sb.AppendLine("</head><body>");

        sb.AppendLine("<div class='hdr'>");
        sb.AppendLine("<h1>League Standings</h1>");
        sb.AppendLine($"<p>{System.Net.WebUtility.HtmlEncode(title)}</p>");
        sb.AppendLine($"<p>Generated {DateTime.Now:dd MMM yyyy, HH:mm}</p>");
        sb.AppendLine("</div>");

        // The header order must match the cell order written for each row below: Pos, Team, P, W,
        // D, L, GD, Pts.
        sb.AppendLine("<table><thead><tr>");
        sb.AppendLine("<th style='width:40px'>Pos</th>");
        sb.AppendLine("<th class='l'>Team</th>");
        sb.AppendLine("<th>P</th>");
        sb.AppendLine("<th style='color:#4ADE80'>W</th>");
        sb.AppendLine("<th style='color:#FACC15'>D</th>");
        sb.AppendLine("<th style='color:#F87171'>L</th>");
        sb.AppendLine("<th>GD</th>");
        sb.AppendLine("<th>Pts</th>");
        sb.AppendLine("</tr></thead><tbody>");

        foreach (var r in rows)
        {
            // Striping follows the row's own IsEvenRow flag, not the row's index in this list.
            var cssClass = r.IsEvenRow ? "even" : "odd";
            // Zero and positive differences get a plus sign: 5 gives "+5" and 0 gives "+0", while
            // -3 gives "-3" from ToString.
            var gdStr = r.GoalDifference >= 0 ? $"+{r.GoalDifference}" : r.GoalDifference.ToString();
            sb.AppendLine($"<tr class='{cssClass}'>");
            sb.AppendLine($"<td><strong>{r.Position}</strong></td>");
            // The team name and league name share one cell, on two lines.
            sb.AppendLine($@"<td>
  <span class='team-n'>{System.Net.WebUtility.HtmlEncode(r.AffiliateName)}</span><br/>
  <span class='team-s'>{System.Net.WebUtility.HtmlEncode(r.AffiliateLeagueName)}</span>
</td>");
            sb.AppendLine($"<td>{r.Played}</td>");
            sb.AppendLine($"<td class='won'>{r.Won}</td>");
            sb.AppendLine($"<td class='drw'>{r.Drawn}</td>");
            sb.AppendLine($"<td class='lst'>{r.Lost}</td>");
            sb.AppendLine($"<td>{gdStr}</td>");
            sb.AppendLine($"<td class='pts'>{r.Points}</td>");
            sb.AppendLine("</tr>");
        }

        sb.AppendLine("</tbody></table>");
        sb.AppendLine("</body></html>");
        return sb.ToString();
    }
}
