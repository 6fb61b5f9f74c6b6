/*
 * One affiliate row that also carries copies of its parent federation's and association's names
 * and descriptions, so a single read gives all three levels.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;

/// <summary>
/// Flattened SQLite model for AssociationFederationAffiliate + AssociationFederation + Association.
/// </summary>
[Table("SqliteAssociationFederationAffiliates")]
public class SqliteAssociationFederationAffiliate
{
    [Key]
    public int AssociationFederationAffiliateId { get; set; }

    /// <summary>
    /// Non-nullable, so every affiliate row points at a federation, while the association link
    /// below may be absent.
    /// </summary>
    public int AssociationFederationId { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// Optional link to a logo document; null means no logo is attached.
    /// </summary>
    public int? LogoDocumentDetailsId { get; set; }

    // From AssociationFederation
    public string? FederationName { get; set; }
    public string? FederationDescription { get; set; }
    /// <summary>
    /// Nullable, so the association name and description fields may also be empty for this row.
    /// </summary>
    public int? AssociationId { get; set; }

    // From Association
    public string? AssociationName { get; set; }
    public string? AssociationDescription { get; set; }
}
