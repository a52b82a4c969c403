using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace AppMsg
{
    /// <summary>
    /// Builds and reads the name/value parameters of the web server's database handlers.
    /// </summary>
    public static class NameValueMapsExtensions
    {
        /// <summary>
        /// Adds one entry; the value is written in the invariant culture (null stays null).
        /// </summary>
        public static void AddValue(this NameValueMaps maps, string name, object value)
        {
            if (maps.nameValues == null)
            {
                maps.nameValues = new List<NameValueMap>();
            }
            maps.nameValues.Add(new NameValueMap { name = name, value = Convert.ToString(value, CultureInfo.InvariantCulture) });
        }

        /// <summary>
        /// Adds one entry per value, all with the same name.
        /// </summary>
        public static void AddValues(this NameValueMaps maps, string name, IEnumerable<string> values)
        {
            foreach (string value in values ?? Enumerable.Empty<string>())
            {
                maps.AddValue(name, value);
            }
        }

        /// <summary>
        /// The value of the first entry with this name (case-insensitive) converted to T, or
        /// default(T) when there is none or it is empty.
        /// </summary>
        public static T GetValue<T>(this NameValueMaps maps, string name)
        {
            string value = maps?.nameValues?.FirstOrDefault(nv => string.Equals(nv.name, name, StringComparison.OrdinalIgnoreCase))?.value;
            if (value == null || (value.Length == 0 && typeof(T) != typeof(string)))
            {
                return default(T);
            }
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
        }
    }
}
