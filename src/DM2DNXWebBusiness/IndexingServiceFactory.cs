/*
 * Supplies the indexing service. Each CreateService call builds a new SearchImpl, so callers never
 * share an instance.
 */
using com.pelvevel.biz.search;
using com.common.api;
using com.common.api.IndexApi;
using com.lucene.biz.search;
using com.common.api.IndexApi.node.apiString;
using com.common.api.IndexApi.suggestions;

namespace DM2DNXWebBusiness
{
    public static class IndexingServiceFactory
    {
        public static IndexingService CreateService()
        {            
            return new global::com.pelvevel.biz.search.SearchImpl();
        }
    }
}
