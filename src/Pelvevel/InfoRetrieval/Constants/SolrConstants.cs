namespace Pelvevel.InfoRetrieval.Constants
{
    /// <summary>
    /// Index server versions as the web server reports them (CIServer.version) and the web context
    /// each one is served under (http://host:port/{context}).
    /// </summary>
    public static class SolrConstants
    {
        public const string SOLR_10_VERSION = "1.0";
        public const string SOLR_11_VERSION = "1.1";
        public const string SOLR_43_VERSION = "4.3";
        public const string SOLR_ENTITY_VERSION = "ENTITY";

        public const string SOLR10_CONTEXT = "solr";
        public const string SOLR11_CONTEXT = "solr";
        public const string SOLR43_CONTEXT = "solr";
        public const string SOLR_ENTITY_CONTEXT = "solr";
    }
}
