/*
 * Describes a season fixture by ids: the season, association federation, both affiliate leagues,
 * venue, the three officials and a fixture type, plus remarks and the leagues' and venue's names.
 * Unlike the display fixture model, its time is a nullable DateTime and most ids are nullable, so
 * a fixture lacking these values still loads, with nulls.
 */
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer
{
    public class SqlServerCurrentCalendarSeasonFixture
    {
        [JsonPropertyName("calendarSeasonFixtureId")]
        public int CalendarSeasonFixtureId { get; set; }

        [JsonPropertyName("calendarSeasonId")]
        public int CalendarSeasonId { get; set; }

        [JsonPropertyName("fixtureDateTime")]
        public DateTime? FixtureDateTime { get; set; }

        [JsonPropertyName("associationFederationId")]
        public int AssociationFederationId { get; set; }

        /// <summary>
        /// The JSON names keep the underscore suffixes exactly, so payloads must use
        /// "affiliateLeagueId_Away" and "affiliateLeagueId_Home".
        /// </summary>
        [JsonPropertyName("affiliateLeagueId_Away")]
        public int? AffiliateLeagueId_Away { get; set; }

        [JsonPropertyName("affiliateLeagueId_Home")]
        public int? AffiliateLeagueId_Home { get; set; }

        [JsonPropertyName("federationVenueId")]
        public int? FederationVenueId { get; set; }

        [JsonPropertyName("techTableAssociationMemberId")]
        public int? TechTableAssociationMemberId { get; set; }

        [JsonPropertyName("awayUmpireAssociationMemberId")]
        public int? AwayUmpireAssociationMemberId { get; set; }

        [JsonPropertyName("homeUmpireAssociationMemberId")]
        public int? HomeUmpireAssociationMemberId { get; set; }

        /// <summary>
        /// Held alongside HomeUmpireAssociationMemberId as a separate nullable id; nothing in this
        /// class ties the two values together.
        /// </summary>
        [JsonPropertyName("homeUmpireAssociationMemberV1AssociationMemberV1Id")]
        public int? HomeUmpireAssociationMemberV1AssociationMemberV1Id { get; set; }

        [JsonPropertyName("fixtureTypeId")]
        public int? FixtureTypeId { get; set; }

        [JsonPropertyName("remarks")]
        public string Remarks   { get; set; }
        
        [JsonPropertyName("awayAffiliateLeagueName")]
        public string AwayAffiliateLeagueName { get; set; }

        [JsonPropertyName("homeAffiliateLeagueName")]
        public string HomeAffiliateLeagueName { get; set; }

        [JsonPropertyName("venueName")]
        public string VenueName { get; set; }
    }
}
