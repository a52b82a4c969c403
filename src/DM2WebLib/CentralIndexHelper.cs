using System;
using System.Collections.Generic;
using AppMsg;

namespace DM2WebLib
{
    /// <summary>
    /// Reads and writes an item's custom properties (customProperties.nameValues) by name.
    /// </summary>
    public static class CentralIndexHelper
    {
        /// <summary>
        /// The value of the first property with this name, or defaultValue when there is none.
        /// </summary>
        public static string getProp(CVCentralIndexItem item, string name, string defaultValue)
        {
            NameValueMap prop = FindProp(item, name);
            return prop == null ? defaultValue : prop.value;
        }

        /// <summary>
        /// Replaces the value of an existing property or adds it, creating the property list when
        /// needed.
        /// </summary>
        public static void setProp(CVCentralIndexItem item, string name, string value)
        {
            NameValueMap prop = FindProp(item, name);
            if (prop != null)
            {
                prop.value = value;
                return;
            }
            if (item.customProperties == null)
            {
                item.customProperties = new NameValueMaps();
            }
            if (item.customProperties.nameValues == null)
            {
                item.customProperties.nameValues = new List<NameValueMap>();
            }
            item.customProperties.nameValues.Add(new NameValueMap { name = name, value = value });
        }

        /// <summary>
        /// Leaves the property with an empty value, so that the index update removes the stored
        /// field instead of keeping it.
        /// </summary>
        public static void clearProp(CVCentralIndexItem item, string name)
        {
            setProp(item, name, string.Empty);
        }

        private static NameValueMap FindProp(CVCentralIndexItem item, string name)
        {
            if (item?.customProperties?.nameValues == null)
            {
                return null;
            }
            return item.customProperties.nameValues.Find(prop => prop != null && string.Equals(prop.name, name, StringComparison.Ordinal));
        }
    }
}
