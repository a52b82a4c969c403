using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using DM2ContentIndexingMsg;
using DM2WebLib;
using Newtonsoft.Json.Linq;
using Pelvevel.InfoRetrieval.Exceptions;
using static DM2ContentIndexingMsg.CVSearchConstants;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Query layer on a Solr index: builds Lucene query strings and keeps the facets, sort order,
    /// fields and extra parameters the queries are run with.
    /// </summary>
    public class SolrQueryLayer : IQueryLayer
    {
        private const string SpecialCharacters = "\\+-!():^[]\"{}~*?|&/";

        /// <summary>
        /// Facets added with AddFacet, by field name.
        /// </summary>
        protected Dictionary<string, StringParameter> Facets { get; } = new Dictionary<string, StringParameter>();

        public Dictionary<string, int> SortFields { get; set; } = new Dictionary<string, int>();

        public List<string> Fields { get; set; } = new List<string>();

        public Dictionary<string, List<string>> ExtendedSearchParameters { get; } = new Dictionary<string, List<string>>();

        /// <summary>
        /// The index servers the queries go to, each naming the collection that holds the documents.
        /// </summary>
        public List<CIServer> Servers { get; set; } = new List<CIServer>();

        /// <summary>
        /// Runs a Solr select (wt=json) on each server's collection and returns the replies, in the
        /// order of the servers. A server that fails or answers an error throws SearchServerException.
        /// </summary>
        public virtual List<JObject> Select(NameValueCollection parameters)
        {
            NameValueCollection query = new NameValueCollection(parameters) { ["wt"] = "json" };
            return GetServers().Select(server =>
            {
                string error = null;
                string reply = HttpUtil.Get(CollectionUrl(server, "select"), query, ref error);
                if (string.IsNullOrEmpty(error) == false)
                {
                    throw new SearchServerException("Select on [" + server.cIServerURL + "] failed: " + error, new[] { server.hostName });
                }
                return JObject.Parse(reply);
            }).ToList();
        }

        /// <summary>
        /// Sends a Solr JSON update (documents, atomic updates or delete commands) to the first
        /// server's collection, committing when asked.
        /// </summary>
        public virtual void Update(JToken body, bool commit)
        {
            CIServer server = GetServers()[0];
            string error = null;
            HttpUtil.Post(CollectionUrl(server, "update" + (commit ? "?commit=true" : string.Empty)), body.ToString(Newtonsoft.Json.Formatting.None), "application/json", ref error, false, false);
            if (string.IsNullOrEmpty(error) == false)
            {
                throw new SearchServerException("Update on [" + server.cIServerURL + "] failed: " + error, new[] { server.hostName });
            }
        }

        private List<CIServer> GetServers()
        {
            if (Servers == null || Servers.Count == 0)
            {
                throw new SolrServerInitializationFailedException("No index server is known for the query");
            }
            return Servers;
        }

        private static string CollectionUrl(CIServer server, string handler)
        {
            return HttpUtil.CombineUrl(server.cIServerURL, "solr/" + server.collectionName + "/" + handler);
        }

        /// <summary>
        /// field:term, or field:(term1 AND term2 ...) when the value holds several whitespace
        /// separated terms, joined with the operator. Special characters are escaped.
        /// </summary>
        public virtual string BuildQuery(string field, string value, QueryOperator op)
        {
            string[] terms = (value ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (terms.Length == 0)
            {
                return field + ":\"\"";
            }
            if (terms.Length == 1)
            {
                return field + ":" + Escape(terms[0]);
            }
            return field + ":(" + string.Join(" " + op + " ", terms.Select(Escape)) + ")";
        }

        /// <summary>
        /// The raw query in parentheses; empty for an empty query.
        /// </summary>
        public virtual string BuildQuery(string rawQuery)
        {
            return string.IsNullOrWhiteSpace(rawQuery) ? string.Empty : "(" + rawQuery + ")";
        }

        /// <summary>
        /// field:(value1 OR value2 ...), each value escaped as one term; empty for no values.
        /// </summary>
        public virtual string BuildQuery(string field, List<string> values)
        {
            List<string> terms = values?.Where(v => string.IsNullOrEmpty(v) == false).Select(Escape).ToList();
            if (terms == null || terms.Count == 0)
            {
                return string.Empty;
            }
            return field + ":(" + string.Join(" OR ", terms) + ")";
        }

        /// <summary>
        /// The non-empty clauses joined with the operator, in parentheses when there are several;
        /// *:* when there is none.
        /// </summary>
        public virtual string BuildQuery(List<string> clauses, QueryOperator op)
        {
            List<string> parts = clauses?.Where(c => string.IsNullOrWhiteSpace(c) == false).ToList() ?? new List<string>();
            if (parts.Count == 0)
            {
                return "*:*";
            }
            return parts.Count == 1 ? parts[0] : "(" + string.Join(" " + op + " ", parts) + ")";
        }

        public virtual void AddFacet(string field, StringParameter parameter)
        {
            Facets[field] = parameter ?? new StringParameter { count = -1, minCount = 1 };
        }

        public virtual void RemoveFacet(string field)
        {
            Facets.Remove(field);
        }

        public virtual object Execute(SearchType searchType, string query)
        {
            throw new NotImplementedException();
        }

        public virtual CVSearchResp Execute(string query, int rows)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Escapes the Lucene query syntax characters and whitespace of one term.
        /// </summary>
        protected static string Escape(string term)
        {
            StringBuilder sb = new StringBuilder(term.Length);
            foreach (char c in term)
            {
                if (SpecialCharacters.IndexOf(c) >= 0 || char.IsWhiteSpace(c))
                {
                    sb.Append('\\');
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
