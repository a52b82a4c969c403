namespace Pelvevel.InfoRetrieval.Constants
{
    /// <summary>
    /// Keys of a query layer's ExtendedSearchParameters (used by name, through ToString()).
    /// </summary>
    public enum ExtendedParams
    {
        CONTAINER_GUID
    }
}
