using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;
using com.pelvevel.biz.export;
using static DM2ContentIndexingMsg.CVSearchConstants;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Export layer of ExportType.Default: runs on the query, facets, sort order and fields of the
    /// Solr layer it wraps, so every query layer member goes to that layer.
    /// </summary>
    public class SolrDefaultExportHandler : IQueryLayer
    {
        protected SolrQueryLayer baseLayer;

        public SolrDefaultExportHandler(SolrQueryLayer baseQueryLayer)
        {
            baseLayer = baseQueryLayer;
        }

        public Dictionary<string, int> SortFields { get => baseLayer.SortFields; set => baseLayer.SortFields = value; }

        public List<string> Fields { get => baseLayer.Fields; set => baseLayer.Fields = value; }

        public Dictionary<string, List<string>> ExtendedSearchParameters => baseLayer.ExtendedSearchParameters;

        public string BuildQuery(string field, string value, QueryOperator op) => baseLayer.BuildQuery(field, value, op);

        public string BuildQuery(string rawQuery) => baseLayer.BuildQuery(rawQuery);

        public string BuildQuery(string field, List<string> values) => baseLayer.BuildQuery(field, values);

        public string BuildQuery(List<string> clauses, QueryOperator op) => baseLayer.BuildQuery(clauses, op);

        public void AddFacet(string field, StringParameter parameter) => baseLayer.AddFacet(field, parameter);

        public void RemoveFacet(string field) => baseLayer.RemoveFacet(field);

        public object Execute(SearchType searchType, string query) => baseLayer.Execute(searchType, query);

        public CVSearchResp Execute(string query, int rows) => baseLayer.Execute(query, rows);

        public CVSearchResp Execute(string query, int start, int rows) => baseLayer.Execute(query, start, rows);

        /// <summary>
        /// Writes every document the query matches (read with cursorMark in pages of rows) as one
        /// row of the Fields, in their order, through
        /// exportInput.reportWriter. Returns a stream over the first file written (deleted once
        /// read in streamed mode).
        /// </summary>
        public ExportStream Export(string query, int rows, ExportResultsInput exportInput)
        {
            List<string> fields = Fields;
            long recordsRead = 0;
            foreach (JObject doc in baseLayer.ExecuteAll(query, rows))
            {
                exportInput.reportWriter.WriteRow(fields, fields.Select(field => (object)SolrQueryLayer.Text(doc[field])).ToList());
                recordsRead++;
            }
            return new ExportStream(exportInput.reportWriter.Close(), exportInput.streamedMode) { TotalRecordsRead = recordsRead };
        }
    }
}
