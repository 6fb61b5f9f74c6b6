/*
 * Represents one penalty shot in a fixture, taken by a lineup member. It holds the player's member
 * id, the team side, the match time and when the row was created.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

/// <summary>
/// Entity model for FixturePenaltyShotEventView.
/// </summary>
public class SqlServerFixturePenaltyShotEventView
{
    [Key]
	[JsonPropertyName("fixturePenaltyShotEventId")] public int FixturePenaltyShotEventId { get; set; }
	[JsonPropertyName("federationFixtureId")] public int FederationFixtureId { get; set; }
	/// <summary>
	/// Unlike on the goal event view, both member ids are non-nullable here, so every penalty shot
	/// row names a player.
	/// </summary>
	[JsonPropertyName("fixtureMemberId")] public int FixtureMemberId { get; set; }
	[JsonPropertyName("memberId")] public int MemberId { get; set; }
	[JsonPropertyName("affiliateLeagueV1Id")] public int? AffiliateLeagueV1Id { get; set; }
	[JsonPropertyName("isHomeTeam")] public bool? IsHomeTeam { get; set; }
	[JsonPropertyName("penaltyShotTime")]
	[JsonConverter(typeof(NullableTimeSpanJsonConverter))]
	public TimeSpan? PenaltyShotTime { get; set; }
	[JsonPropertyName("createdDateTime")] public DateTime? CreatedDateTime { get; set; }
}
