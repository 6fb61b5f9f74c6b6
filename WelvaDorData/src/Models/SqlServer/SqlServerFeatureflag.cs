/*
 * Maps a row of the Featureflags table: a keyed id, a required code and description, an on/off
 * flag and a creation time.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer
{
    [Table("Featureflags")]
    public class SqlServerFeatureflag
{
    [Key]
    [JsonPropertyName("featureflagId")]
    public int FeatureflagId { get; set; }

    [JsonPropertyName("featureflagCode")]
    public required string FeatureflagCode { get; set; }

    [JsonPropertyName("featureflagDescription")]
    public required string FeatureflagDescription { get; set; }

    [JsonPropertyName("featureflagEnabled")]
    public bool FeatureflagEnabled { get; set; }

    /// <summary>
    /// Defaults to the local DateTime.Now when the object is built; a stored or JSON value replaces
    /// it when bound.
    /// </summary>
    [JsonPropertyName("createdDateTime")]
    public DateTime CreatedDateTime { get; set; } = DateTime.Now;
}
}
