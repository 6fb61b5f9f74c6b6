/*
 * Records a penalty corner awarded in a fixture, with its match time, the side it went to and both
 * teams' affiliate league ids, but no player fields.
 */
using System;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

public class SqlServerFixturePenaltyCornerEventView
{
	/// <summary>
	/// Key is written fully qualified because System.ComponentModel.DataAnnotations is not imported
	/// here.
	/// </summary>
	[System.ComponentModel.DataAnnotations.Key]
	[JsonPropertyName("fixturePenaltyCornerEventId")] public int FixturePenaltyCornerEventId { get; set; }
	[JsonPropertyName("federationFixtureId")] public int FederationFixtureId { get; set; }
	[JsonPropertyName("calendarSeasonId")] public int CalendarSeasonId { get; set; }
	[JsonPropertyName("affiliateLeagueV1Id")]
	public int? AffiliateLeagueV1Id { get; set; }
	[JsonPropertyName("isHomeTeam")] public bool? IsHomeTeam { get; set; }
    	/// <summary>
    	/// NullableTimeSpanJsonConverter reads and writes this nullable match time in JSON.
    	/// </summary>
    	[JsonPropertyName("penaltyCornerTime")]
        [JsonConverter(typeof(NullableTimeSpanJsonConverter))]
        public TimeSpan? PenaltyCornerTime { get; set; }
	[JsonPropertyName("createdDateTime")] public DateTime? CreatedDateTime { get; set; }
	[JsonPropertyName("affiliateLeagueId_Away")]
	public int? AffiliateLeagueId_Away { get; set; }
	[JsonPropertyName("affiliateLeagueId_Home")]
	public int? AffiliateLeagueId_Home { get; set; }
}
