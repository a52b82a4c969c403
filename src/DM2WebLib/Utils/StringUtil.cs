using System.Collections.Generic;

namespace DM2WebLib.Utils
{
    public static class StringUtil
    {
        /// <summary>
        /// Joins the values with the separator; null values give an empty string.
        /// </summary>
        public static string JoinValues<T>(string separator, IEnumerable<T> values)
        {
            return values == null ? string.Empty : string.Join(separator, values);
        }
    }
}
