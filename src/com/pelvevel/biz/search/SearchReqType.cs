namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Kind of search request a SearchImpl serves; no kind is named yet.
    /// </summary>
    public enum SearchReqType
    {
    }
}
