using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

/// <summary>
/// A calendar season as the API returns it (see SqliteCalendarSeason).
/// </summary>
public class SqlServerCalendarSeason
{
    [JsonPropertyName("calendarSeasonId")] public int CalendarSeasonId { get; set; }
    [JsonPropertyName("name")] public string? Name { get; set; }
    [JsonPropertyName("description")] public string? Description { get; set; }
    [JsonPropertyName("isCurrent")] public bool IsCurrent { get; set; }
    [JsonPropertyName("ccyy")] public int Ccyy { get; set; }
}
