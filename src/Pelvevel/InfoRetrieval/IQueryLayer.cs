using System.Collections.Generic;
using DM2ContentIndexingMsg;
using static DM2ContentIndexingMsg.CVSearchConstants;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Builds and runs queries against one kind of index (see QueryLayerFactory).
    /// </summary>
    public interface IQueryLayer
    {
        /// <summary>
        /// Sort order of the results: field name to direction (a positive value sorts ascending,
        /// any other descending).
        /// </summary>
        Dictionary<string, int> SortFields { get; set; }

        /// <summary>
        /// Fields returned for each result.
        /// </summary>
        List<string> Fields { get; set; }

        /// <summary>
        /// Extra request parameters sent with every query, by name (e.g. ExtendedParams.CONTAINER_GUID).
        /// </summary>
        Dictionary<string, List<string>> ExtendedSearchParameters { get; }

        string BuildQuery(string field, string value, QueryOperator op);

        string BuildQuery(string rawQuery);

        string BuildQuery(string field, List<string> values);

        string BuildQuery(List<string> clauses, QueryOperator op);

        void AddFacet(string field, StringParameter parameter);

        void RemoveFacet(string field);

        /// <summary>
        /// Runs the query and returns the result of the given kind.
        /// </summary>
        object Execute(SearchType searchType, string query);

        /// <summary>
        /// Runs the query and returns up to rows results.
        /// </summary>
        CVSearchResp Execute(string query, int rows);

        /// <summary>
        /// Runs the query and returns up to rows results from start on; totalHits counts all matches.
        /// </summary>
        CVSearchResp Execute(string query, int start, int rows);
    }
}
