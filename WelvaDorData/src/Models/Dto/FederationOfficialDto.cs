/*
 * JSON shape for one official's appointment within a federation and season, with camelCase keys
 * pinned by attributes. Every property is nullable, so a payload missing any key still
 * deserializes and leaves that value null. IsUmpire and IsTechTable are separate flags and may
 * both be set.
 */
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.Dto;

public class FederationOfficialDto
{
    [JsonPropertyName("federationOfficialId")]
    public int? FederationOfficialId { get; set; }

    [JsonPropertyName("associationFederationId")]
    public int? AssociationFederationId { get; set; }

    [JsonPropertyName("federationMemberV1Id")]
    public int? FederationMemberV1Id { get; set; }

    [JsonPropertyName("memberId")]
    public int? MemberId { get; set; }

    [JsonPropertyName("calendarSeasonId")]
    public int? CalendarSeasonId { get; set; }

    [JsonPropertyName("officialTypeId")]
    public int? OfficialTypeId { get; set; }

    [JsonPropertyName("isUmpire")]
    public bool? IsUmpire { get; set; }

    [JsonPropertyName("isTechTable")]
    public bool? IsTechTable { get; set; }
}
