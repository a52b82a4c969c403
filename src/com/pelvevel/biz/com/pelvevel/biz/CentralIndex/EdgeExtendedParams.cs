namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    /// <summary>
    /// Keys of the extra parameters passed to the index writes; the member name is the key.
    /// </summary>
    public enum EdgeExtendedParams
    {
        EDGE_EXTN_EXACT_SEARCH_SET
    }
}
