/*
 * Converts DateTime values to and from the two text/number forms used for storage, ISO 8601
 * strings and Unix seconds, always working in UTC.
 */
using System;
using System.Globalization;

namespace WelvaDor.Data.Models.Sqlite;

public static class DateTimeSqliteHelper
{
    public static string ToIso8601String(DateTime dateTime)
    {
        // ToUniversalTime treats a value of Unspecified kind as local time and shifts it. The "o"
        // format then writes a round-trip string ending in "Z".
        return dateTime.ToUniversalTime().ToString("o");
    }

    public static DateTime FromIso8601String(string iso8601)
    {
        // RoundtripKind keeps the kind written in the string, so a "Z" string comes back as Utc
        // rather than being converted to local time.
        return DateTime.Parse(iso8601, null, DateTimeStyles.RoundtripKind);
    }

    public static long ToUnixTimeSeconds(DateTime dateTime)
    {
        // Sub-second parts are dropped. For example, 00:00:01.9 UTC on 1970-01-01 gives 1.
        return new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();
    }

    public static DateTime FromUnixTimeSeconds(long unixTime)
    {
        // Returns a value whose Kind is Utc, matching what ToUnixTimeSeconds accepted.
        return DateTimeOffset.FromUnixTimeSeconds(unixTime).UtcDateTime;
    }
}
