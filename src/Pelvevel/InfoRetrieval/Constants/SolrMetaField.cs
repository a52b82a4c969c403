namespace Pelvevel.InfoRetrieval.Constants
{
    /// <summary>
    /// Names of the index document fields the code refers to by constant.
    /// </summary>
    public static class SolrMetaField
    {
        public const string CONTENTID = "CONTENTID";
        public const string PARENT_GUID = "PARENT_GUID";
        public const string CLIENT_ID = "CLIENT_ID";
    }
}
