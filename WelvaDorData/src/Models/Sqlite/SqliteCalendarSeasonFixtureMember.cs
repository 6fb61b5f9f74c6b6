/*
 * Link between a fixture, an affiliate league and a member, with camelCase column names.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;

/// <summary>
/// No Table attribute, so the table name comes from conventions, unlike the home and away variants.
/// </summary>
public class SqliteCalendarSeasonFixtureMember
{
    [Key]
    [Column("calendarSeasonFixtureMemberId")]
    public int CalendarSeasonFixtureMemberId { get; set; }

    [Column("calendarSeasonFixtureId")]
    public int CalendarSeasonFixtureId { get; set; }

    [Column("affiliateLeagueId")]
    public int AffiliateLeagueId { get; set; }

    [Column("memberId")]
    public int MemberId { get; set; }
}
