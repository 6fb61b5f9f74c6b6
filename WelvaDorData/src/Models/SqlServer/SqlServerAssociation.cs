using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

/// <summary>
/// An association as the API returns it.
/// </summary>
public class SqlServerAssociation
{
    [JsonPropertyName("associationId")] public int AssociationId { get; set; }
    [JsonPropertyName("name")] public string? Name { get; set; }
    [JsonPropertyName("description")] public string? Description { get; set; }
}
