/*
 * Away-side fixture participant stored in CalendarSeasonFixtureMembersAway, carrying the member's
 * code and names so a lineup can be shown without another lookup.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;

[Table("CalendarSeasonFixtureMembersAway")]
public class SqliteCalendarSeasonFixtureMemberAway
{
    [Key]
    [Column("calendarSeasonFixtureMemberId")]
    public int CalendarSeasonFixtureMemberId { get; set; }

    [Column("calendarSeasonFixtureId")]
    public int CalendarSeasonFixtureId { get; set; }

    [Column("awayAffiliateLeagueId")]
    public int AwayAffiliateLeagueId { get; set; }

    /// <summary>
    /// Records which affiliate the away member belongs to alongside the league id.
    /// </summary>
    [Column("awayAssociationFederationAffiliateId")]
    public int AwayAssociationFederationAffiliateId { get; set; }

    [Column("awayMemberId")]
    public int AwayMemberId { get; set; }

    /// <summary>
    /// Only the code may be null; the name and surname default to empty strings.
    /// </summary>
    [Column("awayMemberCode")]
    public string? AwayMemberCode { get; set; }

    [Column("awayMemberName")]
    public string AwayMemberName { get; set; } = string.Empty;

    [Column("awayMemberSurname")]
    public string AwayMemberSurname { get; set; } = string.Empty;
}
