/*
 * Flattened view of one fixture: its stored ids plus display names joined in for leagues,
 * affiliates, status and umpires, then the sign-off state of five parties and the walk-over
 * result. Home and away umpire, home and away coach, and the tech table each get the same four
 * fields: a plain bool flag and a nullable timestamp, name and remark.
 */
namespace WelvaDor.Data.Models.Dto;

public class FederationFixtureDto
{
    public int FederationFixtureId { get; set; }
    public int CalendarSeasonId { get; set; }
    public DateTime FixtureDateTime { get; set; }
    public int AssociationFederationId { get; set; }
    /// <summary>
    /// The two league-team ids are plain ints, so an unset side reads as 0; HomeLeagueId and
    /// AwayLeagueId below are separate nullable values.
    /// </summary>
    public int AffiliateLeagueId_Home { get; set; }
    public int AffiliateLeagueId_Away { get; set; }
    public int? FederationVenueId { get; set; }
    public int? HomeLeagueId { get; set; }
    public string? HomeLeagueName { get; set; }
    public int? AwayLeagueId { get; set; }
    public string? AwayLeagueName { get; set; }
    public string? HomeAffiliateName { get; set; }
    public string? AwayAffiliateName { get; set; }
    public int? FederationFixtureLeagueId { get; set; }
    public string? FederationFixtureLeagueName { get; set; }
    public string? Remarks { get; set; }
    public int? GenderId { get; set; }
    public int? FixtureStatusId { get; set; }
    public string? FixtureStatus { get; set; }
    public int? TechTableAssociationMemberId { get; set; }
    public int? TechTableMemberId { get; set; }
    /// <summary>
    /// Umpires and the tech table are identified both by association-member id and by member id,
    /// and both pairs are carried.
    /// </summary>
    public int? HomeUmpireAssociationMemberId { get; set; }
    public int? AwayUmpireAssociationMemberId { get; set; }
    public int? HomeUmpireMemberId { get; set; }
    public int? AwayUmpireMemberId { get; set; }
    public string? HomeUmpireFullname { get; set; }
    public string? AwayUmpireFullname { get; set; }
    public int? HomeTeamCoachMemberId { get; set; }
    public int? HomeTeamManagerMemberId { get; set; }
    public int? AwayTeamCoachMemberId { get; set; }
    public int? AwayTeamManagerMemberId { get; set; }
    /// <summary>
    /// A sign-off flag defaults to false while its timestamp, name and remark stay null until set.
    /// </summary>
    public bool HomeUmpireSignedOff { get; set; }
    public DateTime? HomeUmpireSignOffTimestamp { get; set; }
    public string? HomeUmpireSignOffName { get; set; }
    public string? HomeUmpireSignOffRemark { get; set; }
    public bool AwayUmpireSignedOff { get; set; }
    public DateTime? AwayUmpireSignOffTimestamp { get; set; }
    public string? AwayUmpireSignOffName { get; set; }
    public string? AwayUmpireSignOffRemark { get; set; }
    public bool HomeCoachSignedOff { get; set; }
    public DateTime? HomeCoachSignOffTimestamp { get; set; }
    public string? HomeCoachSignOffName { get; set; }
    public string? HomeCoachSignOffRemark { get; set; }
    public bool AwayCoachSignedOff { get; set; }
    public DateTime? AwayCoachSignOffTimestamp { get; set; }
    public string? AwayCoachSignOffName { get; set; }
    public string? AwayCoachSignOffRemark { get; set; }
    public bool TechTableSignedOff { get; set; }
    public DateTime? TechTableSignOffTimestamp { get; set; }
    public string? TechTableSignOffName { get; set; }
    public string? TechTableSignOffRemark { get; set; }
    public bool IsWalkOver { get; set; }
    /// <summary>
    /// The winner id and name are nullable, and nothing here ties them to IsWalkOver.
    /// </summary>
    public int? WalkOverWinnerAffiliateLeagueId { get; set; }
    public string? WalkOverWinnerName { get; set; }
}
