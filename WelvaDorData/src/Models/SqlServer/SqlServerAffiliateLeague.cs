/*
 * Describes one affiliate's entry in a league for a calendar season, serialized with fixed JSON
 * keys and keyed on AffiliateLeagueV1Id for a data store.
 */
using System;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace WelvaDor.Data.Models.SqlServer
{
    public class SqlServerAffiliateLeague
    {
        [JsonPropertyName("affiliateLeagueV1Id")]
        [Key]
        public int AffiliateLeagueV1Id { get; set; }

        [JsonPropertyName("leagueId")]
        public int LeagueId { get; set; }

        [JsonPropertyName("genderId")]
        public int GenderId { get; set; }

        [JsonPropertyName("associationFederationAffiliateId")]
        public int AssociationFederationAffiliateId { get; set; }

        [JsonPropertyName("affiliateLeagueDateFrom")]
        public DateTime AffiliateLeagueDateFrom { get; set; }

        /// <summary>
        /// Incoming JSON must use this key exactly as spelled here for the value to bind; the end
        /// date, coach and manager are the only nullable values on the entry.
        /// </summary>
        [JsonPropertyName("affiliatLeagueDateTo")]
        public DateTime? AffiliatLeagueDateTo { get; set; }

        [JsonPropertyName("calendarSeasonId")]
        public int CalendarSeasonId { get; set; }

        [JsonPropertyName("isActive")]
        public bool IsActive { get; set; }

        [JsonPropertyName("byMemberId")]
        public int ByMemberId { get; set; }

        [JsonPropertyName("coachMemberId")]
        public int? CoachMemberId { get; set; }

        [JsonPropertyName("managerMemberId")]
        public int? ManagerMemberId { get; set; }

        /// <summary>
        /// Starts as an empty string, so an object built in code, or read from JSON that lacks the
        /// key, has a name that is not null.
        /// </summary>
        [JsonPropertyName("affiliateLeagueName")]
        public string AffiliateLeagueName { get; set; } = string.Empty;
    }
}
