using System.ComponentModel.DataAnnotations;

namespace WelvaDor.Data.Models.Sqlite;

/// <summary>
/// A federation of an association, stored in the AssociationFederations table.
/// </summary>
public class SqliteAssociationFederation
{
    [Key]
    public int AssociationFederationId { get; set; }
    public int AssociationId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}
