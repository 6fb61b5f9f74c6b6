/*
 * Records a penalty against a fixture member, linked to a card offence, with the side, penalty
 * type, time and awarding official. New instances start flagged for sync and carry a UTC recording
 * time.
 */
using WelvaDor.Data.Interfaces;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;

public class SqliteFixturePenaltyEvent : ISyncableEntity
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int FixturePenaltyEventId { get; set; }

    public int FederationFixtureId { get; set; }

    public int FixtureMemberId { get; set; }

    /// <summary>
    /// A required int here, while the card event keeps CardOffenceId nullable; an unset value reads
    /// as 0.
    /// </summary>
    public int CardOffenceId { get; set; }

    public int? MemberId { get; set; }

    public int? AffiliateLeagueV1Id { get; set; }

    public int? AffiliateMemberV1Id { get; set; }

    public int? CalendarSeasonId { get; set; }

    public bool IsHomeTeam { get; set; }

    public bool IsIncrement { get; set; }

    public int? PenaltyTypeId { get; set; }

    /// <summary>
    /// The label defaults to "Penalty" even while PenaltyTypeId is still null.
    /// </summary>
    public string PenaltyType { get; set; } = "Penalty";

    public TimeSpan? PenaltyTime { get; set; }

    public string? OfficialAwarded { get; set; }

    public string? Remark { get; set; }
    
    [Column("IsSyncToSqlServerSuccess")]
    public bool? IsSyncToSqlServerSuccess { get; set; }
    
    public DateTime RecordedAt { get; set; } = DateTime.UtcNow;

    [Column("SyncRequired")]
    public bool? SyncRequired { get; set; } = true;
}
