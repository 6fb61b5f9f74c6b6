/*
 * Pairs a member's identity fields (code, name, surname, email) with one role's id and name for
 * JSON output. Every string starts as empty, so none is null unless a caller assigns null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

public class SqlServerMemberRoleView
{
    [Key]
    [JsonPropertyName("sqlServerMemberRoleId")]
    public int SqlServerMemberRoleId { get; set; }

    [JsonPropertyName("memberId")]
    public int MemberId { get; set; }

    /// <summary>
    /// RoleId is a string of up to 450 characters here.
    /// SqlServerSyncffiliateAdminMemberRolesToAspnetUserRole holds an int RoleId, so the two cannot
    /// be compared directly.
    /// </summary>
    [JsonPropertyName("roleId")]
    [MaxLength(450)]
    public string RoleId { get; set; } = string.Empty;

    /// <summary>
    /// Each MaxLength limit is checked only when validation runs. Going over it does not truncate
    /// the value.
    /// </summary>
    [MaxLength(100)]
    [JsonPropertyName("memberCode")]
    public string MemberCode { get; set; } = string.Empty;
    [MaxLength(100)]
    [JsonPropertyName("memberName")]
    public string MemberName { get; set; } = string.Empty;
    [MaxLength(100)]
    [JsonPropertyName("memberSurname")]
    public string MemberSurname { get; set; } = string.Empty;
    [MaxLength(256)]
    [JsonPropertyName("memberEmail")]
    public string MemberEmail { get; set; } = string.Empty;
    [MaxLength(256)]
    [JsonPropertyName("roleName")]
    public string RoleName { get; set; } = string.Empty;
}
