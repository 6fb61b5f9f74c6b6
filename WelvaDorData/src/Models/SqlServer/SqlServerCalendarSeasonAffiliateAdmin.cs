/*
 * Lists a member who acts as admin for an affiliate in a season, keyed on the admin id and
 * flattened with the member's code, names, email, active flag and full name.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer
{
    public class SqlServerCalendarSeasonAffiliateAdmin
    {
        [Key]
        [JsonPropertyName("affiliateAdminId")]
        public int AffiliateAdminId { get; set; }

        /// <summary>
        /// Bound from the JSON name "affiliateMemberId", not from the property name.
        /// </summary>
        [JsonPropertyName("affiliateMemberId")]
        public int AffiliateMemberV1Id { get; set; }

        [JsonPropertyName("associationFederationAffiliateId")]
        public int? AssociationFederationAffiliateId { get; set; }

        [JsonPropertyName("calendarSeasonId")]
        public int? CalendarSeasonId { get; set; }

        [JsonPropertyName("adminAffiliateName")]
        public string AdminAffiliateName { get; set; }

        [JsonPropertyName("memberId")]
        public int? MemberId { get; set; }

        [JsonPropertyName("memberCode")]
        public string MemberCode { get; set; }

        [JsonPropertyName("memberName")]
        public string MemberName { get; set; }

        [JsonPropertyName("memberSurname")]
        public string MemberSurname { get; set; }

        /// <summary>
        /// The JSON name is spelled "memberemail" in lower case; System.Text.Json matches names
        /// case-sensitively by default, so a payload using "memberEmail" binds only if the
        /// serializer options ignore case.
        /// </summary>
        [JsonPropertyName("memberemail")]
        public string MemberEmail { get; set; }

        [JsonPropertyName("isMemberActive")]
        public bool? IsMemberActive { get; set; }

        [JsonPropertyName("memberFullname")]
        public string MemberFullname { get; set; }
    }
}
