using System.ComponentModel.DataAnnotations;

namespace WelvaDor.Data.Models.Sqlite;

/// <summary>
/// Local copy of one league standings row (see SqlServerLeagueStandings).
/// </summary>
public class SqliteLeagueStandings
{
    /// <summary>
    /// AffiliateLeagueV1Id alone is the key, not combined with CalendarSeasonId, so one affiliate
    /// league holds a single standings row.
    /// </summary>
    [Key]
    public int AffiliateLeagueV1Id { get; set; }
    public int CalendarSeasonId { get; set; }
    public int? LeagueGenderId { get; set; }
    public int LeagueId { get; set; }
    public string LeagueName { get; set; } = string.Empty;
    public string AffiliateLeagueName { get; set; } = string.Empty;
    public int? AffiliateId { get; set; }
    public string AffiliateName { get; set; } = string.Empty;
    public int Position { get; set; }
    public int Ranking { get; set; }
    public int Played { get; set; }
    public int Won { get; set; }
    public int Drawn { get; set; }
    public int Lost { get; set; }
    public int GoalsFor { get; set; }
    public int GoalsAgainst { get; set; }
    /// <summary>
    /// GoalDifference is stored as received and is not computed here from GoalsFor and
    /// GoalsAgainst.
    /// </summary>
    public int GoalDifference { get; set; }
    public int Points { get; set; }
    public int? FixtureStatusId { get; set; }
    public string? FixtureStatus { get; set; }
}
