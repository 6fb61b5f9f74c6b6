using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;

/// <summary>
/// The affiliate admins of a calendar season, as downloaded from the server.
/// </summary>
[Table("SqliteCalendarSeasonAffiliateAdmins")]
public class SqliteCalendarSeasonAffiliateAdmin
{
    /// <summary>
    /// AffiliateAdminId is the only key, so two admins with the same id cannot both be stored.
    /// </summary>
    [Key]
    public int AffiliateAdminId { get; set; }
    public int AssociationFederationAffiliateId { get; set; }
    public int AffiliateMemberV1Id { get; set; }
    public int CalendarSeasonId { get; set; }
    public string AdminAffiliateName { get; set; } = string.Empty;
    public int MemberId { get; set; }
    public string MemberCode { get; set; } = string.Empty;
    public string MemberName { get; set; } = string.Empty;
    public string MemberSurname { get; set; } = string.Empty;
    public string MemberEmail { get; set; } = string.Empty;
    /// <summary>
    /// MemberFullname is stored as received. Nothing here builds it from MemberName and
    /// MemberSurname.
    /// </summary>
    public string MemberFullname { get; set; } = string.Empty;
    /// <summary>
    /// Timestamp makes RowVersion a concurrency token: an update or delete fails when the stored
    /// value differs.
    /// </summary>
    [Timestamp]
    public byte[] RowVersion { get; set; } = [];
}
