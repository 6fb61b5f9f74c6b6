/*
 * Carries three ids, member, fixture and league, that together identify one fixture member.
 */
namespace WelvaDor.Data.Models.Dto
{
    public class DeleteFixtureMemberDto
    {
        public int AffiliateMemberV1Id { get; set; }
        public int FederationFixtureId { get; set; }
        public int AffiliateLeagueV1Id { get; set; }
    }
}
