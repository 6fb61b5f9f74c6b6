/*
 * Role names exposed as expression-bodied properties returning string literals; FederationAdmin,
 * AffiliateAdmin and the three member-role names repeat values held in ApplicationConstants.
 */
namespace WelvaDor.Data.Constants
{
    public static class AuthenticationRole
    {
        public static string SuperUser => "SuperUser";
        public static string FederationAdmin => "FederationAdmin";
        public static string AffiliateAdmin => "AffiliateAdmin";
        public static string TechTable => "TechTable";
        public static string TechTableAdmin => "TechTableAdmin";
        public static string Umpire => "Umpire";
        public static string TeamManagerCoach => "TeamManagerCoach";
    }
}
