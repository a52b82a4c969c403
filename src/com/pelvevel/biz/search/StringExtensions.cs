using System;

namespace com.pelvevel.biz.search
{
    public static class StringExtensions
    {
        /// <summary>
        /// Prefixes the guid with its group id ("group!guid", the index's composite-id routing form)
        /// so the documents of one group share a key prefix. Without a group, or when
        /// addGroupPrefix is false, the guid is returned unchanged.
        /// </summary>
        public static string FormatGuid(this string guid, bool addGroupPrefix, string groupId)
        {
            if (addGroupPrefix == false || String.IsNullOrEmpty(groupId))
            {
                return guid;
            }
            return groupId + "!" + guid;
        }
    }
}
