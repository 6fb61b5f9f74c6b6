/*
 * Presents one season fixture flattened with its venue, both sides' affiliate and league names and
 * descriptions, and the association members set as tech table and umpires. The ids are
 * non-nullable ints, so a missing id reads as 0.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer
{
    public class SqlServerCalendarSeasonFixture
    {
        [JsonPropertyName("calendarSeasonFixtureId")]
        public int CalendarSeasonFixtureId { get; set; }

        [JsonPropertyName("calendarSeasonDescription")]
        public string   CalendarSeasonDescription { get; set; }

        [JsonPropertyName("calendarSeasonCurrent")]
        public bool     CalendarSeasonCurrent { get; set; }

        [JsonPropertyName("calendarSeasonCcyy")]
        public int      CalendarSeasonCcyy { get; set; }

        [JsonPropertyName("federationVenueId")]
        public int      FederationVenueId { get; set; }

        /// <summary>
        /// Only ids are held for the tech table and both umpires, with no names beside them in this
        /// row.
        /// </summary>
        [JsonPropertyName("techTableAssociationMemberId")]
        public int      TechTableAssociationMemberId { get; set; }

        [JsonPropertyName("awayUmpireAssociationMemberId")]
        public int      AwayUmpireAssociationMemberId { get; set; }

        [JsonPropertyName("homeUmpireAssociationMemberId")]
        public int      HomeUmpireAssociationMemberId { get; set; }

        [JsonPropertyName("federationVenueName")]
        public string   FederationVenueName { get; set; }

        [JsonPropertyName("venueActive")]
        public bool?    VenueActive { get; set; }

        [JsonPropertyName("awayAffiliateLeagueV1Id")]
        public int      AwayAffiliateLeagueV1Id { get; set; }

        [JsonPropertyName("awayAffiliateName")]
        public string   AwayAffiliateName { get; set; }

        [JsonPropertyName("awayAffiliateLeagueName")]
        public string   AwayAffiliateLeagueName { get; set; }

        [JsonPropertyName("awayAffiliateLeagueDescription")]
        public string   AwayAffiliateLeagueDescription { get; set; }

        /// <summary>
        /// Only the home side carries an association federation affiliate id; the away side has no
        /// matching property.
        /// </summary>
        [JsonPropertyName("homeAssociationFederationAffiliateId")]
        public int      HomeAssociationFederationAffiliateId { get; set; }

        [JsonPropertyName("homeAffiliateLeagueV1Id")]
        public int      HomeAffiliateLeagueV1Id { get; set; }

        [JsonPropertyName("homeAffiliateName")]
        public string   HomeAffiliateName { get; set; }

        [JsonPropertyName("homeAffiliateLeagueName")]
        public string   HomeAffiliateLeagueName { get; set; }

        [JsonPropertyName("homeAffiliateLeagueDescription")]
        public string   HomeAffiliateLeagueDescription { get; set; }

        /// <summary>
        /// Kept as a string, not a DateTime, so the time passes through in the source's format and
        /// must be parsed before any date arithmetic or ordering by time.
        /// </summary>
        [JsonPropertyName("fixtureDateTime")]
        public string   FixtureDateTime { get; set; }

        /// <summary>
        /// Starts as an empty string, so it is not null when the source omits it.
        /// </summary>
        [JsonPropertyName("calendarSeasonName")]
        public string   CalendarSeasonName { get; set; } = string.Empty;
    }
}
