using System;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    /// <summary>
    /// Bits of SearchTextReq.SpecialFlags.
    /// </summary>
    [Flags]
    public enum PreviewAndSearchTextFlags
    {
        UpdateModTime = 0x1
    }
}
