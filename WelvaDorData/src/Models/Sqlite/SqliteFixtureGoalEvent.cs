/*
 * Records one goal in a fixture against the scoring fixture member, with the side, goal type and
 * time. It has the same defaults as the card event: flagged for sync, action Add and a UTC
 * recording time.
 */
using WelvaDor.Data.Interfaces;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;

public class SqliteFixtureGoalEvent : ISyncableEntity
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int FixtureGoalEventId { get; set; }

    public int FederationFixtureId { get; set; }

    public int FixtureMemberId { get; set; }

    public string? MemberName { get; set; }

    public string? MemberSurname { get; set; }

    public string? MemberFullname { get; set; }

    /// <summary>
    /// Nullable here but required in the card event, so a goal can be stored without a member id.
    /// </summary>
    public int? MemberId { get; set; }

    public int? AffiliateLeagueV1Id { get; set; }

    public int? AffiliateMemberV1Id { get; set; }

    public int? CalendarSeasonId { get; set; }

    public bool IsHomeTeam { get; set; }

    /// <summary>
    /// Left at the bool default of false unless the writer sets it.
    /// </summary>
    public bool IsIncrement { get; set; }
    
    public int? GoalTypeId { get; set; }

    public string GoalType { get; set; } = "Goal";

    /// <summary>
    /// Elapsed time as a TimeSpan, null when not set.
    /// </summary>
    public TimeSpan? GoalTime { get; set; }

    public int? OfficialAwardedMemberId { get; set; }
    
    public string? Remark { get; set; }
    
    [Column("IsSyncToSqlServerSuccess")]
    public bool? IsSyncToSqlServerSuccess { get; set; }  

    [Column("SyncRequired")]
    public bool? SyncRequired { get; set; } = true;

    public DateTime RecordedAt { get; set; } = DateTime.UtcNow;

    public string Action { get; set; } = "Add";
}
