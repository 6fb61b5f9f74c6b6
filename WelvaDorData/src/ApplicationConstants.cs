namespace WelvaDor.Data
{
    /// <summary>
    /// Application-wide constants used throughout the Chakka application.
    /// </summary>
    public static class ApplicationConstants
    {
        /// <summary>
        /// Default timeout in seconds.
        /// </summary>
        public const int DefaultTimeoutSeconds = 30;

        /// <summary>
        /// Timeout constants for various operations.
        /// </summary>
        public static class Timeouts
        {
            /// <summary>
            /// Default timeout for API requests in seconds.
            /// </summary>
            public const int ApiRequestSeconds = 60;

            /// <summary>
            /// Default timeout for HttpClient in seconds.
            /// </summary>
            public const int HttpClientDefaultSeconds = 30;

            /// <summary>
            /// Extended timeout for long-running operations in seconds.
            /// </summary>
            public const int HttpClientLongRunningSeconds = 120;

            /// <summary>
            /// Timeout for connectivity checks in seconds.
            /// </summary>
            public const int ConnectivityCheckSeconds = 10;
        }

        /// <summary>
        /// API endpoint paths.
        /// </summary>
        public static class ApiEndpoints
        {
            /// <summary>
            /// Relative paths, resolved against the HttpClient base address.
            /// </summary>
            public const string Register = "api/authentication/register";
            public const string CheckAffiliateAdmin = "api/SqlServerAffiliateAdmins/check-by-email_post";
        }

        /// <summary>
        /// AspNetRoles table values.
        /// </summary>
        public static class AspNetRoles
        {
            /// <summary>
            /// These values must match the role names stored in the server's AspNetRoles table
            /// exactly.
            /// </summary>
            public const string FederationAdmin = "FederationAdmin";
            public const string AffiliateAdmin = "AffiliateAdmin";
        }

        /// <summary>
        /// MemberRole referential integrity constants
        /// TechTable - 9722F9A2-AF8D-4251-A651-803BA2BEA110
        ///TeamManagerCoach - B84087CC-35A2-4556-A33B-6944E39FE27C
        ///Umpire - 637B527B-2E04-4798-8D48-7D78F38138A5
        /// </summary>
        public static class MemberRole
        {
            /// <summary>
            /// Each role id must stay paired with its role name; the server checks member roles
            /// against these ids.
            /// </summary>
            public const string TeamManagerCoachRoleName = "TeamManagerCoach";
            public const string TeamManagerCoachRoleId = "B84087CC-35A2-4556-A33B-6944E39FE27C";
            public const string TechTableRoleName = "TechTable";
            public const string TechTableRoleId = "9722F9A2-AF8D-4251-A651-803BA2BEA110";
            public const string UmpireRoleName = "Umpire";
            public const string UmpireRoleId = "637B527B-2E04-4798-8D48-7D78F38138A5";
        }
        /// <summary>
        /// Default date format used for DateTime conversions.
        /// </summary>
        public const string DefaultDateFormat = "yyyy-MM-dd";
    }
}
