using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Text.Json;
using WelvaDor.Data.Interfaces;
namespace WelvaDor.Data.Models.Sqlite;

/// <summary>
/// Stores one affiliate league locally, keyed by AffiliateLeagueV1Id. It has league, gender,
/// affiliate and season ids, a date range, coach and manager details, and sync flags. It carries no
/// [Table] attribute, so EF Core chooses the table name by convention.
/// </summary>
public class SqliteAffiliateLeague : ISyncableEntity
{
    [Key]
    public int AffiliateLeagueV1Id { get; set; }
    public int LeagueId { get; set; }
    public int GenderId { get; set; }
    public int AssociationFederationAffiliateId { get; set; }
    /// <summary>
    /// The start date is required, but the end date is nullable, so a league with no end date is
    /// open-ended.
    /// </summary>
    public DateTime AffiliateLeagueDateFrom { get; set; }
    public DateTime? AffiliatLeagueDateTo { get; set; }
    public int CalendarSeasonId { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// Coach and manager appear both as name text here and as ids in CoachMemberId and
    /// ManagerMemberId. Nothing in this class keeps the two in step.
    /// </summary>
    public string? CoachFullname { get; set; }
    public string? ManagerFullname { get; set; }

    /// <summary>
    /// SyncRequired has no default, so it is null until set, unlike SqliteAffiliateAdmin where it
    /// starts false.
    /// </summary>
    [Column("SyncRequired")]
    public bool? SyncRequired { get; set; }

    // Flag indicating whether this record has been synced/updated to SQL Server (new optional column)
    [Column("IsSyncToSqlServerSuccess")]
    public bool? IsSyncToSqlServerSuccess { get; set; }
    /// <summary>
    /// ByMemberId is a required int, so it reads 0 when not set.
    /// </summary>
    public int ByMemberId { get; set; }
    public int? CoachMemberId { get; set; }
    public int? ManagerMemberId { get; set; }
    public string AffiliateLeagueName { get; set; } = string.Empty;
}
