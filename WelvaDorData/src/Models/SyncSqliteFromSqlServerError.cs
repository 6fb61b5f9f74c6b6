using System.ComponentModel.DataAnnotations;

namespace WelvaDor.Data.Models;

public class SyncSqliteFromSqlServerError
{
    // If Id is set by the database, mark a key
    [Key]
    public int Id { get; set; }

    public string EntityType { get; set; }

    public string DuplicateKey { get; set; }

    public string ErrorMessage { get; set; }

    /// <summary>
    /// Defaults to creation time in UTC. A value read from the database replaces it.
    /// </summary>
    public DateTime OccurredAt { get; set; } = DateTime.UtcNow;
}
