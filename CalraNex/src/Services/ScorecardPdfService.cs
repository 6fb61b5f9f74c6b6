/*
 * Builds a printable match scorecard as a single HTML page from a fixture scorecard view model,
 * writes it to the app cache directory, and separately posts a file to the server as multipart
 * form data. GenerateScorecardPdfAsync checks the fixture, derives a timestamped file name, calls
 * GenerateHtmlContent and returns the written path. That path and a name can then be passed to
 * UploadScorecardAsync. GenerateHtmlContent emits an inline stylesheet, then fixed sections in a
 * set order, skipping most event sections when their lists are empty. It hands player tables to
 * AppendPlayerSection and signature boxes to AddSignOffItem, and routes most inserted text through
 * Encode.
 */
using CalraNex.Services.Interfaces;
using CalraNex.ViewModels.TechTable;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using CalraNex.Models;

namespace CalraNex.Services
{
    /// <summary>
    /// Generates HTML scorecards and uploads them to the server or saves them locally
    /// </summary>
    public class ScorecardPdfService : IScorecardPdfService
    {
        /// <summary>
        /// Shared by every upload; the service stores it but never disposes it, so its lifetime
        /// belongs to whoever injected it.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Relative path resolved against the client's BaseAddress by standard URI rules. Without a
        /// leading slash it replaces the base's last segment unless the base ends in '/'. With no
        /// BaseAddress the post throws, which UploadScorecardAsync turns into false.
        /// </summary>
        private const string UploadEndpointPath = "SignedOff/upload.php";

        public ScorecardPdfService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// Generates an HTML scorecard and saves it to device local storage
        /// </summary>
        public async Task<string> GenerateScorecardPdfAsync(TechTableFixtureScorecardViewModel viewModel)
        {
            // The null-conditional covers both a null view model and a null Fixture, so either
            // gives this exception rather than a NullReferenceException. GenerateHtmlContent
            // dereferences Fixture freely and relies on this check having passed.
            if (viewModel?.Fixture == null)
            {
                throw new InvalidOperationException("No fixture data available to generate PDF");
            }

            // Generate filename
            string fileName = $"Scorecard_{viewModel.Fixture.HomeLeagueName}_vs_{viewModel.Fixture.AwayLeagueName}_{DateTime.Now:yyyyMMdd_HHmmss}.html";
            // Splitting on the platform's invalid file-name characters and rejoining with "_"
            // replaces each such character with an underscore, so a league name containing '/'
            // becomes "A_B" in the name. Null league names interpolate as empty, giving
            // "Scorecard__vs__...". The timestamp is local time to the second, so two calls for
            // the same fixture within one second produce the same path, and the second write
            // replaces the first.
            fileName = string.Join("_", fileName.Split(Path.GetInvalidFileNameChars()));

            // Create local storage path
            string localPath = Path.Combine(FileSystem.CacheDirectory, fileName);

            // Create HTML content
            string htmlContent = GenerateHtmlContent(viewModel);

            // Save locally
            await File.WriteAllTextAsync(localPath, htmlContent);

            // Full path inside FileSystem.CacheDirectory, usable as the filePath argument of
            // UploadScorecardAsync. WriteAllTextAsync overwrites any existing file and writes
            // UTF-8, which matches the page's meta charset.
            return localPath;
        }

        /// <summary>
        /// Generates HTML content for the scorecard
        /// </summary>
        private string GenerateHtmlContent(TechTableFixtureScorecardViewModel viewModel)
        {
            // The whole document is built in memory in this order: header, score, walkover banner,
            // home goals, away goals, home cards, away cards, penalty corners, home strokes, away
            // strokes, players, sign-off, footer.
            var sb = new StringBuilder();

            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html>");
            sb.AppendLine("<head>");
            sb.AppendLine("<meta charset='UTF-8'>");
            sb.AppendLine("<meta name='viewport' content='width=device-width, initial-scale=1.0'>");
            sb.AppendLine("<title>Match Scorecard</title>");
            sb.AppendLine("<style>");
            // Verbatim string, so its indentation is copied into the output as-is. The
            // page-break-inside rules ask print engines to keep each section and the sign-off
            // block on one page where possible. The green, yellow and red classes colour the card
            // counters.
            sb.AppendLine(@"
            @media print {
                body { margin: 0; }
                .no-print { display: none; }
            }
            body {
                font-family: Arial, sans-serif;
                margin: 20px;
                background: white;
                color: black;
            }
            .header {
                text-align: center;
                margin-bottom: 30px;
                border-bottom: 3px solid #1E3A5F;
                padding-bottom: 20px;
            }
            .header h1 {
                color: #1E3A5F;
                margin: 10px 0;
            }
            .header .fixture-info {
                color: #666;
                font-size: 14px;
            }
            .score-section {
                display: flex;
                justify-content: space-around;
                margin: 30px 0;
                padding: 20px;
                background: #f5f5f5;
                border-radius: 10px;
            }
            .team-score {
                text-align: center;
                flex: 1;
            }
            .team-name {
                font-size: 18px;
                font-weight: bold;
                color: #1E3A5F;
                margin-bottom: 10px;
            }
            .score {
                font-size: 72px;
                font-weight: bold;
                color: #1E3A5F;
            }
            .cards {
                display: flex;
                justify-content: center;
                gap: 15px;
                margin-top: 10px;
            }
            .card-count {
                text-align: center;
            }
            .card-count .icon {
                font-size: 20px;
            }
            .card-count .count {
                font-size: 12px;
                font-weight: bold;
            }
            .green { color: #16A34A; }
            .yellow { color: #CA8A04; }
            .red { color: #DC2626; }
            .section {
                margin: 30px 0;
                page-break-inside: avoid;
            }
            .section-title {
                background: #1E3A5F;
                color: white;
                padding: 10px 15px;
                border-radius: 5px;
                font-weight: bold;
                margin-bottom: 15px;
            }
            table {
                width: 100%;
                border-collapse: collapse;
                margin-bottom: 20px;
            }
            th, td {
                padding: 10px;
                text-align: left;
                border-bottom: 1px solid #ddd;
            }
            th {
                background: #f0f0f0;
                font-weight: bold;
            }
            .event-row {
                background: #f9f9f9;
            }
            .sign-off-section {
                margin-top: 40px;
                page-break-inside: avoid;
            }
            .sign-off-grid {
                display: grid;
                grid-template-columns: 1fr 1fr;
                gap: 20px;
                margin-top: 20px;
            }
            .sign-off-item {
                border: 1px solid #ddd;
                padding: 15px;
                border-radius: 5px;
            }
            .sign-off-role {
                font-weight: bold;
                color: #1E3A5F;
                margin-bottom: 10px;
            }
            .sign-off-name {
                font-size: 14px;
                margin: 5px 0;
            }
            .sign-off-time {
                font-size: 12px;
                color: #666;
            }
            .signature-line {
                border-top: 1px solid #000;
                margin-top: 30px;
                padding-top: 5px;
                text-align: center;
                font-size: 12px;
            }
            .footer {
                margin-top: 50px;
                text-align: center;
                font-size: 12px;
                color: #666;
                border-top: 1px solid #ddd;
                padding-top: 20px;
            }
            .walkover-banner {
                background: #FEF3C7;
                border: 2px solid #F59E0B;
                border-radius: 8px;
                padding: 16px 20px;
                margin: 20px 0;
                display: flex;
                align-items: center;
                gap: 12px;
            }
            .walkover-banner .wo-icon {
                font-size: 28px;
            }
            .walkover-banner .wo-body {
                flex: 1;
            }
            .walkover-banner .wo-title {
                font-size: 16px;
                font-weight: bold;
                color: #92400E;
                margin-bottom: 4px;
            }
            .walkover-banner .wo-winner {
                font-size: 14px;
                color: #78350F;
            }
            .players-section {
                display: grid;
                grid-template-columns: 1fr 1fr;
                gap: 20px;
                margin: 30px 0;
                page-break-inside: avoid;
            }
            .players-team {
                border: 1px solid #ddd;
                border-radius: 5px;
                overflow: hidden;
            }
            .players-team-title {
                background: #1E3A5F;
                color: white;
                padding: 8px 12px;
                font-weight: bold;
                font-size: 14px;
            }
            .players-table {
                width: 100%;
                border-collapse: collapse;
                font-size: 13px;
            }
            .players-table th {
                background: #f0f0f0;
                padding: 6px 10px;
                text-align: left;
            }
            .players-table td {
                padding: 5px 10px;
                border-bottom: 1px solid #eee;
            }
            .role-badge {
                display: inline-block;
                font-size: 10px;
                font-weight: bold;
                padding: 1px 5px;
                border-radius: 4px;
                margin-left: 4px;
                vertical-align: middle;
            }
            .badge-c  { background: #1D4ED8; color: white; }
            .badge-vc { background: #0891B2; color: white; }
            .badge-gk { background: #15803D; color: white; }
        ");
            sb.AppendLine("</style>");
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");

            // Header
            sb.AppendLine("<div class='header'>");
            sb.AppendLine("<h1>MATCH SCORECARD</h1>");
            sb.AppendLine($"<div class='fixture-info'>");
            // The header shows league names, while the score section and section titles below use
            // affiliate names.
            sb.AppendLine($"<strong>{Encode(viewModel.Fixture.HomeLeagueName)}</strong> vs <strong>{Encode(viewModel.Fixture.AwayLeagueName)}</strong>");
            sb.AppendLine($"</div>");
            // Inserted as already-formatted text from the view model; no date formatting happens
            // here.
            sb.AppendLine($"<div class='fixture-info'>{Encode(viewModel.FixtureDateText)}</div>");
            sb.AppendLine("</div>");

            // Score Section
            sb.AppendLine("<div class='score-section'>");
            sb.AppendLine("<div class='team-score'>");
            sb.AppendLine($"<div class='team-name'>{Encode(viewModel.Fixture.HomeAffiliateName)}</div>");
            sb.AppendLine($"<div class='score'>{viewModel.HomeScore}</div>");
            sb.AppendLine("<div class='cards'>");
            // Each counter is a coloured shape icon with the count under it. The green, yellow and
            // red classes give the colour, and the count comes straight from the view model.
            sb.AppendLine($"<div class='card-count green'><div class='icon'>▲</div><div class='count'>{viewModel.HomeGreenCardCount}</div></div>");
            sb.AppendLine($"<div class='card-count yellow'><div class='icon'>■</div><div class='count'>{viewModel.HomeYellowCardCount}</div></div>");
            sb.AppendLine($"<div class='card-count red'><div class='icon'>●</div><div class='count'>{viewModel.HomeRedCardCount}</div></div>");
            sb.AppendLine("</div>");
            sb.AppendLine("</div>");

            // Same block for the away side. Both team-score divs have flex: 1, so each takes half
            // the score bar.
            sb.AppendLine("<div class='team-score'>");
            sb.AppendLine($"<div class='team-name'>{Encode(viewModel.Fixture.AwayAffiliateName)}</div>");
            sb.AppendLine($"<div class='score'>{viewModel.AwayScore}</div>");
            sb.AppendLine("<div class='cards'>");
            sb.AppendLine($"<div class='card-count green'><div class='icon'>▲</div><div class='count'>{viewModel.AwayGreenCardCount}</div></div>");
            sb.AppendLine($"<div class='card-count yellow'><div class='icon'>■</div><div class='count'>{viewModel.AwayYellowCardCount}</div></div>");
            sb.AppendLine($"<div class='card-count red'><div class='icon'>●</div><div class='count'>{viewModel.AwayRedCardCount}</div></div>");
            sb.AppendLine("</div>");
            sb.AppendLine("</div>");
            sb.AppendLine("</div>");

            // Walkover banner
            if (viewModel.IsWalkOver)
            {
                // Rendered only for walkovers, between the score bar and the event tables. The
                // icon is an HTML numeric character reference. A null WalkOverWinnerName encodes
                // to null and renders as an empty bold span.
                sb.AppendLine("<div class='walkover-banner'>");
                sb.AppendLine("<div class='wo-icon'>&#x1F6B6;</div>");
                sb.AppendLine("<div class='wo-body'>");
                sb.AppendLine("<div class='wo-title'>WalkOver / Forfeit Declared</div>");
                sb.AppendLine($"<div class='wo-winner'>Points awarded to: <strong>{Encode(viewModel.WalkOverWinnerName)}</strong></div>");
                sb.AppendLine("</div>");
                sb.AppendLine("</div>");
            }

            // Home Team Goals
            if (viewModel.HomeGoalEvents.Any())
            {
                // The section exists only when the home list has at least one goal. The title
                // shows the list's Count, for example "(3)" for three goals.
                sb.AppendLine("<div class='section'>");
                sb.AppendLine($"<div class='section-title'>⚽ Goals — {Encode(viewModel.Fixture.HomeAffiliateName)} ({viewModel.HomeGoalEvents.Count})</div>");
                sb.AppendLine("<table>");
                sb.AppendLine("<thead><tr><th>Player</th><th>Type</th><th>Time</th><th>Remark</th></tr></thead>");
                sb.AppendLine("<tbody>");

                foreach (var goal in viewModel.HomeGoalEvents)
                {
                    sb.AppendLine("<tr class='event-row'>");
                    sb.AppendLine($"<td>{Encode(goal.PlayerDisplayName)}</td>");
                    sb.AppendLine($"<td>{Encode(goal.GoalType)}</td>");
                    sb.AppendLine($"<td>{Encode(goal.GoalTimeText)}</td>");
                    // Only null remarks become "-". An empty string stays an empty cell, unlike
                    // the penalty stroke rows, which also treat whitespace as missing.
                    sb.AppendLine($"<td>{Encode(goal.Remark ?? "-")}</td>");
                    sb.AppendLine("</tr>");
                }

                sb.AppendLine("</tbody>");
                sb.AppendLine("</table>");
                sb.AppendLine("</div>");
            }

            // Away Team Goals
            if (viewModel.AwayGoalEvents.Any())
            {
                // Mirrors the home goals table for the away list and affiliate name.
                sb.AppendLine("<div class='section'>");
                sb.AppendLine($"<div class='section-title'>⚽ Goals — {Encode(viewModel.Fixture.AwayAffiliateName)} ({viewModel.AwayGoalEvents.Count})</div>");
                sb.AppendLine("<table>");
                sb.AppendLine("<thead><tr><th>Player</th><th>Type</th><th>Time</th><th>Remark</th></tr></thead>");
                sb.AppendLine("<tbody>");

                foreach (var goal in viewModel.AwayGoalEvents)
                {
                    sb.AppendLine("<tr class='event-row'>");
                    sb.AppendLine($"<td>{Encode(goal.PlayerDisplayName)}</td>");
                    sb.AppendLine($"<td>{Encode(goal.GoalType)}</td>");
                    sb.AppendLine($"<td>{Encode(goal.GoalTimeText)}</td>");
                    sb.AppendLine($"<td>{Encode(goal.Remark ?? "-")}</td>");
                    sb.AppendLine("</tr>");
                }

                sb.AppendLine("</tbody>");
                sb.AppendLine("</table>");
                sb.AppendLine("</div>");
            }

            // Home Team Cards
            if (viewModel.HomeCardEvents.Any())
            {
                // Cards are listed per team like goals, with the offence text in the last column.
                sb.AppendLine("<div class='section'>");
                sb.AppendLine($"<div class='section-title'>Cards — {Encode(viewModel.Fixture.HomeAffiliateName)} ({viewModel.HomeCardEvents.Count})</div>");
                sb.AppendLine("<table>");
                sb.AppendLine("<thead><tr><th>Player</th><th>Card</th><th>Time</th><th>Offence</th></tr></thead>");
                sb.AppendLine("<tbody>");

                foreach (var card in viewModel.HomeCardEvents)
                {
                    sb.AppendLine("<tr class='event-row'>");
                    sb.AppendLine($"<td>{Encode(card.PlayerDisplayName)}</td>");
                    // Label and name are encoded separately and joined by one space in a single
                    // cell.
                    sb.AppendLine($"<td>{Encode(card.ColourLabel)} {Encode(card.ColourName)}</td>");
                    sb.AppendLine($"<td>{Encode(card.CardTimeText)}</td>");
                    sb.AppendLine($"<td>{Encode(card.Description ?? "-")}</td>");
                    sb.AppendLine("</tr>");
                }

                sb.AppendLine("</tbody>");
                sb.AppendLine("</table>");
                sb.AppendLine("</div>");
            }

            // Away Team Cards
            if (viewModel.AwayCardEvents.Any())
            {
                // Mirrors the home cards table for the away side.
                sb.AppendLine("<div class='section'>");
                sb.AppendLine($"<div class='section-title'>Cards — {Encode(viewModel.Fixture.AwayAffiliateName)} ({viewModel.AwayCardEvents.Count})</div>");
                sb.AppendLine("<table>");
                sb.AppendLine("<thead><tr><th>Player</th><th>Card</th><th>Time</th><th>Offence</th></tr></thead>");
                sb.AppendLine("<tbody>");

                foreach (var card in viewModel.AwayCardEvents)
                {
                    sb.AppendLine("<tr class='event-row'>");
                    sb.AppendLine($"<td>{Encode(card.PlayerDisplayName)}</td>");
                    sb.AppendLine($"<td>{Encode(card.ColourLabel)} {Encode(card.ColourName)}</td>");
                    sb.AppendLine($"<td>{Encode(card.CardTimeText)}</td>");
                    sb.AppendLine($"<td>{Encode(card.Description ?? "-")}</td>");
                    sb.AppendLine("</tr>");
                }

                sb.AppendLine("</tbody>");
                sb.AppendLine("</table>");
                sb.AppendLine("</div>");
            }

            // Penalty Corners
            if (viewModel.HomePenaltyCornerEvents.Any() || viewModel.AwayPenaltyCornerEvents.Any())
            {
                // One shared table appears if either team has corners. Inside it, each team gets
                // at most one summary row, and only when its list is non-empty, so a team with
                // none is simply absent.
                sb.AppendLine("<div class='section'>");
                sb.AppendLine("<div class='section-title'>🔲 Penalty Corners</div>");
                sb.AppendLine("<table>");
                sb.AppendLine("<thead><tr><th>Team</th><th>Count</th><th>Recorded At</th></tr></thead>");
                sb.AppendLine("<tbody>");

                if (viewModel.HomePenaltyCornerEvents.Any())
                {
                    sb.AppendLine("<tr class='event-row'>");
                    sb.AppendLine($"<td>{Encode(viewModel.Fixture.HomeAffiliateName)}</td>");
                    sb.AppendLine($"<td>{viewModel.HomePenaltyCornerEvents.Count}</td>");
                    // Each corner's RecordedAt is formatted as 24-hour "HH:mm" and joined with
                    // commas, so three corners give "14:05, 14:20, 14:51". The ':' in a custom
                    // format is the culture's time separator.
                    sb.AppendLine($"<td>{string.Join(", ", viewModel.HomePenaltyCornerEvents.Select(pc => pc.RecordedAt.ToString("HH:mm")))}</td>");
                    sb.AppendLine("</tr>");
                }

                if (viewModel.AwayPenaltyCornerEvents.Any())
                {
                    sb.AppendLine("<tr class='event-row'>");
                    sb.AppendLine($"<td>{Encode(viewModel.Fixture.AwayAffiliateName)}</td>");
                    sb.AppendLine($"<td>{viewModel.AwayPenaltyCornerEvents.Count}</td>");
                    sb.AppendLine($"<td>{string.Join(", ", viewModel.AwayPenaltyCornerEvents.Select(pc => pc.RecordedAt.ToString("HH:mm")))}</td>");
                    sb.AppendLine("</tr>");
                }

                sb.AppendLine("</tbody>");
                sb.AppendLine("</table>");
                sb.AppendLine("</div>");
            }

            // Home Penalty Strokes
            if (viewModel.HomePenaltyStrokeEvents.Any())
            {
                sb.AppendLine("<div class='section'>");
                // Strokes get a separate table per team, shown only when that team has any.
                sb.AppendLine($"<div class='section-title'>🎯 Penalty Strokes — {Encode(viewModel.Fixture.HomeAffiliateName)} ({viewModel.HomePenaltyStrokeEvents.Count})</div>");
                sb.AppendLine("<table>");
                sb.AppendLine("<thead><tr><th>Player</th><th>Official Awarded</th><th>Remark</th></tr></thead>");
                sb.AppendLine("<tbody>");

                foreach (var ps in viewModel.HomePenaltyStrokeEvents)
                {
                    sb.AppendLine("<tr class='event-row'>");
                    // Null, empty and whitespace-only values all render as "-". Only real text is
                    // encoded and shown.
                    sb.AppendLine($"<td>{(string.IsNullOrWhiteSpace(ps.PlayerDisplayName) ? "-" : Encode(ps.PlayerDisplayName))}</td>");
                    sb.AppendLine($"<td>{(string.IsNullOrWhiteSpace(ps.OfficialAwarded) ? "-" : Encode(ps.OfficialAwarded))}</td>");
                    sb.AppendLine($"<td>{(string.IsNullOrWhiteSpace(ps.Remark) ? "-" : Encode(ps.Remark))}</td>");
                    sb.AppendLine("</tr>");
                }

                sb.AppendLine("</tbody>");
                sb.AppendLine("</table>");
                sb.AppendLine("</div>");
            }

            // Away Penalty Strokes
            if (viewModel.AwayPenaltyStrokeEvents.Any())
            {
                sb.AppendLine("<div class='section'>");
                // Mirrors the home strokes table for the away side.
                sb.AppendLine($"<div class='section-title'>🎯 Penalty Strokes — {Encode(viewModel.Fixture.AwayAffiliateName)} ({viewModel.AwayPenaltyStrokeEvents.Count})</div>");
                sb.AppendLine("<table>");
                sb.AppendLine("<thead><tr><th>Player</th><th>Official Awarded</th><th>Remark</th></tr></thead>");
                sb.AppendLine("<tbody>");

                foreach (var ps in viewModel.AwayPenaltyStrokeEvents)
                {
                    sb.AppendLine("<tr class='event-row'>");
                    sb.AppendLine($"<td>{(string.IsNullOrWhiteSpace(ps.PlayerDisplayName) ? "-" : Encode(ps.PlayerDisplayName))}</td>");
                    sb.AppendLine($"<td>{(string.IsNullOrWhiteSpace(ps.OfficialAwarded) ? "-" : Encode(ps.OfficialAwarded))}</td>");
                    sb.AppendLine($"<td>{(string.IsNullOrWhiteSpace(ps.Remark) ? "-" : Encode(ps.Remark))}</td>");
                    sb.AppendLine("</tr>");
                }

                sb.AppendLine("</tbody>");
                sb.AppendLine("</table>");
                sb.AppendLine("</div>");
            }

            // Team Players
            if (viewModel.HomeMembers.Any() || viewModel.AwayMembers.Any())
            {
                // Shown when either team has members. Both team panels are always emitted, so a
                // side with no members gets a table with headers and no rows.
                sb.AppendLine("<div class='section'>");
                sb.AppendLine("<div class='section-title'>&#128085; Team Players</div>");
                sb.AppendLine("<div class='players-section'>");
                // Home is appended first and so fills the left column of the two-column players
                // grid.
                AppendPlayerSection(sb, viewModel.Fixture.HomeAffiliateName, viewModel.HomeMembers);
                AppendPlayerSection(sb, viewModel.Fixture.AwayAffiliateName, viewModel.AwayMembers);
                sb.AppendLine("</div>");
                sb.AppendLine("</div>");
            }

            // Official Signatures
            sb.AppendLine("<div class='sign-off-section'>");
            sb.AppendLine("<div class='section-title'>✍ Official Sign-Off</div>");
            sb.AppendLine("<div class='sign-off-grid'>");

            // Coach boxes get a combined hint. A coach "A Smith" with a blank manager gives
            // "Either: A Smith", both names give "Either: A Smith or B Jones", and neither gives
            // null, which suppresses the hint line.
            string coachHint = BuildCoachHint(viewModel.HomeCoachFullname, viewModel.HomeManagerFullname);
            string awayCoachHint = BuildCoachHint(viewModel.AwayCoachFullname, viewModel.AwayManagerFullname);
            // Umpire and tech table hints are used as given; a null or blank value omits the hint
            // line.
            string umpire1Hint = viewModel.HomeUmpireDisplay;
            string umpire2Hint = viewModel.AwayUmpireDisplay;
            string techTableHint = viewModel.TechTablePersonName;

            // Five boxes flow into the two-column sign-off grid in a fixed order: home coach, away
            // coach, umpire 1, umpire 2, tech table. With five boxes, the fifth sits alone on the
            // third row.
            AddSignOffItem(sb, viewModel.HomeCoachSignOff, coachHint);
            AddSignOffItem(sb, viewModel.AwayCoachSignOff, awayCoachHint);
            AddSignOffItem(sb, viewModel.Umpire1SignOff, umpire1Hint);
            AddSignOffItem(sb, viewModel.Umpire2SignOff, umpire2Hint);
            AddSignOffItem(sb, viewModel.TechTableSignOff, techTableHint);

            sb.AppendLine("</div>");
            sb.AppendLine("</div>");

            // Footer
            sb.AppendLine("<div class='footer'>");
            // Uses device local time and the current culture's day and month names; 'at' is a
            // quoted literal in the format.
            sb.AppendLine($"Generated on {DateTime.Now:dddd, MMMM dd, yyyy 'at' HH:mm}");
            sb.AppendLine("</div>");

            sb.AppendLine("</body>");
            sb.AppendLine("</html>");

            // Returned unwritten; GenerateScorecardPdfAsync does the file write.
            return sb.ToString();
        }

        /// <summary>
        /// Builds a "Either: A or B" hint string from the two participant names.
        /// Returns null if both are unknown (so no hint line is rendered).
        /// </summary>
        private static string BuildCoachHint(string coachName, string managerName)
        {
            // Keeps names in coach-then-manager order, dropping null, empty and whitespace-only
            // entries.
            var options = new[] { coachName, managerName }
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .ToList();

            // At least one name gives the "Either:" string; none gives null rather than an empty
            // string, which AddSignOffItem treats as no hint.
            return options.Count > 0
                ? "Either: " + string.Join(" or ", options)
                : null;
        }

        private static string Encode(object value)
        {
            // Takes object so non-string values go through ToString first. A null value gives
            // null, which string interpolation renders as nothing. HtmlEncode escapes characters
            // such as <, > and & so names cannot inject markup.
            return WebUtility.HtmlEncode(value?.ToString());
        }

        /// <summary>
        /// Uploads the scorecard HTML file to the server
        /// </summary>
        public async Task<bool> UploadScorecardAsync(string filePath, string fileName)
        {
            // Every exception is swallowed and reported as false, whether it is a missing file, an
            // I/O error, a missing BaseAddress, a network failure or a timeout, so callers cannot
            // tell causes apart.
            try
            {
                // The stream stays open until the post completes; the using declarations dispose
                // the content objects and the stream when the method exits.
                await using var stream = File.OpenRead(filePath);
                using var formData = new MultipartFormDataContent();
                using var fileContent = new StreamContent(stream);

                // Labels only the file part as HTML; the multipart envelope keeps its own content
                // type and boundary.
                fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/html");

                // The part is sent under the form field "scorecard", with fileName as the uploaded
                // file name. That name is independent of filePath, so the server sees whatever
                // name the caller passes.
                formData.Add(fileContent, "scorecard", fileName);

                var response = await _httpClient.PostAsync(UploadEndpointPath, formData);
                // Any 2xx status means success. Other statuses return false without reading the
                // response body.
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds a sign-off item to the HTML scorecard.
        /// When expectedName is supplied, the participant's name is shown as a hint
        /// above the signature details or the bare signature line.
        /// </summary>
        private void AddSignOffItem(StringBuilder sb, SignOffEntry signOff, string expectedName = null)
        {
            // signOff is dereferenced without a null check, so every entry passed in must be
            // non-null.
            sb.AppendLine("<div class='sign-off-item'>");
            sb.AppendLine($"<div class='sign-off-role'>{Encode(signOff.Role)}</div>");

            // The expected signer is shown in grey italics above the signature details; a null or
            // blank hint omits this line.
            if (!string.IsNullOrWhiteSpace(expectedName))
            {
                sb.AppendLine($"<div class='sign-off-name' style='color:#555;font-style:italic;'>{Encode(expectedName)}</div>");
            }

            // A signed entry shows a checkmark with the signatory's name and the signing time
            // text. An unsigned entry shows an empty ruled line labelled "Signature" for signing
            // on paper.
            if (signOff.HasSigned)
            {
                sb.AppendLine($"<div class='sign-off-name'>✓ {Encode(signOff.SignatoryName)}</div>");
                sb.AppendLine($"<div class='sign-off-time'>{Encode(signOff.SignedAtText)}</div>");
                // Remarks reuse the small grey time style and appear only when HasRemarks is true.
                if (signOff.HasRemarks)
                {
                    sb.AppendLine($"<div class='sign-off-time'>{Encode(signOff.Remarks)}</div>");
                }
            }
            else
            {
                sb.AppendLine("<div class='signature-line'>Signature</div>");
            }

            sb.AppendLine("</div>");
        }

        /// <summary>
        /// Writes one team's panel with a number, name and role column. The players grid places the
        /// home and away panels side by side.
        /// </summary>
        private static void AppendPlayerSection(StringBuilder sb, string teamName, IEnumerable<WelvaDor.Data.Models.Sqlite.SqliteFixtureMember> members)
        {
            sb.AppendLine("<div class='players-team'>");
            sb.AppendLine($"<div class='players-team-title'>{Encode(teamName)}</div>");
            sb.AppendLine("<table class='players-table'>");
            sb.AppendLine("<thead><tr><th>#</th><th>Player</th><th>Role</th></tr></thead>");
            sb.AppendLine("<tbody>");

            // The sort key uses ??, so an empty but non-null MemberFullname sorts as "" and comes
            // first. The display name below falls back to Name and Surname for blank values.
            // OrderBy keeps equal keys in input order.
            foreach (var m in members.OrderBy(m => m.MemberFullname ?? (m.Name + " " + m.Surname).Trim()))
            {
                // The fallback trims the joined parts, so Name "Sam" with a null Surname displays
                // as "Sam".
                var name = !string.IsNullOrWhiteSpace(m.MemberFullname)
                    ? m.MemberFullname
                    : (m.Name + " " + m.Surname).Trim();
                // A player number "7" shows as "#7"; a blank or missing number shows as "-".
                var number = string.IsNullOrWhiteSpace(m.PlayerNumber) ? "-" : "#" + m.PlayerNumber;

                // The flags are compared with true, so null counts as not set. A player can carry
                // several badges, always in C, VC, GK order.
                var roleBadges = new StringBuilder();
                if (m.IsCaptain == true)   roleBadges.Append("<span class='role-badge badge-c'>C</span>");
                if (m.IsViceCaptain == true) roleBadges.Append("<span class='role-badge badge-vc'>VC</span>");
                if (m.IsGoalKeeper == true)  roleBadges.Append("<span class='role-badge badge-gk'>GK</span>");

                sb.AppendLine("<tr>");
                sb.AppendLine($"<td>{Encode(number)}</td>");
                sb.AppendLine($"<td>{Encode(name)}</td>");
                // Not encoded, because it holds only the fixed span markup built above and no user
                // text.
                sb.AppendLine($"<td>{roleBadges}</td>");
                sb.AppendLine("</tr>");
            }

            sb.AppendLine("</tbody>");
            sb.AppendLine("</table>");
            sb.AppendLine("</div>");
        }
    }
}
