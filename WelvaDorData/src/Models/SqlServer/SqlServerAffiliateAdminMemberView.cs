/*
 * Receives one row of the affiliate admin and member view from JSON: the admin's code, names and
 * email alongside the member's code, names, active flag and affiliate details for a calendar
 * season. Its property names line up one for one with SqliteAffiliateAdminMember, which holds the
 * same columns locally.
 */
using System.Text.Json.Serialization;


namespace WelvaDor.Data.Models.SqlServer
{
    public class SqlServerAffiliateAdminMemberView
    {
        /// <summary>
        /// Numeric and boolean properties are non-nullable, so a missing key yields 0 or false,
        /// while an explicit JSON null for one of them makes System.Text.Json deserialization fail.
        /// </summary>
        [JsonPropertyName("affiliateAdminId")]
        public int AffiliateAdminId { get; set; }

        [JsonPropertyName("affiliateAdminMemberIsActive")]
        public bool AffiliateAdminMemberIsActive { get; set; }

        /// <summary>
        /// Non-nullable strings start as default!, so a key missing from the JSON leaves them null
        /// despite the declared type; only AffiliateAdminEmail is declared nullable.
        /// </summary>
        [JsonPropertyName("affiliateAdminMemberMemberCode")]
        public string AffiliateAdminMemberMemberCode { get; set; } = default!;

        [JsonPropertyName("affiliateAdminMemberMemberName")]
        public string AffiliateAdminMemberMemberName { get; set; } = default!;

        [JsonPropertyName("affiliateAdminMemberSurname")]
        public string AffiliateAdminMemberSurname { get; set; } = default!;

        [JsonPropertyName("affiliateAdminMemberMemberId")]
        public int AffiliateAdminMemberMemberId { get; set; }

        [JsonPropertyName("affiliateAdminMemberAssociationFederationAffiliateId")]
        public int AffiliateAdminMemberAssociationFederationAffiliateId { get; set; }

        [JsonPropertyName("affiliateAdminMemberAffiliateName")]
        public string AffiliateAdminMemberAffiliateName { get; set; } = default!;

        [JsonPropertyName("affiliateAdminMemberAffiliateDescription")]
        public string AffiliateAdminMemberAffiliateDescription { get; set; } = default!;

        [JsonPropertyName("affiliateAdminMemberFederationAffiliateId")]
        public int AffiliateAdminMemberFederationAffiliateId { get; set; }

        [JsonPropertyName("calendarSeasonId")]
        public int CalendarSeasonId { get; set; }

        [JsonPropertyName("affiliateAdminMemberId")]
        public int AffiliateAdminMemberId { get; set; }

        [JsonPropertyName("affiliateAdminCode")]
        public string AffiliateAdminCode { get; set; } = default!;

        [JsonPropertyName("affiliateAdminName")]
        public string AffiliateAdminName { get; set; } = default!;

        [JsonPropertyName("affiliateAdminSurname")]
        public string AffiliateAdminSurname { get; set; } = default!;

        [JsonPropertyName("affiliateAdminEmail")]
        public string? AffiliateAdminEmail { get; set; }
    }
}
