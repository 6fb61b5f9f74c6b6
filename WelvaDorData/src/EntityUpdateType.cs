/*
 * String keys naming entity types, where each constant's value is the same text as its own name.
 * Some keys carry a Sqlite prefix and others do not, so callers must pass the exact constant
 * rather than rebuilding the text. The example argument documented for
 * MarkAsSyncedByEntityTypeAsync, "AffiliateLeague", matches the AffiliateLeague constant here.
 */
namespace WelvaDor.Data
{
    public static class EntityUpdateType
    {
        public const string AffiliateLeagueMember = "AffiliateLeagueMember";
        public const string AffiliateLeague = "AffiliateLeague";
        public const string AffiliateAdmin = "AffiliateAdmin";
        public const string Member = "Member";
        public const string SqliteFixtureMember = "SqliteFixtureMember";
        public const string SqliteFixtureGoalEvents = "SqliteFixtureGoalEvents";
        public const string FixtureCardEvents = "FixtureCardEvents";
        public const string FixturePenaltyCornerEvents = "FixturePenaltyCornerEvents";
        public const string SqliteFederationFixture = "SqliteFederationFixture";
        public const string SqliteMemberRole = "SqliteMemberRole";
        public const string SqliteFederationOfficial = "SqliteFederationOfficial";
        public const string SqliteMemberOtp = "SqliteMemberOtp";
        public const string SqliteFixturePenaltyStrokeEvent = "SqliteFixturePenaltyStrokeEvent";

    }
}
