/*
 * Maps the MemberOtps table. Each row stores a hashed one-time pin for a member, plus the time it
 * was created and the time it was last changed.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

[Table("MemberOtps")]
public class SqlServerMemberOtp  
{
    [Key]
    [JsonPropertyName("memberOtpId")]
    public int SqlServerMemberOtpId { get; set; }

    [Required]
    [JsonPropertyName("memberId")]
    public int MemberId { get; set; }

    /// <summary>
    /// This is required, capped at 256 characters and starts as empty rather than null. It holds
    /// hash text, never the pin itself.
    /// </summary>
    [Required]
    [MaxLength(256)]
    [JsonPropertyName("hashedOtpPin")]
    public string HashedOtpPin { get; set; } = string.Empty;

    /// <summary>
    /// Set to the UTC time at which the object is built. ModifiedAt has no JSON name, so it
    /// serializes under its own property name.
    /// </summary>
    [JsonPropertyName("createdDateTime")]
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public DateTime? ModifiedAt { get; set; }
}
