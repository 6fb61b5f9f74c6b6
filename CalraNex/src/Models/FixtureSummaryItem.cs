/*
 * Match count per league and gender label. MatchCountLabel formats it, so 3 becomes "3 match(es)".
 */
namespace CalraNex.Models;

public class FixtureSummaryItem
{
    public string LeagueName { get; set; } = string.Empty;
    public string GenderLabel { get; set; } = string.Empty;
    public int MatchCount { get; set; }

    public string MatchCountLabel => $"{MatchCount} match(es)";
}
