/*
 * Fixture of a calendar season with its league, venue and official ids plus copied display names
 * for the away league, home league and venue.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;

/// <summary>
/// Declares no Key attribute, unlike the other fixture models.
/// </summary>
public class SqliteCurrentCalendarSeasonFixture
{
    [Column("calendarSeasonFixtureId")]
    public int CalendarSeasonFixtureId { get; set; }

    [Column("calendarSeasonId")]
    public int CalendarSeasonId { get; set; }

    /// <summary>
    /// Typed as a nullable DateTime here, whereas SqliteCalendarSeasonFixture stores the fixture
    /// time as a string.
    /// </summary>
    [Column("fixtureDateTime")]
    public DateTime? FixtureDateTime { get; set; }

    [Column("associationFederationId")]
    public int AssociationFederationId { get; set; }

    /// <summary>
    /// The column names end in _Away and _Home; both are nullable, so a fixture can lack either
    /// side.
    /// </summary>
    [Column("affiliateLeagueId_Away")]
    public int? AffiliateLeagueId_Away { get; set; }

    [Column("affiliateLeagueId_Home")]
    public int? AffiliateLeagueId_Home { get; set; }

    [Column("federationVenueId")]
    public int? FederationVenueId { get; set; }

    /// <summary>
    /// The official ids are nullable here, unlike the non-nullable ints in
    /// SqliteCalendarSeasonFixture.
    /// </summary>
    [Column("techTableAssociationMemberId")]
    public int? TechTableAssociationMemberId { get; set; }

    [Column("awayUmpireAssociationMemberId")]
    public int? AwayUmpireAssociationMemberId { get; set; }

    [Column("homeUmpireAssociationMemberId")]
    public int? HomeUmpireAssociationMemberId { get; set; }

    /// <summary>
    /// Separate column next to homeUmpireAssociationMemberId; the two are independent fields and
    /// can hold different values.
    /// </summary>
    [Column("homeUmpireAssociationMemberV1AssociationMemberV1Id")]
    public int? HomeUmpireAssociationMemberV1AssociationMemberV1Id { get; set; }

    [Column("fixtureTypeId")]
    public int? FixtureTypeId { get; set; }

    [Column("remarks")]
    public string? Remarks { get; set; }

    [Column("awayAffiliateLeagueName")]
    public string? AwayAffiliateLeagueName { get; set; }

    [Column("homeAffiliateLeagueName")]
    public string? HomeAffiliateLeagueName { get; set; }

    [Column("venueName")]
    public string? VenueName { get; set; }
}
