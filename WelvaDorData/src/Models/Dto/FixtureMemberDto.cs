/*
 * One player's line on a fixture team sheet: the side, league team and member links, display
 * names, shirt number and role flags. The role and state flags are nullable bools, so an absent
 * value stays distinct from false.
 */
namespace WelvaDor.Data.Models.Dto
{
    public class FixtureMemberDto
    {
        public int FederationFixtureId { get; set; }
        public int FixtureMemberId { get; set; }
        public bool IsHomeTeam { get; set; }
        public int AffiliateLeagueV1Id { get; set; }
        public int AffiliateMemberV1Id { get; set; }
        public int? AffiliateLeagueMemberV1Id { get; set; }
        public int? CalendarSeasonId { get; set; }
        public int? MemberId { get; set; }
        public string? MemberName { get; set; }
        public string? MemberSurname { get; set; }
        public string? MemberFullname { get; set; }
        public string? PlayerNumber { get; set; }
        public bool? IsCaptain { get; set; }
        public bool? IsViceCaptain { get; set; }
        public bool? IsGoalKeeper { get; set; }
        public bool? IsActive { get; set; }
        public bool? IsDeleted { get; set; }
    }
}
