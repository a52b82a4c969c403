namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    /// <summary>
    /// Content indexing status of an item as stored in the index (0 means not indexed yet).
    /// </summary>
    public enum CIStatus
    {
        CiSuccess = 1,
        CiFailed = 2,
        ExtractionFailed = 5,
    }
}
