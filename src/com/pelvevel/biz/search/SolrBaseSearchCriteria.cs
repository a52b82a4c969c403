using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using DM2WebLib.ExportSearchResponse;
using IndexingMsg;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pelvevel.InfoRetrieval;
using Pelvevel.InfoRetrieval.Constants;
using com.pelvevel.biz.common;
using com.pelvevel.biz.export;
using com.pelvevel.biz.legacy;
using static DM2ContentIndexingMsg.CVSearchConstants;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Search criteria on Solr index servers: takes a search request (init), runs it on the
    /// request's index servers and gives the response, a result stream, an export or a compare.
    /// </summary>
    public class SolrBaseSearchCriteria
    {
        /// <summary>
        /// The index servers the criteria works on (the request's listOfCIServer after init).
        /// </summary>
        protected List<CIServer> ciServers;

        /// <summary>
        /// The subclient (APPID) the criteria works for.
        /// </summary>
        protected int apid;

        /// <summary>
        /// True when the index servers form a cloud that routes by key instead of by collection.
        /// </summary>
        protected bool IsCloudMode;

        /// <summary>
        /// The routing key (e.g. a mailbox guid) of searches in cloud mode.
        /// </summary>
        protected string indexRoutingKey;

        protected object GetCloudRoutingKeyForSearch()
        {
            return indexRoutingKey;
        }

        /// <summary>
        /// Makes the given index servers the ones the criteria works on.
        /// </summary>
        protected void InitSearchEngine(List<CIServer> servers)
        {
            ciServers = servers;
            SolrQueryLayer layer = QueryLayer as SolrQueryLayer;
            if (layer != null)
            {
                layer.Servers = servers;
            }
        }

        /// <summary>
        /// Rows of a page when the request gives no page size (Solr's default).
        /// </summary>
        protected const int DefaultPageSize = 10;

        /// <summary>
        /// The query parameter that asks Search to keep the results for GetNextSearchResults.
        /// </summary>
        public const string StreamResultsParam = "STREAM_RESULTS";

        /// <summary>
        /// The kind of query layer init takes from QueryLayerFactory (by role, see
        /// CentralIndexSearchCriteria.Create).
        /// </summary>
        protected QueryLayerType queryLayerType = QueryLayerType.Normal;

        protected CVSearchReq searchRequest;

        /// <summary>
        /// The query init built from the request.
        /// </summary>
        protected string searchQuery;

        protected int pageStart;
        protected int pageSize = DefaultPageSize;

        /// <summary>
        /// Rows per select when all matches are read (export, compare, import).
        /// </summary>
        protected const int ScanPageSize = 1000;

        /// <summary>
        /// The column a compare adds to each row: ADDED, DELETED or MODIFIED.
        /// </summary>
        public const string ChangeTypeField = "CHANGE_TYPE";

        /// <summary>
        /// The query layer the criteria builds and runs its queries with.
        /// </summary>
        public IQueryLayer QueryLayer { get; set; }

        /// <summary>
        /// Not null after init; init puts the errors it finds in its errList.
        /// </summary>
        public CVSearchResp SearchResponse { get; protected set; }

        /// <summary>
        /// Takes the request's index servers and a query layer for them, and builds the query: the
        /// keyword, the galaxy filter's subclients as APPID, live items only; RESPONSE_FIELD_LIST
        /// as the fields, SORTFIELD as the (ascending) sort, pageSize and resultOffset as the page.
        /// </summary>
        public virtual void init(CVSearchReq req)
        {
            searchRequest = req;
            SearchResponse = new CVSearchResp();
            List<int> appIds = req.advSearchGrp?.galaxyFilter?.Where(g => g?.appIdList != null).SelectMany(g => g.appIdList).Distinct().ToList();
            if (appIds == null || appIds.Count == 0)
            {
                AddError(CVResponse.InvalidGalaxySecurity, "No subclient is given in the galaxy filter");
                return;
            }
            if (req.listOfCIServer == null || req.listOfCIServer.Count == 0)
            {
                AddError(CVResponse.SearchPreperationFailed, "No index server is known for the search");
                return;
            }
            apid = appIds[0];
            ciServers = req.listOfCIServer;
            IsCloudMode = AnalyticsEngineImpl.IsCloudMode(ciServers[0].cloudID);
            QueryLayer = QueryLayerFactory.GetQueryLayer(ciServers[0].type, queryLayerType, IsCloudMode, GetIsMultiNode());
            InitSearchEngine(ciServers);

            string fieldList = GetQueryParam(req, "RESPONSE_FIELD_LIST");
            if (string.IsNullOrEmpty(fieldList) == false)
            {
                QueryLayer.Fields = fieldList.Split(',').Select(f => f.Trim()).Where(f => f.Length > 0).ToList();
            }
            string sortField = GetQueryParam(req, "SORTFIELD");
            if (string.IsNullOrEmpty(sortField) == false)
            {
                QueryLayer.SortFields = new Dictionary<string, int> { { sortField, 1 } };
            }
            if (req.searchProcessingInfo != null)
            {
                pageSize = req.searchProcessingInfo.pageSize > 0 ? req.searchProcessingInfo.pageSize : DefaultPageSize;
                pageStart = Math.Max(0, req.searchProcessingInfo.resultOffset);
            }

            List<string> clauses = new List<string>
            {
                QueryLayer.BuildQuery(req.advSearchGrp.cvSearchKeyword?.keyword),
                QueryLayer.BuildQuery("APPID", appIds.Select(id => id.ToString()).ToList()),
                LiveClause()
            };
            searchQuery = QueryLayer.BuildQuery(clauses, QueryOperator.AND);
            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:init", LogLevel.DETAIL, "Search query [{0}] on [{1}] server(s)", searchQuery, ciServers.Count);
        }

        /// <summary>
        /// The CISTATE values of deleted (hidden), soft-deleted and recursively soft-deleted items.
        /// </summary>
        protected static readonly string[] DeletedStates = { Constants.CI_STATE_DELETED, Constants.CI_STATE_SOFT_DELETED, Constants.CI_STATE_RECURSIVE_SOFT_DELETED };

        /// <summary>
        /// Documents in one of the given states (CISTATE).
        /// </summary>
        protected string StateClause(params string[] states)
        {
            return QueryLayer.BuildQuery(Constants.CISTATE_KEY, states.ToList());
        }

        /// <summary>
        /// Live documents: neither deleted (hidden) nor soft-deleted.
        /// </summary>
        protected string LiveClause()
        {
            return "-" + StateClause(DeletedStates);
        }

        /// <summary>
        /// Runs the query for the page. When the request asks for streamed results, the following
        /// pages are kept in a reader cached under StreamResultsId_{id}, and the id is returned as
        /// streamResultId.
        /// </summary>
        public virtual void InitiateSearch()
        {
            CVSearchResp resp = QueryLayer.Execute(searchQuery, pageStart, pageSize);
            resp.errList = SearchResponse.errList;
            if (string.Equals(GetQueryParam(searchRequest, StreamResultsParam), "true", StringComparison.OrdinalIgnoreCase))
            {
                resp.streamResultId = Guid.NewGuid().ToString("N");
                CacheImpl.Add($@"StreamResultsId_{resp.streamResultId}", new CvSearchResponseStreamReader(QueryLayer, searchQuery, pageStart + pageSize, pageSize),
                    CacheImpl.CacheEntity.SEARCHRESULTSTREAMREADER);
            }
            SearchResponse = resp;
            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:InitiateSearch", LogLevel.DETAIL, "Found [{0}] item(s), returned [{1}]",
                resp.proccessingInfo.totalHits, resp.searchResult.resultItem.Count);
        }

        protected void AddError(int errorCode, string message)
        {
            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:init", LogLevel.BRIEF, "Search not initialized: {0}", message);
            SearchResponse.errList ??= new List<Error>();
            SearchResponse.errList.Add(new Error { errorCode = errorCode, errLogMessage = message });
        }

        /// <summary>
        /// The value of the request's query parameter of that name, or null.
        /// </summary>
        protected static string GetQueryParam(CVSearchReq req, string name)
        {
            return req?.searchProcessingInfo?.queryParams?.FirstOrDefault(p => p != null && string.Equals(p.param, name, StringComparison.Ordinal))?.value;
        }

        /// <summary>
        /// The index servers' raw result stream: every match as one line of Solr JSON; the caller
        /// disposes it.
        /// </summary>
        public virtual Stream ExecuteStream()
        {
            return WriteRawRows(QueryLayer is SolrQueryLayer layer ? layer.ExecuteAll(searchQuery, ScanPageSize) : Enumerable.Empty<JObject>());
        }

        /// <summary>
        /// Exports all results through exportInput.reportWriter; returns an ExportStream. Every
        /// export type is read the same way (cursorMark), by the Default export layer.
        /// </summary>
        public virtual Stream Export(ExportType exportType, ExportResultsInput exportInput)
        {
            SolrDefaultExportHandler exportLayer = (SolrDefaultExportHandler)QueryLayerFactory.GetExportLayer(ciServers[0].type, ExportType.Default, QueryLayer);
            // The export criteria may have added the sort column to the request's field list.
            exportLayer.Fields = RequestedFields();
            return exportLayer.Export(searchQuery, ScanPageSize, exportInput);
        }

        /// <summary>
        /// Compares the results of the request's two time ranges; returns an ExportStream, or the
        /// raw stream when exportInput.rawMode is set.
        /// A range holds the matches backed up in it (BACKUPTIME from fromTime to toTime); items are
        /// the same item when their path (CI_URL) is: in the second range only it is ADDED, in the
        /// first only DELETED, in both with another MODIFIEDTIME MODIFIED. A row is the item's
        /// fields (of the later range) followed by CHANGE_TYPE.
        /// </summary>
        public virtual Stream CompareResults(PITCompareSearchReq compareReq, ExportResultsInput exportInput)
        {
            SolrQueryLayer layer = (SolrQueryLayer)QueryLayer;
            List<string> fields = exportInput.rawMode ? new List<string>() : RequestedFields();
            layer.Fields = exportInput.rawMode ? new List<string>() : fields.Union(new[] { "CI_URL", "MODIFIEDTIME" }).ToList();
            Dictionary<string, JObject> before = new Dictionary<string, JObject>();
            foreach (JObject doc in layer.ExecuteAll(TimeRangeQuery(compareReq.timeRange1), ScanPageSize))
            {
                before[SolrQueryLayer.Text(doc["CI_URL"])] = doc;
            }
            List<JObject> changes = new List<JObject>();
            foreach (JObject doc in layer.ExecuteAll(TimeRangeQuery(compareReq.timeRange2), ScanPageSize))
            {
                string path = SolrQueryLayer.Text(doc["CI_URL"]);
                if (before.TryGetValue(path, out JObject earlier) == false)
                {
                    changes.Add(Change(doc, "ADDED"));
                }
                else if (SolrQueryLayer.Text(earlier["MODIFIEDTIME"]) != SolrQueryLayer.Text(doc["MODIFIEDTIME"]))
                {
                    changes.Add(Change(doc, "MODIFIED"));
                }
                before.Remove(path);
            }
            changes.AddRange(before.Values.Select(doc => Change(doc, "DELETED")));
            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:CompareResults", LogLevel.DETAIL, "[{0}] change(s) between the time ranges", changes.Count);
            if (exportInput.rawMode)
            {
                return WriteRawRows(changes);
            }

            List<string> columns = fields.Concat(new[] { ChangeTypeField }).ToList();
            csvWriter csv = exportInput.reportWriter as csvWriter;
            if (csv != null && string.IsNullOrEmpty(csv.Headers) == false)
            {
                csv.Headers += "," + ChangeTypeField;
            }
            changes.ForEach(change => exportInput.reportWriter.WriteRow(columns, columns.Select(column => (object)SolrQueryLayer.Text(change[column])).ToList()));
            return new ExportStream(exportInput.reportWriter.Close(), exportInput.streamedMode) { TotalRecordsRead = changes.Count };
        }

        /// <summary>
        /// The request's RESPONSE_FIELD_LIST, every entry kept (the export's column positions count
        /// them).
        /// </summary>
        private List<string> RequestedFields()
        {
            return GetQueryParam(searchRequest, "RESPONSE_FIELD_LIST").Split(',').Select(f => f.Trim()).ToList();
        }

        private string TimeRangeQuery(CVSearchTimeRange range)
        {
            return QueryLayer.BuildQuery(new List<string> { searchQuery, "BACKUPTIME:[" + range.fromTime + " TO " + range.toTime + "]" }, QueryOperator.AND);
        }

        private static JObject Change(JObject doc, string changeType)
        {
            doc[ChangeTypeField] = changeType;
            return doc;
        }

        /// <summary>
        /// The rows as lines of JSON in a file under the restore folder, deleted when the returned
        /// stream is closed.
        /// </summary>
        protected static Stream WriteRawRows(IEnumerable<JObject> rows)
        {
            string path = Path.Combine(dmConf.getRestoreFolderPath(), Guid.NewGuid().ToString("N") + ".json");
            CVDirectory.CreateDirectory(dmConf.getRestoreFolderPath());
            using (StreamWriter writer = new StreamWriter(path))
            {
                foreach (JObject row in rows)
                {
                    writer.WriteLine(row.ToString(Formatting.None));
                }
            }
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, 4096, FileOptions.DeleteOnClose);
        }

        /// <summary>
        /// Whether the search spans more than one index server.
        /// </summary>
        public virtual bool GetIsMultiNode()
        {
            return ciServers != null && ciServers.Count > 1;
        }
    }
}
