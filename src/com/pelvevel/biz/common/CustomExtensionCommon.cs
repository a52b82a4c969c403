using System.Linq;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.common
{
    public static class CustomExtensionCommon
    {
        /// <summary>
        /// The value of the named custom property of a search result row, or null when the row
        /// does not have it.
        /// </summary>
        public static string GetCustomProperty(GResultItem item, string name)
        {
            return item?.customProperties?.nameValues?.FirstOrDefault(nv => nv.name == name)?.value;
        }
    }
}
