/*
 * Holds one team's row in a league table for a season: position, ranking, match results, goal
 * totals and points. It also carries the league, affiliate league and affiliate names for display.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

public class SqlServerLeagueStandings
{
    /// <summary>
    /// The property is named AffiliateLeagueV1Id but serializes as affiliateLeagueId, so JSON
    /// consumers see the shorter name.
    /// </summary>
    [Key]
    [JsonPropertyName("affiliateLeagueId")] public int AffiliateLeagueV1Id { get; set; }         // affiliateLeagueId
    [JsonPropertyName("calendarSeasonId")] public int CalendarSeasonId { get; set; }
    [JsonPropertyName("leagueGenderId")] public int? LeagueGenderId { get; set; }
    [JsonPropertyName("leagueId")] public int LeagueId { get; set; }
    [JsonPropertyName("affiliateId")] public int? AffiliateId { get; set; }

    /// <summary>
    /// These counts are stored values only. Nothing here computes GoalDifference or Points from the
    /// other columns, so they are only as consistent as the source rows.
    /// </summary>
    [JsonPropertyName("position")] public int Position { get; set; }
    [JsonPropertyName("ranking")] public int Ranking { get; set; }
    [JsonPropertyName("played")] public int Played { get; set; }
    [JsonPropertyName("won")] public int Won { get; set; }
    [JsonPropertyName("drawn")] public int Drawn { get; set; }
    [JsonPropertyName("lost")] public int Lost { get; set; }
    [JsonPropertyName("goalsFor")] public int GoalsFor { get; set; }
    [JsonPropertyName("goalsAgainst")] public int GoalsAgainst { get; set; }
    [JsonPropertyName("goalDifference")] public int GoalDifference { get; set; }
    [JsonPropertyName("points")] public int Points { get; set; }

    [JsonPropertyName("leagueName")] public string LeagueName { get; set; } = string.Empty;
    [JsonPropertyName("affiliateLeagueName")] public string AffiliateLeagueName { get; set; } = string.Empty;
    [JsonPropertyName("affiliateName")] public string AffiliateName { get; set; } = string.Empty;
}
