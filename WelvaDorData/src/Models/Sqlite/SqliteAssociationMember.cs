/*
 * Membership of one member in an association for one calendar season, with a validity window and
 * an active flag, keyed by the V1 membership id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;

/// <summary>
/// Flattened SQLite model for AssociationMember (AssociationMemberV1).
/// </summary>
public class SqliteAssociationMember
{
    [Key]
    public int AssociationMemberV1Id { get; set; }

    public int MemberId { get; set; }

    public string AssociationMemberCode { get; set; } = string.Empty;

    /// <summary>
    /// Both dates are non-nullable, so a value left unset reads as DateTime.MinValue rather than
    /// null.
    /// </summary>
    public DateTime AssociationMemberDateFrom { get; set; }
    public DateTime AssociationMemberDateTo { get; set; }
    public int AssociationId { get; set; }
    public int CalendarSeasonId { get; set; }
    /// <summary>
    /// Stored separately from the date range, so a row can be flagged inactive even inside its
    /// dates.
    /// </summary>
    public bool IsActive { get; set; }
}
