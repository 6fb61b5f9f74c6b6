/*
 * Flattened row in the CalendarSeasonAffiliateMembers table linking a member to an affiliate
 * within a calendar season, with the season name, affiliate text and member contact details copied
 * in.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;

[Table("CalendarSeasonAffiliateMembers")]
public class SqliteCalendarSeasonAffiliateMember
{
    /// <summary>
    /// Every column name here is camelCase while the properties are PascalCase, so each Column
    /// attribute must stay in step with the table's schema.
    /// </summary>
    [Key]
    [Column("calendarSeasonAffiliateMemberId")]
    public int CalendarSeasonAffiliateMemberId { get; set; }

    [Column("calendarSeasonId")]
    public int CalendarSeasonId { get; set; }

    [Column("calendarSeasonName")]
    public string? CalendarSeasonName { get; set; }

    [Column("affiliateName")]
    public string? AffiliateName { get; set; }

    [Column("affiliateDescription")]
    public string? AffiliateDescription { get; set; }

    /// <summary>
    /// All links except the season id are nullable, so a row can name a season and affiliate
    /// without every membership level filled in.
    /// </summary>
    [Column("associationFederationAffiliateId")]
    public int? AssociationFederationAffiliateId { get; set; }

    /// <summary>
    /// These three ids point at the affiliate, federation and association membership records for
    /// the same member.
    /// </summary>
    [Column("affiliateMemberV1Id")]
    public int? AffiliateMemberV1Id { get; set; }

    [Column("federationMemberV1Id")]
    public int? FederationMemberV1Id { get; set; }

    [Column("associationMemberV1Id")]
    public int? AssociationMemberV1Id { get; set; }

    /// <summary>
    /// Nullable here, so member name, code and contact fields may all be absent together.
    /// </summary>
    [Column("memberId")]
    public int? MemberId { get; set; }

    [Column("memberCode")]
    public string? MemberCode { get; set; }

    [Column("memberName")]
    public string? MemberName { get; set; }

    [Column("memberSurname")]
    public string? MemberSurname { get; set; }

    [Column("cellphone")]
    public string? Cellphone { get; set; }

    [Column("idNumber")]
    public string? IdNumber { get; set; }

    /// <summary>
    /// The gender is held only as an id; no text label is stored in this row.
    /// </summary>
    [Column("genderId")]
    public int? GenderId { get; set; }
}
