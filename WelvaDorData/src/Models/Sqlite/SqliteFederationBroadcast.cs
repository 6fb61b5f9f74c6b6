using System.ComponentModel.DataAnnotations;

namespace WelvaDor.Data.Models.Sqlite;

/// <summary>
/// A federation broadcast message kept locally.
/// </summary>
public class SqliteFederationBroadcast
{
    [Key]
    public int SqliteFederationBroadcastId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public DateTime DateCreated { get; set; }
    /// <summary>
    /// Importance is optional, so readers must handle null.
    /// </summary>
    public string? Importance { get; set; }
}
