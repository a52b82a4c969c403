using System;
using System.Collections.Generic;
using System.Globalization;
using DM2WebLib.Utils;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Converters of exported field values. Each takes the value and its converter input and gives
    /// the text written; a value it cannot convert is returned unchanged.
    /// </summary>
    public static class ValueConverter
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        public class ValueConverterInput
        {
            public Func<string, object, string> convert;
            public object converterInput;
        }

        /// <summary>
        /// Client id to client name; the input is a Dictionary&lt;int, string&gt; of id to name.
        /// </summary>
        public static string ConvertToClientName(string value, object converterInput)
        {
            Dictionary<int, string> names = converterInput as Dictionary<int, string>;
            if (names != null && int.TryParse(value, out int clientId) && names.TryGetValue(clientId, out string name))
            {
                return name;
            }
            return value;
        }

        /// <summary>
        /// Drops the long path prefix (\\?\ and \\?\UNC\) and trailing separators of a folder path.
        /// </summary>
        public static string ConvertFilePath(string value, object converterInput)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            string path = value;
            if (path.StartsWith(@"\\?\UNC\", StringComparison.OrdinalIgnoreCase))
            {
                path = @"\\" + path.Substring(8);
            }
            else if (path.StartsWith(@"\\?\"))
            {
                path = path.Substring(4);
            }
            string trimmed = path.TrimEnd('\\', '/');
            // A root (/, C:\) keeps its separator.
            return (trimmed.Length == 0 || trimmed.EndsWith(":")) ? path : trimmed;
        }

        /// <summary>
        /// Unix time (or an ISO date) to the time in the client's zone; the input is the client's
        /// Java time zone id.
        /// </summary>
        public static string ConvertToClientTime(string value, object converterInput)
        {
            DateTime? utc = ToUtc(value);
            if (utc == null)
            {
                return value;
            }
            TimeZoneInfo zone = TimeZoneInfo.Utc;
            try
            {
                zone = TimeZoneInfo.FindSystemTimeZoneById(TimezoneUtil.GetDotNetTimezoneId(converterInput as string));
            }
            catch (Exception)
            {
            }
            return TimeZoneInfo.ConvertTimeFromUtc(utc.Value, zone).ToString(TimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 1/true to "Yes", 0/false to "No".
        /// </summary>
        public static string ConvertToYesNoString(string value, object converterInput)
        {
            string v = value?.Trim();
            if (v == "1" || string.Equals(v, "true", StringComparison.OrdinalIgnoreCase))
            {
                return "Yes";
            }
            if (v == "0" || string.Equals(v, "false", StringComparison.OrdinalIgnoreCase))
            {
                return "No";
            }
            return value;
        }

        /// <summary>
        /// Unix time (or an ISO date) to UTC time text.
        /// </summary>
        public static string ConvertToUnixTime(string value, object converterInput)
        {
            DateTime? utc = ToUtc(value);
            return utc == null ? value : utc.Value.ToString(TimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unix seconds (milliseconds when the number is that large) or an ISO date, as UTC.
        /// </summary>
        private static DateTime? ToUtc(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            if (long.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long number))
            {
                try
                {
                    return Math.Abs(number) >= 100000000000L
                        ? DateTimeOffset.FromUnixTimeMilliseconds(number).UtcDateTime
                        : DateTimeOffset.FromUnixTimeSeconds(number).UtcDateTime;
                }
                catch (ArgumentOutOfRangeException)
                {
                    return null;
                }
            }
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime date))
            {
                return date;
            }
            return null;
        }
    }
}
