using System;

namespace DM2WebLib.Utils
{
    public static class TimezoneUtil
    {
        /// <summary>
        /// The system time zone id for a Java time zone id (an IANA id such as "Asia/Kolkata", or
        /// a Windows id); "UTC" when the id is empty or unknown.
        /// </summary>
        public static string GetDotNetTimezoneId(string javaTimezoneId)
        {
            if (string.IsNullOrWhiteSpace(javaTimezoneId))
            {
                return "UTC";
            }
            string id = javaTimezoneId.Trim();
            if (TimeZoneInfo.TryFindSystemTimeZoneById(id, out TimeZoneInfo zone))
            {
                return zone.Id;
            }
            if (TimeZoneInfo.TryConvertIanaIdToWindowsId(id, out string windowsId) && TimeZoneInfo.TryFindSystemTimeZoneById(windowsId, out zone))
            {
                return zone.Id;
            }
            if (TimeZoneInfo.TryConvertWindowsIdToIanaId(id, out string ianaId) && TimeZoneInfo.TryFindSystemTimeZoneById(ianaId, out zone))
            {
                return zone.Id;
            }
            return "UTC";
        }
    }
}
