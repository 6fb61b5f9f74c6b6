/*
 * Stores one member of the current season locally, keyed by MemberId, so each member has one row.
 * Name, email and other details appear in more than one form, such as MemberName and Name, or
 * MemberEmail and Email. FullName picks the first usable source among these name fields. Most
 * columns are nullable. CalendarSeasonId and the three "Member" strings, which start empty, are
 * not.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Text.Json;
using WelvaDor.Data.Interfaces;

namespace WelvaDor.Data.Models.Sqlite;

public class SqliteAllCurrentSeasonMember : ISyncableEntity
{
    [Key]
    [Column("MemberId")]
    public int MemberId { get; set; }

    [Column("MemberCode")]
    public string MemberCode { get; set; } = string.Empty;

    [Column("MemberName")]
    public string MemberName { get; set; } = string.Empty;

    [Column("MemberSurname")]
    public string MemberSurname { get; set; } = string.Empty;

    [Column("Name")]
    public string? Name { get; set; }

    [Column("Surname")]
    public string? Surname { get; set; }

    /// <summary>
    /// FullName is not stored and is recomputed on every read.
    /// </summary>
    [NotMapped]
    public string FullName
    {
        get
        {
            // Order of choice: a non-blank MemberFullname is returned as it is. Otherwise a
            // non-blank MemberName is joined with MemberSurname. Otherwise Name and Surname are
            // joined. Example: MemberFullname " " with MemberName "Lee" and MemberSurname "Ng"
            // gives "Lee Ng". With all three blank and Name "Kai", the result is "Kai".
            if (string.IsNullOrWhiteSpace(MemberFullname))
            {
                if (string.IsNullOrWhiteSpace(MemberName))
                    return $"{Name} {Surname}".Trim();
                return $"{MemberName} {MemberSurname}".Trim();
            }
            else
                return MemberFullname;
        }
    }
    /// <summary>
    /// MemberEmail is never null and starts empty, while Email is nullable. FullName uses neither,
    /// and nothing here keeps the two in step.
    /// </summary>
    [Column("MemberEmail")]
    public string MemberEmail { get; set; } = string.Empty;

    [Column("Email")]
    public string? Email { get; set; }

    [Column("Cellphone")]
    public string? Cellphone { get; set; }

    [Column("IdNumber")]
    public string? IdNumber { get; set; }

    /// <summary>
    /// IsActive is nullable, so an unknown state stays null rather than reading false.
    /// </summary>
    [Column("IsActive")]
    public bool? IsActive { get; set; }

    /// <summary>
    /// Gender and race are stored both as ids and as text, with no link kept between them.
    /// </summary>
    [Column("GenderId")]
    public int? GenderId { get; set; }

    [Column("Gender")]
    public string? Gender { get; set; }

    [Column("Race")]
    public string? Race { get; set; }

    [Column("RaceId")]
    public int? RaceId { get; set; }

    [Column("AssociationName")]
    public string? AssociationName { get; set; }

    [Column("AssociationMemberCode")]
    public string? AssociationMemberCode { get; set; }

    [Column("FederationName")]
    public string? FederationName { get; set; }

    [Column("AffiliateName")]
    public string? AffiliateName { get; set; }
    [Column("AffiliateDateJoined")]
    public DateTime? AffiliateDateJoined { get; set; }

    [Column("LeagueName")]
    public string? LeagueName { get; set; }

    [Column("LeagueDescription")]
    public string? LeagueDescription { get; set; }

    [Column("AssociationFederationAffiliateId")]
    public int? AssociationFederationAffiliateId { get; set; }

    [Column("MemberFullname")]
    public string? MemberFullname { get; set; }

    [Column("FederationMemberV1Id")]
    public int? FederationMemberV1Id { get; set; }

    [Column("AffiliateMemberV1Id")]
    public int? AffiliateMemberV1Id { get; set; }

    [Column("AssociationFederationId")]
    public int? AssociationFederationId { get; set; }

    /// <summary>
    /// CalendarSeasonId is a non-nullable int, so it reads 0 when not set.
    /// </summary>
    [Column("CalendarSeasonId")]
    public int CalendarSeasonId { get; set;}

    [Column("SyncRequired")]
    public bool? SyncRequired { get; set; }

    // Flag indicating whether this record has been synced/updated to SQL Server (new optional column)
    [Column("IsSyncToSqlServerSuccess")]
    public bool? IsSyncToSqlServerSuccess { get; set; }
}
