/*
 * One row of per-league totals: matches played, goals scored and penalties awarded.
 */
namespace CalraNex.Models;

public class LeagueStatRow
{
    public string LeagueName { get; set; } = string.Empty;
    public int MatchesPlayed { get; set; }
    public int GoalsScored { get; set; }
    public int PenaltiesAwarded { get; set; }
}
