using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;
using Pelvevel.InfoRetrieval;
using static DM2ContentIndexingMsg.CVSearchConstants;

namespace com.pelvevel.biz.search
{
    public partial class CentralIndexSearchCriteria
    {
        /// <summary>
        /// Fills the item count, content-indexed count and size of all the subclient's documents.
        /// </summary>
        public void ProcessSubclientIdxStatsReq(IdxStats idxStats)
        {
            FillIdxStats(AppIdClause(), idxStats);
        }

        /// <summary>
        /// Counts the documents the query matches (all, and those whose CI_STATUS is a success
        /// state) and sums their SIZEINKB, over all the servers.
        /// </summary>
        protected void FillIdxStats(string query, IdxStats idxStats)
        {
            List<string> ciSuccess = SearchUtils.GetCIStatus(CIResultType.SUCCESS);
            idxStats.noOfItemsIndexed = idxStats.noOfItemsContentIndexed = idxStats.applicationSize = 0;

            foreach (JObject reply in ((SolrQueryLayer)QueryLayer).Select(new NameValueCollection
            {
                { "q", query },
                { "rows", "0" },
                { "stats", "true" },
                { "stats.field", Constants.SIZE_KEY },
                { "facet", "true" },
                { "facet.field", Constants.CI_STATUS_KEY },
                { "facet.limit", "-1" },
                { "facet.mincount", "1" },
            }))
            {
                idxStats.noOfItemsIndexed += (long)reply["response"]["numFound"];
                idxStats.applicationSize += (long)((double?)reply.SelectToken("stats.stats_fields." + Constants.SIZE_KEY + ".sum") ?? 0);
                JArray ciStates = (JArray)reply.SelectToken("facet_counts.facet_fields." + Constants.CI_STATUS_KEY);
                for (int i = 0; ciStates != null && i + 1 < ciStates.Count; i += 2)
                {
                    if (ciSuccess.Contains((string)ciStates[i]))
                    {
                        idxStats.noOfItemsContentIndexed += (long)ciStates[i + 1];
                    }
                }
            }
        }

        /// <summary>
        /// The distinct values of the field among the documents the query matches, on all servers.
        /// </summary>
        protected List<string> GetFacetTerms(string query, string field)
        {
            QueryLayer.AddFacet(field, new StringParameter() { count = -1, minCount = 1 });
            Dictionary<string, int> counts = (Dictionary<string, int>)QueryLayer.Execute(SearchType.FACET_RESULT, query);
            QueryLayer.RemoveFacet(field);
            return counts.Keys.ToList();
        }

        /// <summary>
        /// The number of documents the query matches, on all servers.
        /// </summary>
        protected long CountDocs(string query)
        {
            return QueryLayer.Execute(query, 0).proccessingInfo.totalHits;
        }
    }
}
