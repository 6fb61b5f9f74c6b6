/*
 * Holds a league keyed by LeagueId, with a name and description that default to empty strings
 * instead of null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

public class SqlServerLeague
{
    [Key]
    [JsonPropertyName("leagueId")] public int LeagueId { get; set; }
    [JsonPropertyName("leagueName")] public string LeagueName { get; set; } = string.Empty;
    [JsonPropertyName("leagueDescription")] public string LeagueDescription { get; set; } = string.Empty;
}
