using System.ComponentModel.DataAnnotations;

namespace WelvaDor.Data.Models.Sqlite;

/// <summary>
/// Local lookup of card offence ids and their text (see SqlServerCardOffence).
/// </summary>
public class SqliteCardOffence
{
    [Key]
    public int CardOffenceId { get; set; }
    public string CardOffence { get; set; } = string.Empty;
}
