/*
 * Flattens a member's place in a season: the season and affiliate names, the affiliate, federation
 * and association membership ids, and the member's code, names, cellphone, ID number and gender.
 * No property carries a [Key] attribute, so nothing here marks a primary key.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer
{
    public class SqlServerCalendarSeasonAffiliateMember
    {
        [JsonPropertyName("calendarSeasonId")]
        public int CalendarSeasonId{ get; set; }

        [JsonPropertyName("calendarSeasonName")]
        public string CalendarSeasonName { get; set; }

        [JsonPropertyName("affiliateName")]
        public string AffiliateName { get; set; }

        [JsonPropertyName("affiliateDescription")]
        public string AffiliateDescription { get; set; }

        [JsonPropertyName("associationFederationAffiliateId")]
        public int? AssociationFederationAffiliateId { get; set; }

        /// <summary>
        /// All three membership ids are nullable, so a member can appear with some levels unset,
        /// such as an affiliate membership id with no federation one.
        /// </summary>
        [JsonPropertyName("affiliateMemberV1Id")]
        public int? AffiliateMemberV1Id { get; set; }

        [JsonPropertyName("federationMemberV1Id")]
        public int? FederationMemberV1Id { get; set; }

        [JsonPropertyName("associationMemberV1Id")]
        public int? AssociationMemberV1Id { get; set; }

        [JsonPropertyName("memberId")]
        public int? MemberId { get; set; }

        [JsonPropertyName("memberCode")]
        public string MemberCode { get; set; }    
        
        [JsonPropertyName("memberName")]
        public string MemberName { get; set; }

        [JsonPropertyName("memberSurname")]
        public string MemberSurname { get; set; }

        [JsonPropertyName("cellphone")]
        public string Cellphone { get; set; }
        
        /// <summary>
        /// Held as a string, so leading zeros and any formatting in the ID number survive.
        /// </summary>
        [JsonPropertyName("idNumber")]
        public string IdNumber { get; set; }

        [JsonPropertyName("genderId")]
        public int? GenderId { get; set; }
    }
}
