using System;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.SqlServer;

/// <summary>
/// Entity model for FixturePenaltyStrokeEvent table.
/// Represents a penalty stroke event during a hockey match.
/// </summary>
[Table("FixturePenaltyStrokeEvent")]
public class SqlServerFixturePenaltyStrokeEvent
{
	/// <summary>
	/// Gets or sets the identifier of the penalty stroke event (primary key).
	/// </summary>
	[Key]
	public int FixturePenaltyStrokeEventId { get; set; }

	/// <summary>
	/// Gets or sets the identifier of the federation fixture.
	/// </summary>
	public int FederationFixtureId { get; set; }

	/// <summary>
	/// Gets or sets the identifier of the calendar season.
	/// </summary>
	public int CalendarSeasonId { get; set; }

	/// <summary>
	/// Gets or sets the identifier of the affiliated league version 1.
	/// </summary>
	public int AffiliateLeagueV1Id { get; set; }

	/// <summary>
	/// Gets or sets the identifier of the home team affiliated league.
	/// </summary>
	public int AffiliateLeagueId_Home { get; set; }

	/// <summary>
	/// Gets or sets the identifier of the away affiliated league.
	/// </summary>
	public int AffiliateLeagueId_Away { get; set; }

	/// <summary>
	/// Gets or sets whether this penalty is for the home team (true) or away team (false).
	/// </summary>
	public bool IsHomeTeam { get; set; }

	/// <summary>
	/// Gets or sets the time of the penalty stroke.
	/// </summary>
	public TimeSpan PenaltyStrokeTime { get; set; }

	/// <summary>
	/// Gets or sets the date and time when the penalty stroke was created.
	/// </summary>
	public DateTime CreatedDateTime { get; set; }

	/// <summary>
	/// Gets or sets the identifier of the member.
	/// </summary>
	public int? MemberId { get; set; }

	/// <summary>
	/// Gets or sets the full name of the member.
	/// </summary>
	public string? MemberFullname { get; set; }

	/// <summary>
	/// Gets or sets who awarded the penalty.
	/// </summary>
	public string? OfficialAwarded { get; set; }

	/// <summary>
	/// Gets or sets additional remarks.
	/// </summary>
	public string? Remark { get; set; }

    /// <summary>
    /// Gets or sets the action.
    /// </summary>
    public string? Action { get; set; }
}
