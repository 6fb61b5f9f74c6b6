/*
 * Carries a Count paired with a nullable calendar season name and race label.
 */
namespace WelvaDor.Data.Services.Sqlite;

public class SqliteCurrentSeasonRaceCount
{
    public string? CalendarSeasonName { get; set; }
    public string? Race { get; set; }
    public int Count { get; set; }
}
