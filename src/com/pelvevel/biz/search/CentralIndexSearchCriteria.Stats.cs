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
            FillIdxStats(QueryLayer.BuildQuery("APPID", subclientId.ToString(), QueryOperator.AND), idxStats);
        }

        /// <summary>
        /// Counts the documents the query matches (all, and those whose CI_STATUS is a success
        /// state) and sums their SIZEINKB, over all the servers.
        /// </summary>
        protected void FillIdxStats(string query, IdxStats idxStats)
        {
            List<string> ciSuccess = SearchUtils.GetCIStatus(CIResultType.SUCCESS);
            idxStats.noOfItemsIndexed = idxStats.noOfItemsContentIndexed = idxStats.applicationSize = 0;

            foreach (JObject reply in SelectOnServers(query, 0, new NameValueCollection
            {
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
            List<string> terms = new List<string>();
            foreach (JObject reply in SelectOnServers(query, 0, new NameValueCollection
            {
                { "facet", "true" },
                { "facet.field", field },
                { "facet.limit", "-1" },
                { "facet.mincount", "1" },
            }))
            {
                JArray counts = (JArray)reply.SelectToken("facet_counts.facet_fields." + field);
                for (int i = 0; counts != null && i + 1 < counts.Count; i += 2)
                {
                    terms.Add((string)counts[i]);
                }
            }
            return terms.Distinct().ToList();
        }

        /// <summary>
        /// The number of documents the query matches, on all servers.
        /// </summary>
        protected long CountDocs(string query)
        {
            return SelectOnServers(query, 0, new NameValueCollection()).Sum(reply => (long)reply["response"]["numFound"]);
        }

        /// <summary>
        /// Up to rows documents (per server) the query matches, with the given fields.
        /// </summary>
        protected List<JObject> GetDocs(string query, int rows, params string[] fields)
        {
            return SelectOnServers(query, rows, new NameValueCollection { { "fl", string.Join(",", fields) } })
                .SelectMany(reply => reply["response"]["docs"].Children<JObject>()).ToList();
        }

        private List<JObject> SelectOnServers(string query, int rows, NameValueCollection parameters)
        {
            parameters["q"] = query;
            parameters["rows"] = rows.ToString();
            return ((SolrQueryLayer)QueryLayer).Select(parameters);
        }
    }
}
