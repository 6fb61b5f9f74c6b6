/*
 * Records one card shown during a fixture, tied to the fixture and to the fixture member who
 * received it, with name copies, card colour, a text time and the officials involved. A new
 * instance starts flagged for sync, marked as Add and stamped with the current UTC time.
 */
using WelvaDor.Data.Interfaces;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;
public class SqliteFixtureCardEvent :  ISyncableEntity
{

    /// <summary>
    /// The database assigns this id on insert, so a new row can be created with it left at 0.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int FixtureCardEventId { get; set; }

    public int FederationFixtureId { get; set; }

    public int FixtureMemberId { get; set; }
    
    public int? CardOffenceId { get; set; }

    [Column("SyncRequired")]
    public bool? SyncRequired { get; set; } = true;
    
    public int MemberId { get; set; }

    public int? AffiliateLeagueV1Id { get; set; }

    public int? AffiliateMemberV1Id { get; set; }

    public int? CalendarSeasonId { get; set; }

    public bool IsHomeTeam { get; set; }
    
    /// <summary>
    /// Defaults to true here, whereas the goal and penalty events leave IsIncrement at false.
    /// </summary>
    public bool IsIncrement { get; set; } = true;  

    public int? PenaltyTypeId { get; set; }

    public string PenaltyType { get; set; } = "Penalty";

    /// <summary>
    /// Stored as a plain int; this class holds no mapping from numbers to colours.
    /// </summary>
    public int CardColour { get; set; }

    public string? MemberName { get; set; }

    public string? MemberSurname { get; set; }

    public string? MemberFullname { get; set; }

    /// <summary>
    /// Text rather than a TimeSpan as in the goal and penalty events, so its format is whatever the
    /// writer puts in.
    /// </summary>
    public string? CardTime { get; set; }

    public string? Description { get; set; }

    public string? Official { get; set; }

    public string? OfficialAwarded { get; set; }

    public int? AffiliateLeagueId_Home { get; set; }

    public int? AffiliateLeagueId_Away { get; set; }
    
    public string? Remark { get; set; }
    
    public DateTime? CreatedDateTime { get; set; }
    
    [Column("IsSyncToSqlServerSuccess")]
    public bool? IsSyncToSqlServerSuccess { get; set; }
    
    /// <summary>
    /// Evaluated per instance at construction, so it holds the object's UTC creation time unless it
    /// is set afterwards, for example when a stored row is loaded.
    /// </summary>
    public DateTime RecordedAt { get; set; } = DateTime.UtcNow;

    public string Action { get; set; } = "Add";
}
