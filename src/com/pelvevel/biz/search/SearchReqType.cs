namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Kind of search request a SearchImpl serves (its requestType); it names no kinds.
    /// </summary>
    public enum SearchReqType
    {
    }
}
