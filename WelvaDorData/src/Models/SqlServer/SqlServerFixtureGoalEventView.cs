/*
 * Represents one goal in a fixture. It holds the scorer's member and affiliate details, the goal
 * type id and text, the match time and the official who awarded it, and it shares the fixture and
 * lineup ids with the other event views.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

/// <summary>
/// Entity model for FixtureGoalEventView. may contain data of no players for the goal events
/// is a stroke on the fixture is not for a player
/// </summary>
public class SqlServerFixtureGoalEventView
{
    [Key]
	[JsonPropertyName("fixtureGoalEventId")] public int FixtureGoalEventId { get; set; }
	[JsonPropertyName("federationFixtureId")] public int FederationFixtureId { get; set; }
	/// <summary>
	/// These ids and the member name fields can be null. Check them before joining to the lineup
	/// view, where FixtureMemberId is a non-null key.
	/// </summary>
	[JsonPropertyName("fixtureMemberId")] public int? FixtureMemberId { get; set; }
	[JsonPropertyName("memberId")] public int? MemberId { get; set; }
	[JsonPropertyName("memberCode")] public string? MemberCode { get; set; }
	[JsonPropertyName("memberName")] public string? MemberName { get; set; }
	[JsonPropertyName("memberSurname")] public string? MemberSurname { get; set; }
	[JsonPropertyName("memberFullname")] public string? MemberFullname { get; set; }
	[JsonPropertyName("memberEmail")] public string? MemberEmail { get; set; }
	[JsonPropertyName("affiliateMemberV1Id")] public int? AffiliateMemberV1Id { get; set; }
	[JsonPropertyName("affiliateLeagueV1Id")] public int? AffiliateLeagueV1Id { get; set; }
	[JsonPropertyName("calendarSeasonId")] public int? CalendarSeasonId { get; set; }
	/// <summary>
	/// IsHomeTeam is nullable here, unlike on the lineup view, so a goal row may carry no team
	/// side.
	/// </summary>
	[JsonPropertyName("isHomeTeam")] public bool? IsHomeTeam { get; set; }
	[JsonPropertyName("isIncrement")] public bool IsIncrement { get; set; }
	[JsonPropertyName("goalTypeId")] public int? GoalTypeId { get; set; }
	[JsonPropertyName("goalType")] public string? GoalType { get; set; }
	/// <summary>
	/// NullableTimeSpanJsonConverter reads and writes the match time in JSON. The time may be null.
	/// </summary>
	[JsonPropertyName("goalTime")]
	[JsonConverter(typeof(NullableTimeSpanJsonConverter))]
	public TimeSpan? GoalTime { get; set; }
	[JsonPropertyName("officialAwardedMemberId")] public int? OfficialAwardedMemberId { get; set; }
	[JsonPropertyName("remark")] public string? Remark { get; set; }
	[JsonPropertyName("createdDateTime")] public DateTime? CreatedDateTime { get; set; }
}
