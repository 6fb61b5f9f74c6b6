using System.ComponentModel.DataAnnotations;

namespace WelvaDor.Data.Models.Sqlite;

/// <summary>
/// One queued local change per entity kind (EntityUpdated holds an EntityUpdateType value).
/// </summary>
public class SqliteEntityUpdate
{
    [Key]
    public int SqliteEntityUpdateId { get; set; }
    public string EntityUpdated { get; set; } = string.Empty;
    public DateTime EntityUpdateDateTime { get; set; }
    public bool? IsSyncToSqlServerSuccess { get; set; }
}
