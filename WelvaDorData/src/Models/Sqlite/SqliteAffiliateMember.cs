/*
 * Stores one affiliate with its description and logo id, plus the id and name of one linked
 * member. FullName is derived from the member's name and surname.
 */
using System.ComponentModel.DataAnnotations;

namespace WelvaDor.Data.Models.Sqlite;

public class SqliteAffiliateMember
{
    /// <summary>
    /// AssociationFederationAffiliateId is the key, so there is at most one row, and one linked
    /// member, per affiliate.
    /// </summary>
    [Key]
    public int AssociationFederationAffiliateId { get; set; }
    public int AssociationFederationId { get; set; }
    public int CalendarSeasonId { get; set; }
    public int LogoDocumentDetailsId { get; set; }
    public string AffiliateName { get; set; } = string.Empty;
    public string AffiliateDescription { get; set; } = string.Empty;
    public int MemberId { get; set; }
    public int AffiliateMemberV1Id { get; set; }
    public string MemberName { get; set; } = string.Empty;
    public string MemberSurname { get; set; } = string.Empty;
    /// <summary>
    /// Has a getter only, so EF Core's convention leaves it out of the mapping. For example, "Sam"
    /// and "" give "Sam".
    /// </summary>
    public string MemberFullname => $"{MemberName} {MemberSurname}".Trim();
}
