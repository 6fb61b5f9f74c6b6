/*
 * Logs a penalty corner awarded to one side of a fixture with no player attached. It keeps the
 * side as a nullable flag, both affiliate league ids and an optional time, and a new row starts
 * flagged for sync.
 */
using WelvaDor.Data.Interfaces;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;

public class SqliteFixturePenaltyCornerEvent : ISyncableEntity
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int FixturePenaltyCornerEventId { get; set; }

    public int FederationFixtureId { get; set; }

    public int CalendarSeasonId { get; set; }

    public int? AffiliateLeagueV1Id { get; set; }

    /// <summary>
    /// Nullable, unlike IsHomeTeam in the goal and card events, so a row can leave the side unset.
    /// </summary>
    public bool? IsHomeTeam { get; set; }

    public TimeSpan? PenaltyCornerTime { get; set; }

    public DateTime? CreatedDateTime { get; set; }
    
    public int? AffiliateLeagueId_Away { get; set; }
    
    public int? AffiliateLeagueId_Home { get; set; }
    
    [Column("SyncRequired")]
    public bool? SyncRequired { get; set; } = true;

    [Column("IsSyncToSqlServerSuccess")]
    public bool? IsSyncToSqlServerSuccess { get; set; }
}
