using System;

namespace Pelvevel.Utils
{
    /// <summary>
    /// Unix time (seconds since 1970-01-01 UTC) conversions. Local and unspecified times are taken
    /// as local time.
    /// </summary>
    public static class Helpers
    {
        public static int DateTimeToUnixTime(DateTime dateTime)
        {
            return (int)new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();
        }

        public static string DateTimeToUnixTimeAsString(DateTime dateTime)
        {
            return DateTimeToUnixTime(dateTime).ToString();
        }

        /// <summary>
        /// The local time of the given Unix time.
        /// </summary>
        public static DateTime UnixTimeToDateTime(long unixTime)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTime).LocalDateTime;
        }
    }
}
