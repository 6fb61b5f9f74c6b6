/*
 * Home-side fixture participant stored in CalendarSeasonFixtureMembersHome, matching the away
 * model field for field with home-prefixed columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;

[Table("CalendarSeasonFixtureMembersHome")]
public class SqliteCalendarSeasonFixtureMemberHome
{
    [Key]
    [Column("calendarSeasonFixtureMemberId")]
    public int CalendarSeasonFixtureMemberId { get; set; }

    [Column("calendarSeasonFixtureId")]
    public int CalendarSeasonFixtureId { get; set; }

    [Column("homeAffiliateLeagueId")]
    public int HomeAffiliateLeagueId { get; set; }

    /// <summary>
    /// Records which affiliate the home member belongs to alongside the league id.
    /// </summary>
    [Column("homeAssociationFederationAffiliateId")]
    public int HomeAssociationFederationAffiliateId { get; set; }

    [Column("homeMemberId")]
    public int HomeMemberId { get; set; }

    /// <summary>
    /// Only the code may be null; the name and surname default to empty strings.
    /// </summary>
    [Column("homeMemberCode")]
    public string? HomeMemberCode { get; set; }

    [Column("homeMemberName")]
    public string HomeMemberName { get; set; } = string.Empty;

    [Column("homeMemberSurname")]
    public string HomeMemberSurname { get; set; } = string.Empty;
}
