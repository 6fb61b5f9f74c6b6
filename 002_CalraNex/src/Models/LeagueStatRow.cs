namespace CalraNex.Models;

/// <summary>
/// Init-only, so a row cannot change after it is built.
/// </summary>
public class LeagueStatRow
{
    public string LeagueName { get; init; } = string.Empty;
    public int MatchesPlayed { get; init; }
    public int GoalsScored { get; init; }
    public int PenaltiesAwarded { get; init; }
}
