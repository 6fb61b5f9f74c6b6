/*
 * Read-only pair of a league name and a count, set at initialization.
 */
namespace CalraNex.Models;

public class UmpireLeagueCount
{
    public int Count { get; init; }
    public string LeagueName { get; init; } = string.Empty;
}
