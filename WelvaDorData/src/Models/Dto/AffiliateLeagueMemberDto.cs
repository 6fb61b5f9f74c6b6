/*
 * Carries one member's place in an affiliate league as JSON, each camelCase key pinned by an
 * attribute so renaming a property keeps the wire format. The ids and start date are non-nullable
 * and default to 0 or DateTime.MinValue when absent; the other fields are nullable, so a missing
 * key reads as null.
 */
using System;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.Dto
{
    public class AffiliateLeagueMemberDto
    {
        [JsonPropertyName("affiliateLeagueV1Id")]
        public int AffiliateLeagueV1Id { get; set; }
        [JsonPropertyName("affiliateMemberV1Id")]
        public int AffiliateMemberV1Id { get; set; }
        [JsonPropertyName("affiliateLeagueMemberDateFrom")]
        public DateTime AffiliateLeagueMemberDateFrom { get; set; }
        [JsonPropertyName("affiliateLeagueMemberDateTo")]
        public DateTime? AffiliateLeagueMemberDateTo { get; set; }
        [JsonPropertyName("calendarSeasonId")]
        public int? CalendarSeasonId { get; set; }
        [JsonPropertyName("isCaptain")]
        public bool? IsCaptain { get; set; }
        [JsonPropertyName("isViceCaptain")]
        public bool? IsViceCaptain { get; set; }
        [JsonPropertyName("playerNumber")]
        public string? PlayerNumber { get; set; }
        [JsonPropertyName("isActive")]
        public bool? IsActive { get; set; }
        [JsonPropertyName("affiliateLeagueMemberV1Id")]
        public int AffiliateLeagueMemberV1Id { get; set; }
    }
}
