/*
 * Holds one row linking a member to an affiliate league, flattened with the league name, the
 * season and the member's code, names, email and active flag. Each property maps to a camel-case
 * JSON name through System.Text.Json attributes. The [Key] attribute marks the link id as the
 * primary key for data-annotation-aware mappers. Most lookup columns are nullable, so a row still
 * loads when a joined value is missing.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer
{
    public class SqlServerAffiliateLeagueMember
    {
        [Key]
        [JsonPropertyName("affiliateLeagueMemberV1Id")]
        public int AffiliateLeagueMemberV1Id { get; set; }

        [JsonPropertyName("affiliateLeagueV1Id")]
        public int AffiliateLeagueV1Id { get; set; }

        [JsonPropertyName("affiliateMemberV1Id")]
        public int AffiliateMemberV1Id { get; set; }

        /// <summary>
        /// Both date bounds are nullable, so an open-ended or undated membership comes through as
        /// null rather than DateTime.MinValue.
        /// </summary>
        [JsonPropertyName("affiliateLeagueMemberDateFrom")]
        public DateTime? AffiliateLeagueMemberDateFrom { get; set; }

        [JsonPropertyName("affiliateLeagueMemberDateTo")]
        public DateTime? AffiliateLeagueMemberDateTo { get; set; }

        [JsonPropertyName("calendarSeasonId")]
        public int? CalendarSeasonId { get; set; }

        [JsonPropertyName("isCaptain")]
        public bool? IsCaptain { get; set; }

        [JsonPropertyName("isViceCaptain")]
        public bool? IsViceCaptain { get; set; }

        /// <summary>
        /// The string properties have no initializer, so each stays null until a value is bound.
        /// </summary>
        [JsonPropertyName("playerNumber")]
        public string PlayerNumber { get; set; }

        [JsonPropertyName("leagueId")]
        public int? LeagueId { get; set; }

        [JsonPropertyName("genderId")]
        public int? GenderId { get; set; }

        [JsonPropertyName("affiliateLeagueName")]
        public string AffiliateLeagueName { get; set; }

        [JsonPropertyName("memberId")]
        public int? MemberId { get; set; }

        [JsonPropertyName("memberCode")]
        public string MemberCode { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("surname")]
        public string Surname { get; set; }

        [JsonPropertyName("email")]
        public string Email { get; set; }

        [JsonPropertyName("isActive")]
        public bool? IsActive { get; set; }

        [JsonPropertyName("associationFederationAffiliateId")]
        public int? AssociationFederationAffiliateId { get; set; }
    }
}
