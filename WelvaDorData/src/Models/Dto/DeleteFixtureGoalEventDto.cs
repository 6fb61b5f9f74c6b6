/*
 * Identifies one recorded goal event by fixture, fixture member, league, goal type, goal time and
 * recording time; goal time starts at zero.
 */
using System;

namespace WelvaDor.Data.Models.Dto
{
    public class DeleteFixtureGoalEventDto
    {
        public int FederationFixtureId { get; set; }
        public int FixtureMemberId { get; set; }
        public int AffiliateLeagueV1Id { get; set; }
        public int GoalTypeId { get; set; }
        public TimeSpan GoalTime { get; set; } = TimeSpan.Zero;
        public DateTime RecordedAt { get; set; }
    }
}
