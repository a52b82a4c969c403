using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;
using Pelvevel.InfoRetrieval;
using static DM2ContentIndexingMsg.CVSearchConstants;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Criteria over a SharePoint index: site list and per-site statistics.
    /// </summary>
    public class SharePointIndexSearchCriteria : CentralIndexSearchCriteria
    {
        /// <summary>
        /// The field that holds the GUID of the site a document belongs to.
        /// </summary>
        public const string SITE_GUID_KEY = "SITE_GUID";

        public SharePointIndexSearchCriteria(int subclientId, List<CIServer> servers)
            : base(subclientId, servers)
        {
            QueryLayer = QueryLayerFactory.GetQueryLayer(SearchProvider.SOLR, QueryLayerType.SharePoint);
            InitSearchEngine(servers);
        }

        public IEnumerable<string> GetSiteGUIDs()
        {
            return GetFacetTerms(AppIdClause(), SITE_GUID_KEY);
        }

        /// <summary>
        /// Fills the counts and size of each site in the map, keyed by site GUID.
        /// </summary>
        public void ProcessSiteIdxStatsReq(Dictionary<string, IdxStats> siteStats)
        {
            foreach (KeyValuePair<string, IdxStats> site in siteStats)
            {
                FillIdxStats(QueryLayer.BuildQuery(new List<string>
                {
                    AppIdClause(),
                    QueryLayer.BuildQuery(SITE_GUID_KEY, site.Key, QueryOperator.AND),
                }, QueryOperator.AND), site.Value);
            }
        }
    }
}
