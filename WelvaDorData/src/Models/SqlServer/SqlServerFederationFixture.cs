using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

/// <summary>
/// Entity model for FederationFixtureV1 table.
/// Represents a hockey match with all aspects including timing and team information.
/// </summary>
public class SqlServerFederationFixture
{
    /// <summary>
    /// Gets or sets the identifier of the federation fixture (primary key).
    /// </summary>
    [Key]
    [JsonPropertyName("federationFixtureId")]
    public int FederationFixtureId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the calendar season.
    /// </summary>
    [JsonPropertyName("calendarSeasonId")]
    public int CalendarSeasonId { get; set; }

    /// <summary>
    /// Gets or sets the date and time of the fixture.
    /// </summary>
    [JsonPropertyName("fixtureDateTime")]
    public DateTime FixtureDateTime { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the association federation.
    /// </summary>
    [JsonPropertyName("associationFederationId")]
    public int AssociationFederationId { get; set; } = 0;

    /// <summary>
    /// Gets or sets the identifier of the Away team's affiliate league.
    /// </summary>
    [JsonPropertyName("affiliateLeagueId_Away")]
    public int AffiliateLeagueId_Away { get; set; } = 0;

    /// <summary>
    /// Gets or sets the identifier of the Home team's affiliate league.
    /// </summary>
    [JsonPropertyName("affiliateLeagueId_Home")]
    public int AffiliateLeagueId_Home { get; set; } = 0;

    /// <summary>
    /// Gets or sets the identifier of the federation venue.
    /// </summary>
    [JsonPropertyName("federationVenueId")]
    public int? FederationVenueId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the Technical Table association member.
    /// </summary>
    [JsonPropertyName("techTableAssociationMemberId")]
    public int? TechTableAssociationMemberId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the Tech table member.
    /// </summary>
    [JsonPropertyName("techTableMemberId")]
    public int? TechTableMemberId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the Away umpire association member.
    /// </summary>
    [JsonPropertyName("awayUmpireAssociationMemberId")]
    public int? AwayUmpireAssociationMemberId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the Home umpire association member.
    /// </summary>
    [JsonPropertyName("homeUmpireAssociationMemberId")]
    public int? HomeUmpireAssociationMemberId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the Home umpire association member v1.
    /// </summary>
    [JsonPropertyName("homeUmpireAssociationMemberV1AssociationMemberV1Id")]
    public int? HomeUmpireAssociationMemberV1AssociationMemberV1Id { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the fixture type.
    /// </summary>
    [JsonPropertyName("fixtureTypeId")]
    public int? FixtureTypeId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the Home league.
    /// </summary>
    [JsonPropertyName("homeLeagueId")]
    public int? HomeLeagueId { get; set; }

    /// <summary>
    /// Gets or sets the name of the Home league.
    /// </summary>
    [JsonPropertyName("homeLeagueName")]
    public string? HomeLeagueName { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the Away league.
    /// </summary>
    [JsonPropertyName("awayLeagueId")]
    public int? AwayLeagueId { get; set; }

    /// <summary>
    /// Gets or sets the name of the Away league.
    /// </summary>
    [JsonPropertyName("awayLeagueName")]
    public string? AwayLeagueName { get; set; }

    /// <summary>
    /// Gets or sets the name of the Home affiliate.
    /// </summary>
    [JsonPropertyName("homeAffiliateName")]
    public string? HomeAffiliateName { get; set; }

    /// <summary>
    /// Gets or sets the federation name of the Home affiliate.
    /// </summary>
    [JsonPropertyName("homeAffiliateFederationName")]
    public string? HomeAffiliateFederationName { get; set; }

    /// <summary>
    /// Gets or sets the name of the Away affiliate.
    /// </summary>
    [JsonPropertyName("awayAffiliateName")]
    public string? AwayAffiliateName { get; set; }

    /// <summary>
    /// Gets or sets the federation name of the Away affiliate.
    /// </summary>
    [JsonPropertyName("awayAffiliateFederationName")]
    public string? AwayAffiliateFederationName { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the Home association federation affiliate.
    /// </summary>
    [JsonPropertyName("homeAssociationFederationAffiliateId")]
    public int? HomeAssociationFederationAffiliateId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the Home coach association federation affiliate.
    /// </summary>
    [JsonPropertyName("homeCoachAssociationFederationAffiliateId")]
    public int? HomeCoachAssociationFederationAffiliateId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the Home manager affiliate member.
    /// </summary>
    [JsonPropertyName("homeManagerAffiliateMemberId")]
    public int? HomeManagerAffiliateMemberId { get; set; }

    /// <summary>
    /// Gets or sets the name of the federation.
    /// </summary>
    [JsonPropertyName("federationName")]
    public string? FederationName { get; set; }

    /// <summary>
    /// Gets or sets remarks about the fixture.
    /// </summary>
    [JsonPropertyName("remarks")]
    public string? Remarks { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the federation fixture league.
    /// </summary>
    [JsonPropertyName("federationFixtureLeagueId")]
    public int? FederationFixtureLeagueId { get; set; }

    /// <summary>
    /// Gets or sets the name of the federation fixture league.
    /// </summary>
    [JsonPropertyName("federationFixtureLeagueName")]
    public string? FederationFixtureLeagueName { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the federation fixture gender.
    /// </summary>
    [JsonPropertyName("federationFixtureGenderId")]
    public int? FederationFixtureGenderId { get; set; } = null;

    /// <summary>
    /// Gets or sets the identifier of the fixture status.
    /// </summary>
    [JsonPropertyName("fixtureStatusId")]
    public int? FixtureStatusId { get; set; }

    /// <summary>
    /// Gets or sets the status of the fixture.
    /// </summary>
    [JsonPropertyName("fixtureStatus")]
    public string? FixtureStatus { get; set; }

    /// <summary>
    /// Gets or sets the date and time when the fixture was created.
    /// </summary>
    [JsonPropertyName("createdDateTime")]
    public DateTime? CreatedDateTime { get; set; }

    /// <summary>
    /// Gets or sets the date and time of the last change.
    /// </summary>
    [JsonPropertyName("lastChangeDateTime")]
    public DateTime? LastChangeDateTime { get; set; }

    /// <summary>
    /// Gets or sets the gender identifier.
    /// </summary>
    [JsonPropertyName("genderId")]
    public int? GenderId { get; set; } = null;

    /// <summary>
    /// Gets or sets the identifier of the home member.
    /// </summary>
    [JsonPropertyName("homeMemberId")]
    public int? HomeMemberId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the away member.
    /// </summary>
    [JsonPropertyName("awayMemberId")]
    public int? AwayMemberId { get; set; }

    /// <summary>
    /// Gets or sets the full name of the home umpire.
    /// </summary>
    [JsonPropertyName("homeUmpireFullname")]
    public string? HomeUmpireFullname { get; set; }

    /// <summary>
    /// Gets or sets the full name of the away umpire.
    /// </summary>
    [JsonPropertyName("awayUmpireFullname")]
    public string? AwayUmpireFullname { get; set; }

    /// <summary>
    /// Gets or sets the member identifier of the home umpire.
    /// </summary>
    [JsonPropertyName("homeUmpireMemberid")]
    public int? HomeUmpireMemberid { get; set; }

    /// <summary>
    /// Gets or sets the member identifier of the away umpire.
    /// </summary>
    [JsonPropertyName("awayUmpireMemberid")]
    public int? AwayUmpireMemberid { get; set; }

    /// <summary>
    /// Gets or sets the member identifier of the home team coach.
    /// </summary>
    [JsonPropertyName("homeTeamCoachMemberId")]
    public int? HomeTeamCoachMemberId { get; set; }

    /// <summary>
    /// Gets or sets the member identifier of the home team manager.
    /// </summary>
    [JsonPropertyName("homeTeamManagerMemberId")]
    public int? HomeTeamManagerMemberId { get; set; }

    /// <summary>
    /// Gets or sets the member identifier of the away team coach.
    /// </summary>
    [JsonPropertyName("awayTeamCoachMemberId")]
    public int? AwayTeamCoachMemberId { get; set; }

    /// <summary>
    /// Gets or sets the member identifier of the away team manager.
    /// </summary>
    [JsonPropertyName("awayTeamManagerMemberId")]
    public int? AwayTeamManagerMemberId { get; set; }
}
