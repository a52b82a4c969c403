/*
 * Numbered names for search count, offset and version parameters.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public enum CISearchParameters
    {
        Count = 0,
        Offset = 1,
        Versions = 2
    }
}
