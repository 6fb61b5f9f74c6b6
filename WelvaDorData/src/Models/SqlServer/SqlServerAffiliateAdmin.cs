/*
 * Carries one affiliate admin record exchanged as JSON, binding each property to a fixed
 * camel-case key; every value is nullable, so an absent key simply leaves null.
 */
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer
{
    public class SqlServerAffiliateAdmin
    {
        /// <summary>
        /// When AffiliateAdminId is null the key is left out of serialized output instead of being
        /// written as null, so a record can be sent without an identifier; every other null
        /// property is still written.
        /// </summary>
        [JsonPropertyName("affiliateAdminId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? AffiliateAdminId { get; set; }

        [JsonPropertyName("associationFederationAffiliateId")]
        public int? AssociationFederationAffiliateId { get; set; }

        [JsonPropertyName("affiliateMemberV1Id")]
        public int? AffiliateMemberV1Id { get; set; }

        [JsonPropertyName("calendarSeasonId")]
        public int? CalendarSeasonId { get; set; }

        [JsonPropertyName("adminAffiliateName")]
        public string? AdminAffiliateName { get; set; }

        [JsonPropertyName("memberId")]
        public int? MemberId { get; set; }

        [JsonPropertyName("memberCode")]
        public string? MemberCode { get; set; }

        [JsonPropertyName("memberName")]
        public string? MemberName { get; set; }

        [JsonPropertyName("memberSurname")]
        public string? MemberSurname { get; set; }

        [JsonPropertyName("memberEmail")]
        public string? MemberEmail { get; set; }

        [JsonPropertyName("isMemberActive")]
        public bool? IsMemberActive { get; set; }

        [JsonPropertyName("memberFullname")]
        public string? MemberFullname { get; set; }
    }
}
