using System.ComponentModel.DataAnnotations;

namespace WelvaDor.Data.Models.Sqlite;

/// <summary>
/// Local copy of a server feature flag (see SqlServerFeatureflag).
/// </summary>
public class SqliteFeatureflag
{
    [Key]
    public int FeatureflagId { get; set; }
    public string FeatureflagCode { get; set; } = string.Empty;
    public string FeatureflagDescription { get; set; } = string.Empty;
    public bool FeatureflagEnabled { get; set; }
    public DateTime CreatedDateTime { get; set; }
}
