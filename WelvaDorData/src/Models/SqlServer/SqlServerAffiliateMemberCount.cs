using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

/// <summary>
/// Member total of one affiliate; the affiliate name may be null.
/// </summary>
public class SqlServerAffiliateMemberCount
{
    [JsonPropertyName("affiliate")] public string? Affiliate { get; set; }
    [JsonPropertyName("memberCount")] public int MemberCount { get; set; }
}
