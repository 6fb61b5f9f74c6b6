/*
 * A lookup row pairing a goal type id with its label, which defaults to empty.
 */
using System.ComponentModel.DataAnnotations;

namespace WelvaDor.Data.Models.Sqlite;

public class SqliteGoalType
{
    [Key]
    public int GoalTypeId { get; set; }
    public string GoalType { get; set; } = string.Empty;
}
