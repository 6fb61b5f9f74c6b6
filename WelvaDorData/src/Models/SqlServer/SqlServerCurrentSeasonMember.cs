/*
 * Flattens one member with contact details, ID number, gender and race, the association,
 * federation, affiliate and league they belong to, the related membership ids and the season id.
 * Every value except MemberId is nullable or a string, so rows with missing joins still load.
 */
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer
{
    public class SqlServerCurrentSeasonMember
    {
        [JsonPropertyName("memberId")]
        public int MemberId { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("surname")]
        public string Surname { get; set; }

        [JsonPropertyName("email")]
        public string Email { get; set; }

        [JsonPropertyName("cellphone")]
        public string Cellphone { get; set; }

        [JsonPropertyName("idNumber")]
        public string IdNumber { get; set; }

        [JsonPropertyName("isActive")]
        public bool? IsActive { get; set; }

        /// <summary>
        /// Gender and race each come as a display string and a nullable id, so the text can be
        /// shown while filtering uses the id.
        /// </summary>
        [JsonPropertyName("gender")]
        public string Gender { get; set; }

        [JsonPropertyName("genderId")]
        public int? GenderId { get; set; }

        [JsonPropertyName("race")]
        public string Race { get; set; }

        [JsonPropertyName("raceId")]
        public int? RaceId { get; set; }

        [JsonPropertyName("associationName")]
        public string AssociationName { get; set; }

        [JsonPropertyName("associationMemberCode")]
        public string AssociationMemberCode { get; set; }

        [JsonPropertyName("federationName")]
        public string FederationName { get; set; }

        [JsonPropertyName("affiliateName")]
        public string AffiliateName { get; set; }

        [JsonPropertyName("associationFederationAffiliateId")]
        public int? AssociationFederationAffiliateId { get; set; }

        /// <summary>
        /// Nullable, so a member with no affiliate join date reads as null.
        /// </summary>
        [JsonPropertyName("affiliateDateJoined")]
        public DateTime? AffiliateDateJoined { get; set; }

        [JsonPropertyName("leagueName")]
        public string LeagueName { get; set; }

        [JsonPropertyName("leagueDescription")]
        public string LeagueDescription { get; set; }

        [JsonPropertyName("memberFullname")]
        public string MemberFullname { get; set; }

        [JsonPropertyName("federationMemberV1Id")]
        public int? FederationMemberV1Id { get; set; }

        [JsonPropertyName("affiliateMemberV1Id")]
        public int? AffiliateMemberV1Id { get; set; }
        
        [JsonPropertyName("memberCode")]
        public string MemberCode { get; set; }

        [JsonPropertyName("calendarSeasonId")]
        public int? CalendarSeasonId { get; set; }

        [JsonPropertyName("associationFederationId")]
        public int? AssociationFederationId { get; set; } = 0;
    }
}
