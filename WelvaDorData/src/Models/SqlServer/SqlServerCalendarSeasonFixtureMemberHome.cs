using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer
{
    /// <summary>
    /// A home-side member row for a fixture, keyed by its fixture member id like the local home
    /// row, so each of a fixture's home members is a row of its own.
    /// </summary>
    public class SqlServerCalendarSeasonFixtureMemberHome
    {
        [JsonPropertyName("calendarSeasonFixtureId")]
        public int CalendarSeasonFixtureId { get; set; }

        [JsonPropertyName("homeAffiliateLeagueId")]
        public int HomeAffiliateLeagueId { get; set; }

        [JsonPropertyName("homeAssociationFederationAffiliateId")]
        public int HomeAssociationFederationAffiliateId { get; set; }

        [JsonPropertyName("homeMemberId")]
        public int HomeMemberId { get; set; }

        [Key]
        [JsonPropertyName("calendarSeasonFixtureMemberId")]
        public int CalendarSeasonFixtureMemberId { get; set; }

        /// <summary>
        /// Name fields default to empty so they are never null when absent from JSON.
        /// </summary>
        [JsonPropertyName("homeMemberCode")]
        public string HomeMemberCode { get; set; } = string.Empty;
        
        [JsonPropertyName("homeMemberName")]
        public string HomeMemberName { get; set; } = string.Empty;

        [JsonPropertyName("homeMemberSurname")]
        public string HomeMemberSurname { get; set; } = string.Empty;
    }
}
