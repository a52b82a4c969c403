using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.search
{
    public static class ConstantStrings
    {
        /// <summary>
        /// Default values of preview fields (PreviewFields names) that a request did not give.
        /// </summary>
        public static readonly Dictionary<string, string> CUSTOM_PREVIEW_FIELDS = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}
