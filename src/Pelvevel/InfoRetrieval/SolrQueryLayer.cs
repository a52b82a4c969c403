using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using DM2ContentIndexingMsg;
using DM2WebLib;
using AppMsg;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pelvevel.InfoRetrieval.Constants;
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
            return GetServers().Select(server => Select(server, parameters)).ToList();
        }

        /// <summary>
        /// Runs a Solr select (wt=json) on one server's collection.
        /// </summary>
        protected virtual JObject Select(CIServer server, NameValueCollection parameters)
        {
            NameValueCollection query = new NameValueCollection(parameters) { ["wt"] = "json" };
            string error = null;
            string reply = HttpUtil.Get(CollectionUrl(server, "select"), query, ref error);
            if (string.IsNullOrEmpty(error) == false)
            {
                throw new SearchServerException("Select on [" + server.cIServerURL + "] failed: " + error, new[] { server.hostName });
            }
            return Parse(reply);
        }

        /// <summary>
        /// A JSON object of Solr's, its dates kept as the text Solr wrote.
        /// </summary>
        public static JObject Parse(string json)
        {
            return JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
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

        /// <summary>
        /// FACET_RESULT: the counts of the values of the facets added with AddFacet, summed over the
        /// servers, as a Dictionary&lt;string, int&gt; of value to count.
        /// </summary>
        public virtual object Execute(SearchType searchType, string query)
        {
            NameValueCollection parameters = QueryParameters(query, 0, 0);
            parameters["facet"] = "true";
            foreach (KeyValuePair<string, StringParameter> facet in Facets)
            {
                parameters.Add("facet.field", facet.Key);
                // The facets the code adds share their limits, so they are sent once for all.
                parameters["facet.limit"] = facet.Value.count.ToString();
                parameters["facet.mincount"] = facet.Value.minCount.ToString();
            }
            Dictionary<string, int> counts = new Dictionary<string, int>();
            foreach (JObject reply in Select(parameters))
            {
                foreach (JProperty field in (reply["facet_counts"]?["facet_fields"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    JArray pairs = (JArray)field.Value;
                    for (int i = 0; i + 1 < pairs.Count; i += 2)
                    {
                        counts[Text(pairs[i])] = counts.GetValueOrDefault(Text(pairs[i])) + (int)pairs[i + 1];
                    }
                }
            }
            return counts;
        }

        public virtual CVSearchResp Execute(string query, int rows)
        {
            return Execute(query, 0, rows);
        }

        /// <summary>
        /// Runs the query with the fields, sort order and extended parameters set, and returns the
        /// rows from start on of each server: totalHits counts all matches.
        /// </summary>
        public virtual CVSearchResp Execute(string query, int start, int rows)
        {
            CVSearchResp resp = new CVSearchResp
            {
                searchResult = new CVSearchResult { resultItem = new List<GResultItem>() },
                proccessingInfo = new CVProcessingInfo()
            };
            foreach (JObject reply in Select(QueryParameters(query, start, rows)))
            {
                resp.proccessingInfo.totalHits += (long?)reply["response"]?["numFound"] ?? 0;
                foreach (JObject doc in (reply["response"]?["docs"] as JArray) ?? new JArray())
                {
                    resp.searchResult.resultItem.Add(ToResultItem(doc));
                }
            }
            return resp;
        }

        /// <summary>
        /// Every document the query matches, server after server, read in pages of rows with
        /// cursorMark (sorted as SortFields, then by CONTENTID).
        /// </summary>
        public virtual IEnumerable<JObject> ExecuteAll(string query, int rows)
        {
            foreach (CIServer server in GetServers())
            {
                NameValueCollection parameters = QueryParameters(query, 0, rows);
                parameters.Remove("start");
                parameters["sort"] = (parameters["sort"] == null ? string.Empty : parameters["sort"] + ",") + SolrMetaField.CONTENTID + " asc";
                string cursorMark = "*";
                while (true)
                {
                    parameters["cursorMark"] = cursorMark;
                    JObject reply = Select(server, parameters);
                    foreach (JObject doc in (reply["response"]?["docs"] as JArray) ?? new JArray())
                    {
                        yield return doc;
                    }
                    string next = (string)reply["nextCursorMark"];
                    if (next == null || next == cursorMark)
                    {
                        break;
                    }
                    cursorMark = next;
                }
            }
        }

        /// <summary>
        /// q, start, rows (when positive), fl from Fields, sort from SortFields and the extended
        /// parameters.
        /// </summary>
        protected virtual NameValueCollection QueryParameters(string query, int start, int rows)
        {
            NameValueCollection parameters = new NameValueCollection
            {
                ["q"] = string.IsNullOrWhiteSpace(query) ? "*:*" : query,
                ["start"] = start.ToString(),
                ["rows"] = rows.ToString()
            };
            if (Fields != null && Fields.Count > 0)
            {
                parameters["fl"] = string.Join(",", Fields);
            }
            if (SortFields != null && SortFields.Count > 0)
            {
                parameters["sort"] = string.Join(",", SortFields.Select(sort => sort.Key + (sort.Value > 0 ? " asc" : " desc")));
            }
            foreach (KeyValuePair<string, List<string>> parameter in ExtendedSearchParameters)
            {
                parameter.Value?.ForEach(value => parameters.Add(parameter.Key, value));
            }
            return parameters;
        }

        /// <summary>
        /// A result row of a Solr document: documentId is its CONTENTID, appId its APPID, and every
        /// field is a custom property (a multi-valued field gives values, and value joined by ",").
        /// </summary>
        public static GResultItem ToResultItem(JObject doc)
        {
            GResultItem item = new GResultItem
            {
                documentId = doc[SolrMetaField.CONTENTID] == null ? null : Text(doc[SolrMetaField.CONTENTID]),
                customProperties = new NameValueMaps { nameValues = new List<NameValueMap>() }
            };
            int.TryParse(Text(doc["APPID"]), out item.appId);
            foreach (JProperty field in doc.Properties())
            {
                JArray values = field.Value as JArray;
                item.customProperties.nameValues.Add(values == null
                    ? new NameValueMap { name = field.Name, value = Text(field.Value) }
                    : new NameValueMap { name = field.Name, value = Text(values), values = values.Select(Text).ToList() });
            }
            return item;
        }

        /// <summary>
        /// The text of a field's value as Solr wrote it (strings unquoted; a multi-valued field
        /// joined by ","; empty when missing).
        /// </summary>
        public static string Text(JToken value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (value is JArray values)
            {
                return string.Join(",", values.Select(Text));
            }
            return value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None);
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
