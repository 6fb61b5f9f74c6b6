using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Text.Json;
using WelvaDor.Data.Interfaces;
namespace WelvaDor.Data.Models.Sqlite;
/// <summary>
/// Stores one player's place in an affiliate league, keyed by AffiliateLeagueMemberV1Id. It holds
/// league, affiliate and member ids, dates, captaincy, player number, name and contact text, coach
/// and manager ids, and sync flags. Each property names its column explicitly, so renaming a
/// property does not change the mapped column. FullName is the only derived property. It is not
/// stored and is rebuilt from Name and Surname on every read.
/// </summary>
public class SqliteAffiliateLeagueMember : ISyncableEntity
{
    [Key]
    [Column("AffiliateLeagueMemberV1Id")]
    public int AffiliateLeagueMemberV1Id { get; set; }

    [Column("AffiliateLeagueV1Id")]
    public int AffiliateLeagueV1Id { get; set; }

    [Column("AssociationFederationAffiliateId")]
    public int AssociationFederationAffiliateId { get; set; }

    [Column("AffiliateMemberV1Id")]
    public int AffiliateMemberV1Id { get; set; }

    /// <summary>
    /// Both dates are nullable, so a membership with no start or no end can be stored.
    /// </summary>
    [Column("AffiliateLeagueMemberDateFrom")]
    public DateTime? AffiliateLeagueMemberDateFrom { get; set; }

    [Column("AffiliateLeagueMemberDateTo")]
    public DateTime? AffiliateLeagueMemberDateTo { get; set; }

    [Column("CalendarSeasonId")]
    public int? CalendarSeasonId { get; set; }

    /// <summary>
    /// These columns are named in lower camel case ("isCaptain", "isViceCaptain"), unlike the rest.
    /// The database column must match that spelling. Both flags start false.
    /// </summary>
    [Column("isCaptain")]
    public bool IsCaptain { get; set; } = false;

    [Column("isViceCaptain")]
    public bool IsViceCaptain { get; set; } = false;

    /// <summary>
    /// The player number is text, so values such as "07" keep their leading zero.
    /// </summary>
    [Column("PlayerNumber")]
    public string? PlayerNumber { get; set; }

    [Column("LeagueId")]
    public int? LeagueId { get; set; }

    [Column("GenderId")]
    public int? GenderId { get; set; }

    [Column("AffiliateLeagueName")]
    public string? AffiliateLeagueName { get; set; }

    [Column("MemberId")]
    public int? MemberId { get; set; }

    [Column("MemberCode")]
    public string? MemberCode { get; set; }

    [Column("Name")]
    public string? Name { get; set; }

    [Column("Surname")]
    public string? Surname { get; set; }

    /// <summary>
    /// MemberFullname is stored as given and is separate from FullName below.
    /// </summary>
    [Column("MemberFullname")]
    public string? MemberFullname { get; set; }

    /// <summary>
    /// FullName joins Name and Surname and trims the result. For example, "Ana" and null give
    /// "Ana", and two nulls give "". It never reads MemberFullname.
    /// </summary>
    [NotMapped]
    public string FullName => $"{Name} {Surname}".Trim();

    [Column("Email")]
    public string? Email { get; set; }

    /// <summary>
    /// IsActive starts false, so a new row counts as inactive until it is set.
    /// </summary>
    [Column("IsActive")]
    public bool IsActive { get; set; } = false;

    /// <summary>
    /// Both sync flags are nullable with no default, so they are null until set.
    /// </summary>
    [Column("SyncRequired")]
    public bool? SyncRequired { get; set; }

    // Flag indicating whether this record has been synced/updated to SQL Server (new optional column)
    [Column("IsSyncToSqlServerSuccess")]
    public bool? IsSyncToSqlServerSuccess { get; set; }

    /// <summary>
    /// Coach and manager ids are nullable here and may be left unset.
    /// </summary>
    [Column("CoachMemberId")]
    public int? CoachMemberId { get; set; }

    [Column("ManagerMemberId")]
    public int? ManagerMemberId { get; set; }
}
