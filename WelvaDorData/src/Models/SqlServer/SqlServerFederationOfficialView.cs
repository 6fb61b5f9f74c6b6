/*
 * Describes a federation official for one calendar season, joined with the member's name and
 * email, plus flags for the roles the official can fill: umpire or technical table.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

public class SqlServerFederationOfficialView
{
    [Key]
    [JsonPropertyName("federationOfficialId")] public int FederationOfficialId { get; set; }
    [JsonPropertyName("associationFederationId")] public int AssociationFederationId { get; set; }
    /// <summary>
    /// Unlike AssociationFederationId and CalendarSeasonId, this is nullable, so a row may carry no
    /// federation member link.
    /// </summary>
    [JsonPropertyName("federationMemberV1Id")] public int? FederationMemberV1Id { get; set; }
    [JsonPropertyName("calendarSeasonId")] public int CalendarSeasonId { get; set; }
    [JsonPropertyName("officialTypeId")] public int? OfficialTypeId { get; set; }
    [JsonPropertyName("lastChangeDateTime")] public DateTime? LastChangeDateTime { get; set; }
    [JsonPropertyName("memberEmail")] public string? MemberEmail { get; set; }
    [JsonPropertyName("memberName")] public string? MemberName { get; set; }
    [JsonPropertyName("memberSurname")] public string? MemberSurname { get; set; }
    [JsonPropertyName("memberFullname")] public string? MemberFullname { get; set; }
    /// <summary>
    /// The role flags are nullable bools, so a missing value reads as null rather than false;
    /// filters should compare with true.
    /// </summary>
    [JsonPropertyName("isUmpire")] public bool? IsUmpire { get; set; }
    [JsonPropertyName("isTechTable")] public bool? IsTechTable { get; set; }
    [JsonPropertyName("memberId")] public int? MemberId { get; set; }
}
