using System.Collections.Generic;
using DM2ContentIndexingMsg;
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
    }
}
