/*
 * One player entry on a fixture's team sheet, identified by fixture, side and the affiliate league
 * and member ids, with name copies, code, shirt number and role flags. Unlike the event rows,
 * SyncRequired has no default here, so a new instance starts with null.
 */
using WelvaDor.Data.Interfaces;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;
public class SqliteFixtureMember :  ISyncableEntity
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int FixtureMemberId { get; set; }

    public int FederationFixtureId { get; set; }

    public bool IsHomeTeam { get; set; }

    public int AffiliateLeagueV1Id { get; set; }

    public int AffiliateMemberV1Id { get; set; }

    public int? MemberId { get; set; }
    
    public int? CalendarSeasonId { get; set; }
    
    public string? Name { get; set; }

    public string? Surname { get; set; }

    public string? MemberFullname { get; set; }

    public string? MemberCode { get; set; }

    /// <summary>
    /// Stored as text, so "07" and "7" remain different values.
    /// </summary>
    public string? PlayerNumber { get; set; }

    public bool? IsCaptain { get; set; }

    public bool? IsViceCaptain { get; set; }

    public bool? IsGoalKeeper { get; set; }

    public bool? IsActive { get; set; }

    [Column("SyncRequired")]
    public bool? SyncRequired { get; set; }
    
    [Column("IsSyncToSqlServerSuccess")]
    public bool? IsSyncToSqlServerSuccess { get; set; }

    /// <summary>
    /// Named IsDeleted, while the fixture and official rows use IsDelete, so queries must use the
    /// name on this class.
    /// </summary>
    public bool? IsDeleted { get; set; }
}
