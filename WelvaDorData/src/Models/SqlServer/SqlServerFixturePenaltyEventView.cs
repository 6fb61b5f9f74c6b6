/*
 * Holds a penalty event for a fixture lineup member. Unlike the card event view, its league,
 * member, season, type ids and time are strings, so they must be parsed before numeric or time
 * comparison.
 */
namespace WelvaDor.Data.Models.SqlServer;

public class SqlServerFixturePenaltyEventView
{
    public int FixturePenaltyEventId { get; set; }
    public string? AffiliateLeagueV1Id { get; set; }
    public string? AffiliateMemberV1Id { get; set; }
    public string? CalendarSeasonId { get; set; }
    public int FederationFixtureId { get; set; }
    public int FixtureMemberId { get; set; }
    public string? PenaltyTime { get; set; }
    public string PenaltyType { get; set; } = string.Empty;
    public string? PenaltyTypeId { get; set; }
    public bool IsHomeTeam { get; set; }
    public bool IsIncrement { get; set; }
    public string? MemberId { get; set; }
    public string? Remark { get; set; }
    /// <summary>
    /// RecordedAt and PenaltyType default to empty strings rather than null.
    /// </summary>
    public string RecordedAt { get; set; } = string.Empty;
    public bool SyncRequired { get; set; }
}
