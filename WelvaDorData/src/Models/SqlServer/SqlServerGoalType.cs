/*
 * Pairs a goal type id with its display text, the same pair the goal event view carries.
 */
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

public class SqlServerGoalType
{
	[JsonPropertyName("goalTypeId")] public int GoalTypeId { get; set; }
	[JsonPropertyName("goalType")] public string? GoalType { get; set; }
}
