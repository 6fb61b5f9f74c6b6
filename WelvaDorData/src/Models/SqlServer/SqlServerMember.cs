/*
 * Holds a member's identity, contact details and classification, such as gender and race text,
 * with a read-only FullName built from the name parts.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

public class SqlServerMember
{
    [JsonPropertyName("memberId")] public int MemberId { get; set; }
    [JsonPropertyName("memberCode")] public string? MemberCode { get; set; }
    [JsonPropertyName("name")] public string? Name { get; set; }
    [JsonPropertyName("surname")] public string? Surname { get; set; }
    [JsonPropertyName("email")] public string? Email { get; set; }
    [JsonPropertyName("cellphone")] public string? Cellphone { get; set; }
    [JsonPropertyName("idNumber")] public string? IdNumber { get; set; }
    [JsonPropertyName("dateFrom")] public DateTime? DateFrom { get; set; }
    [JsonPropertyName("dateTo")] public DateTime? DateTo { get; set; }
    [JsonPropertyName("isActive")] public bool? IsActive { get; set; }
    [JsonPropertyName("genderId")] public int? GenderId { get; set; }
    [JsonPropertyName("genderText")] public string? GenderText { get; set; }
    [JsonPropertyName("dateUpsert")] public DateTime? DateUpsert { get; set; }
    [JsonPropertyName("raceId")] public int? RaceId { get; set; }
    [JsonPropertyName("raceText")] public string? RaceText { get; set; }
    [JsonPropertyName("isAdministrator")] public bool? IsAdministrator { get; set; }
    [JsonPropertyName("memberTypeId")] public int? MemberTypeId { get; set; }
    /// <summary>
    /// FullName has only a getter, so it is written to JSON but never set when reading, and it is
    /// rebuilt on each access as Name, a space, then Surname. A null part becomes empty: Name "Ann"
    /// with a null Surname gives "Ann " with a trailing space.
    /// </summary>
    [JsonPropertyName("fullName")] public string FullName { get { return Name + " " + Surname; } }
}
