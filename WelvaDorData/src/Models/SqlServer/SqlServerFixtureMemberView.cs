/*
 * Each lineup entry is keyed by FixtureMemberId, the same id that the goal, card, penalty and
 * penalty shot event views carry. Event rows can therefore be joined back to a lineup entry and
 * its player details.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

/// <summary>
/// Represents a view of a member associated with a federation fixture (match lineup).
/// Contains information about which team the member belongs to and their player details.
/// </summary>
public class SqlServerFixtureMemberView
{
	/// <summary>
	/// Key is written fully qualified because this file imports only the Schema namespace of
	/// DataAnnotations.
	/// </summary>
	[System.ComponentModel.DataAnnotations.Key]
	[JsonPropertyName("fixtureMemberId")] public int FixtureMemberId { get; set; }
	[JsonPropertyName("federationFixtureId")] public int FederationFixtureId { get; set; }
	[JsonPropertyName("isHomeTeam")] public bool IsHomeTeam { get; set; }
	[JsonPropertyName("affiliateLeagueV1Id")] public int AffiliateLeagueV1Id { get; set; }
	[JsonPropertyName("affiliateMemberV1Id")] public int AffiliateMemberV1Id { get; set; }
	/// <summary>
	/// AffiliateLeagueMemberV1Id and MemberId may be null, while the affiliate league and affiliate
	/// member ids above are non-nullable.
	/// </summary>
	[JsonPropertyName("affiliateLeagueMemberV1Id")] public int? AffiliateLeagueMemberV1Id { get; set; }
	[JsonPropertyName("memberId")] public int? MemberId { get; set; }
	[JsonPropertyName("calendarSeasonId")] public int? CalendarSeasonId { get; set; }
	[JsonPropertyName("memberName")] public string? MemberName { get; set; }
	[JsonPropertyName("memberSurname")] public string? MemberSurname { get; set; }
	[JsonPropertyName("memberFullname")] public string? MemberFullname { get; set; }
	[JsonPropertyName("memberCode")] public string? MemberCode { get; set; }
	[JsonPropertyName("isCaptain")] public bool? IsCaptain { get; set; }
	[JsonPropertyName("isViceCaptain")] public bool? IsViceCaptain { get; set; }
	[JsonPropertyName("isGoalKeeper")] public bool? IsGoalKeeper { get; set; }
	/// <summary>
	/// PlayerNumber is a string, so it compares and sorts as text; for example, "10" sorts before
	/// "9".
	/// </summary>
	[JsonPropertyName("playerNumber")] public string? PlayerNumber { get; set; }
}
