/*
 * Carries one affiliate membership of a member with the member's name, email and the affiliate's
 * name and description, keyed on MemberId rather than on the membership id.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer
{
    public class SqlServerAffiliateMember
    {
        [JsonPropertyName("memberId")]
        [Key]
        public int MemberId { get; set; }

        /// <summary>
        /// The JSON name is "affiliateMemberId" while the property is AffiliateMemberV1Id, so
        /// payloads must use the JSON name to bind.
        /// </summary>
        [JsonPropertyName("affiliateMemberId")]
        public int AffiliateMemberV1Id { get; set; }

        [JsonPropertyName("federationMemberV1Id")]
        public int FederationMemberV1Id { get; set; }

        [JsonPropertyName("associationFederationAffiliateId")]
        public int AssociationFederationAffiliateId { get; set; }

        [JsonPropertyName("calendarSeasonId")]
        public int CalendarSeasonId { get; set; }

        /// <summary>
        /// These dates are non-nullable, so a row without them holds DateTime.MinValue; IsActive is
        /// the only nullable value type in this class.
        /// </summary>
        [JsonPropertyName("affiliateMemberDateFrom")]
        public DateTime AffiliateMemberDateFrom { get; set; }

        [JsonPropertyName("affiliateMemberDateTo")]  
        public DateTime AffiliateMemberDateTo { get; set; }

        [JsonPropertyName("memberName")]
        public string MemberName { get; set; }

        [JsonPropertyName("memberSurname")]
        public string MemberSurname { get; set; }

        [JsonPropertyName("email")]
        public string Email { get; set; }

        [JsonPropertyName("isActive")]
        public bool? IsActive { get; set; }

        [JsonPropertyName("affiliateName")]
        public string AffiliateName { get; set; }

        [JsonPropertyName("affiliateDescription")]
        public string AffiliateDescription { get; set; }
    }
}
