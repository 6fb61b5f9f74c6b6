/*
 * Holds one fixture as a flat SQLite row: its season, date, the two competing affiliate leagues,
 * venue, officials, display names, and sign-off and walkover fields for each role. There are no
 * navigation properties, so related rows are linked only by integer ids. The names stored beside
 * those ids are separate strings that nothing here keeps in step with the ids. The three sync
 * columns are nullable booleans, so readers must treat null as a state of its own rather than as
 * false.
 */
using System;
using WelvaDor.Data.Interfaces;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;

public class SqliteFederationFixture : ISyncableEntity
{
    /// <summary>
    /// Unlike the event tables, this key carries no DatabaseGenerated attribute.
    /// </summary>
    [Key]
    public int FederationFixtureId { get; set; }

    public int CalendarSeasonId { get; set; }

    /// <summary>
    /// Non-nullable, so a fixture built without setting it holds DateTime.MinValue rather than
    /// null.
    /// </summary>
    public DateTime FixtureDateTime { get; set; }

    public int AssociationFederationId { get; set; }
    
    /// <summary>
    /// Both side ids are required ints, while the league and affiliate names below are optional
    /// strings; an unset side reads as 0, not null.
    /// </summary>
    public int AffiliateLeagueId_Away { get; set; }
    
    public int AffiliateLeagueId_Home { get; set; }

    /// <summary>
    /// Null means no venue or official is assigned, which is distinct from 0.
    /// </summary>
    public int? FederationVenueId { get; set; }

    public int? TechTableAssociationMemberId { get; set; }
    
    public int? TechTableMemberId { get; set; }
    
    public int? AwayUmpireAssociationMemberId { get; set; }
    
    public int? HomeUmpireAssociationMemberId { get; set; }
    
    public int? HomeUmpireAssociationMemberV1AssociationMemberV1Id { get; set; }

    public int? FixtureTypeId { get; set; }
    
    public int? HomeLeagueId { get; set; }

    public string? HomeLeagueName { get; set; }
    
    public int? AwayLeagueId { get; set; }

    public string? AwayLeagueName { get; set; }

    public string? HomeAffiliateName { get; set; }

    public string? AwayAffiliateName { get; set; }

    public int? HomeAssociationFederationAffiliateId { get; set; }

    public int? HomeCoachAssociationFederationAffiliateId { get; set; }

    public int? HomeManagerAffiliateMemberId { get; set; }

    public string? FederationName { get; set; }

    public string? Remarks { get; set; }
    
    public int? FederationFixtureLeagueId { get; set; }
    
    public string? FederationFixtureLeagueName { get; set; }
    
    public int? FederationFixtureGenderId { get; set; }
    
    /// <summary>
    /// Column attributes pin the stored names of the three sync flags; each is a bool?, so null,
    /// false and true are three different states when rows are filtered for sync.
    /// </summary>
    [Column("SyncRequired")]
    public bool? SyncRequired { get; set; }
    
    [Column("IsSyncToSqlServerSuccess")]
    public bool? IsSyncToSqlServerSuccess { get; set; }

    [Column("IsDelete")]
    public bool? IsDelete { get; set; }

    public int? FixtureStatusId { get; set; }
    
    public string? FixtureStatus { get; set; }

    public DateTime? CreatedDateTime { get; set; }

    public int? CreatedByMemberId { get; set; }

    public DateTime? LastChangeDateTime { get; set; }

    public int? GenderId { get; set; }

    // member & official ids
    public int? HomeMemberId { get; set; }

    public int? AwayMemberId { get; set; }

    /// <summary>
    /// These names are stored beside the member ids above, and nothing in the class derives one
    /// from the other, so each write must set both.
    /// </summary>
    public string? HomeUmpireFullname { get; set; }

    public string? AwayUmpireFullname { get; set; }

    public int? HomeUmpireMemberid { get; set; }

    public int? AwayUmpireMemberid { get; set; }

    // umpire signoff
    public bool HomeUmpireSignedOff { get; set; }

    /// <summary>
    /// The signed-off flag above is a plain bool that defaults to false, while its timestamp, name
    /// and remark are nullable; the same four-field shape repeats for the away umpire, both coaches
    /// and the tech table.
    /// </summary>
    public DateTime? HomeUmpireSignOffTimestamp { get; set; }

    public string? HomeUmpireSignOffName { get; set; }

    public string? HomeUmpireSignOffRemark { get; set; }

    public bool AwayUmpireSignedOff { get; set; }

    public DateTime? AwayUmpireSignOffTimestamp { get; set; }

    public string? AwayUmpireSignOffName { get; set; }

    public string? AwayUmpireSignOffRemark { get; set; }

    // coach/manager ids
    public int? HomeTeamCoachMemberId { get; set; }

    public int? HomeTeamManagerMemberId { get; set; }

    public int? AwayTeamCoachMemberId { get; set; }

    public int? AwayTeamManagerMemberId { get; set; }

    // coach signoff
    public bool HomeCoachSignedOff { get; set; }

    public DateTime? HomeCoachSignOffTimestamp { get; set; }

    public string? HomeCoachSignOffName { get; set; }

    public string? HomeCoachSignOffRemark { get; set; }

    public bool AwayCoachSignedOff { get; set; }

    public DateTime? AwayCoachSignOffTimestamp { get; set; }

    public string? AwayCoachSignOffName { get; set; }

    public string? AwayCoachSignOffRemark { get; set; }

    // techtable signoff
    public bool TechTableSignedOff { get; set; }

    public DateTime? TechTableSignOffTimestamp { get; set; }

    public string? TechTableSignOffName { get; set; }

    public string? TechTableSignOffRemark { get; set; }

    // walkover
    public bool IsWalkOver { get; set; }

    /// <summary>
    /// Nullable, so a fixture with IsWalkOver false can leave both winner fields null; nothing in
    /// this class ties the flag and the winner together.
    /// </summary>
    public int? WalkOverWinnerAffiliateLeagueId { get; set; }

    public string? WalkOverWinnerName { get; set; }
}
