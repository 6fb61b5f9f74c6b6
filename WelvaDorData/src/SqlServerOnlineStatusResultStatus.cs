/*
 * Two status strings, Online and Offline, each equal to its name.
 */
namespace WelvaDor.Data
{
    public static class SqlServerOnlineStatusResultStatus
    {
        public const string Online = "Online";
        public const string Offline = "Offline";
    }
}
