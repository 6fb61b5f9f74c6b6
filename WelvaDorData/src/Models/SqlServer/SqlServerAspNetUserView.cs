using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

/// <summary>
/// Keyless view of an ASP.NET Identity user joined to its member.
/// </summary>
public class SqlServerAspNetUserView
{
    /// <summary>
    /// The JSON names are camelCase and must match what the API sends. Renaming a property keeps
    /// its wire name.
    /// </summary>
    [JsonPropertyName("userId")] public string UserId { get; set; } = string.Empty;
    /// <summary>
    /// MemberId and the member fields are nullable, so readers must allow a user whose member
    /// values are absent.
    /// </summary>
    [JsonPropertyName("memberId")] public int? MemberId { get; set; }
    [JsonPropertyName("memberCode")] public string? MemberCode { get; set; }
    [JsonPropertyName("memberName")] public string? MemberName { get; set; }
    [JsonPropertyName("memberSurname")] public string? MemberSurname { get; set; }
    [JsonPropertyName("userName")] public string? UserName { get; set; }
    [JsonPropertyName("memberEmail")] public string? MemberEmail { get; set; }
}
