/*
 * Carries one card event given to a fixture lineup member, with its match time as a nullable
 * TimeSpan and a flag for whether it belongs to the home side.
 */
using System;

namespace WelvaDor.Data.Models.SqlServer;

public class SqlServerFixtureCardEventView
{
    public int FixtureCardEventId { get; set; }
    public int? AffiliateLeagueV1Id { get; set; }
    public int? AffiliateMemberV1Id { get; set; }
    public int? CalendarSeasonId { get; set; }
    public int FederationFixtureId { get; set; }
    public int FixtureMemberId { get; set; }
    public TimeSpan? CardTime { get; set; }
    public string PenaltyType { get; set; } = string.Empty;
    public int? PenaltyTypeId { get; set; }
    public bool IsHomeTeam { get; set; }
    public bool IsIncrement { get; set; }
    public int MemberId { get; set; }
    public string? Remark { get; set; }
    /// <summary>
    /// RecordedAt is a string that defaults to empty, not a DateTime, so it must be parsed before
    /// any time comparison.
    /// </summary>
    public string RecordedAt { get; set; } = string.Empty;
    public bool SyncRequired { get; set; }
}
