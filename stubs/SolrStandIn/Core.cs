// Stand-in for the Solr index server (and its admin plug-ins) used in development/tests.
// Index side: cores kept as Lucene indexes, one folder per core under the data dir.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolrStandIn
{
    sealed class BadRequestException : Exception
    {
        public BadRequestException(string msg) : base(msg) { }
    }

    // All cores of one node.
    sealed class Node : IDisposable
    {
        readonly string dataDir;
        readonly HashSet<string> textFields;
        readonly Dictionary<string, Core> cores = new Dictionary<string, Core>();
        public volatile string Routes = "";

        public Node(string dataDir, IEnumerable<string> textFields)
        {
            this.dataDir = Path.GetFullPath(dataDir);
            this.textFields = new HashSet<string>(textFields);
            System.IO.Directory.CreateDirectory(this.dataDir);
        }

        string PathOf(string name)
        {
            if (!Regex.IsMatch(name ?? "", @"^[A-Za-z0-9_.\-]+$") || name.Trim('.').Length == 0)
                throw new BadRequestException($"Invalid core name [{name}]");
            return Path.Combine(dataDir, name);
        }

        public bool Exists(string name)
        {
            lock (cores) return cores.ContainsKey(name) || System.IO.Directory.Exists(PathOf(name));
        }

        // Opens the core (creating its folder if needed).
        public Core Get(string name)
        {
            string path = PathOf(name);
            lock (cores)
            {
                if (!cores.TryGetValue(name, out Core core)) cores[name] = core = new Core(path, textFields);
                return core;
            }
        }

        public bool Delete(string name, bool deleteData)
        {
            string path = PathOf(name);
            lock (cores)
            {
                if (cores.Remove(name, out Core core)) core.Dispose();
                else if (!System.IO.Directory.Exists(path)) return false;
                if (deleteData && System.IO.Directory.Exists(path)) System.IO.Directory.Delete(path, true);
                return true;
            }
        }

        public void Dispose()
        {
            lock (cores)
            {
                foreach (Core c in cores.Values) c.Dispose();
                cores.Clear();
            }
        }
    }

    // One core: an IndexWriter, readers from the last commit, and held commit points.
    // Each field value is indexed under its name (exact, or words for text fields); a value that reads
    // as a number also under "name$n" (numeric, for ranges and sort); the first value under "name$s" for sort.
    // The whole document is stored as JSON in "_json_".
    sealed class Core : IDisposable
    {
        const LuceneVersion V = LuceneVersion.LUCENE_48;
        const string JsonField = "_json_";
        const string Key = "CONTENTID";
        readonly HashSet<string> textFields;
        readonly Analyzer analyzer;
        readonly FSDirectory dir;
        readonly SnapshotDeletionPolicy snapshots = new SnapshotDeletionPolicy(new KeepOnlyLastCommitDeletionPolicy());
        readonly IndexWriter writer;
        readonly SearcherManager searchers;
        readonly List<IndexCommit> held = new List<IndexCommit>();
        readonly object sync = new object();

        public Core(string path, HashSet<string> textFields)
        {
            System.IO.Directory.CreateDirectory(path);
            this.textFields = textFields;
            analyzer = new PerFieldAnalyzerWrapper(new KeywordAnalyzer(), textFields.ToDictionary(f => f, f => (Analyzer)new StandardAnalyzer(V)));
            dir = FSDirectory.Open(path);
            writer = new IndexWriter(dir, new IndexWriterConfig(V, analyzer) { IndexDeletionPolicy = snapshots });
            writer.Commit(); // a new index gets its first commit, so readers can open it
            searchers = new SearcherManager(dir, null);
        }

        public void Dispose()
        {
            lock (sync)
            {
                searchers.Dispose();
                writer.Dispose();
                dir.Dispose();
            }
        }

        // ---- JSON helpers ----
        static IEnumerable<JToken> Values(JToken t) => t == null || t.Type == JTokenType.Null ? Enumerable.Empty<JToken>() : t is JArray a ? a : new[] { t };
        static string Str(JToken v) => v.Type == JTokenType.String ? (string)v : v.ToString(Formatting.None);
        // A value sent as a number, or as a string that reads as one, is also a number.
        static bool IsNum(string s, out double d) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && double.IsFinite(d);

        // Update body: an array of documents, or {"delete": ids or {"query": q}}.
        public static JToken ReadBody(string body)
        {
            using var r = new JsonTextReader(new StringReader(body ?? "")) { DateParseHandling = DateParseHandling.None };
            JToken t = JToken.ReadFrom(r);
            // Only a top-level array of documents or a lone delete command is accepted. Solr's
            // JSON update handler also takes a single document and add and commit commands, which
            // this stub rejects as bad requests.
            if (t is JArray || (t is JObject o && o.Count == 1 && o["delete"] != null)) return t;
            throw new BadRequestException("Expected a JSON array of documents or a delete command");
        }

        Document ToLucene(JObject doc)
        {
            var d = new Document { new StoredField(JsonField, doc.ToString(Formatting.None)) };
            foreach (JProperty p in doc.Properties())
            {
                bool first = true;
                foreach (JToken v in Values(p.Value).Where(x => x.Type != JTokenType.Null))
                {
                    string s = Str(v);
                    if (textFields.Contains(p.Name)) d.Add(new TextField(p.Name, s, Field.Store.NO));
                    else if (s.Length <= 8000) d.Add(new StringField(p.Name, s, Field.Store.NO));
                    bool num = IsNum(s, out double n);
                    if (num) d.Add(new DoubleField(p.Name + "$n", n, Field.Store.NO));
                    if (!first) continue;
                    first = false;
                    d.Add(new SortedDocValuesField(p.Name + "$s", new BytesRef(s.Length > 4000 ? s.Substring(0, 4000) : s)));
                    if (num) d.Add(new DoubleDocValuesField(p.Name + "$n", n));
                }
            }
            return d;
        }

        // ---- update ----

        public void Update(JToken body, bool commit)
        {
            lock (sync)
            {
                var written = new Dictionary<string, JObject>(); // this request's writes
                DirectoryReader nrt = null; // sees uncommitted changes; only for atomic-update lookups
                try
                {
                    if (body is JArray docs)
                        foreach (JToken doc in docs) Add(doc, written, ref nrt);
                    else if (body["delete"] is JObject o && o["query"] != null)
                    {
                        nrt = Reopen(nrt);
                        writer.DeleteDocuments(Fix(NewParser(MultiFields.GetMergedFieldInfos(nrt)).Parse((string)o["query"])));
                    }
                    else
                        foreach (JToken id in Values(body["delete"])) writer.DeleteDocuments(new Term(Key, Str(id)));
                }
                finally { nrt?.Dispose(); }
                if (commit) Commit();
            }
        }

        DirectoryReader Reopen(DirectoryReader nrt) => nrt ?? DirectoryReader.Open(writer, true);

        void Add(JToken token, Dictionary<string, JObject> written, ref DirectoryReader nrt)
        {
            if (!(token is JObject doc)) throw new BadRequestException("Expected a document object");
            JToken keyValue = doc[Key];
            if (keyValue == null || keyValue.Type == JTokenType.Null || keyValue is JContainer)
                throw new BadRequestException($"Document is missing mandatory uniqueKey field: {Key}");
            string id = Str(keyValue);
            // Only the set modifier makes an atomic update here. Solr also applies add, remove and
            // inc, which this stub treats as plain object values that replace the field.
            if (doc.Properties().Any(p => p.Value is JObject o && o.ContainsKey("set")))
            {
                if (!written.TryGetValue(id, out JObject current))
                {
                    nrt = Reopen(nrt);
                    TopDocs hit = new IndexSearcher(nrt).Search(new TermQuery(new Term(Key, id)), 1);
                    if (hit.TotalHits > 0) current = JObject.Parse(nrt.Document(hit.ScoreDocs[0].Doc).Get(JsonField));
                }
                JObject merged = (JObject)current?.DeepClone() ?? new JObject { [Key] = keyValue.DeepClone() };
                foreach (JProperty p in doc.Properties()) ApplyField(merged, p);
                doc = merged;
            }
            writer.UpdateDocument(new Term(Key, id), ToLucene(doc));
            written[id] = doc;
        }

        // A field given as {"set": value} replaces the stored value ({"set": null} removes it); any other replaces it as given.
        static void ApplyField(JObject doc, JProperty p)
        {
            if (!(p.Value is JObject op && op.ContainsKey("set")))
                doc[p.Name] = p.Value.DeepClone();
            else if (op["set"].Type == JTokenType.Null)
                doc.Remove(p.Name);
            else
                doc[p.Name] = op["set"].DeepClone();
        }

        void Commit()
        {
            writer.Commit();
            searchers.MaybeRefreshBlocking();
        }

        // Commits pending changes and holds the commit so its files stay on disk for copying.
        public void TakeCommitPoint()
        {
            lock (sync)
            {
                Commit();
                held.Add(snapshots.Snapshot());
            }
        }

        public void ReleaseCommitPoints()
        {
            lock (sync)
            {
                foreach (IndexCommit c in held) snapshots.Release(c);
                held.Clear();
                writer.DeleteUnusedFiles();
            }
        }

        // ---- select ----
        sealed class Parser : QueryParser
        {
            readonly FieldInfos infos;
            readonly HashSet<string> text;

            public Parser(FieldInfos infos, HashSet<string> text, string df, Analyzer a) : base(V, df, a)
            {
                this.infos = infos;
                this.text = text;
                AllowLeadingWildcard = true;
            }

            static bool Num(string s, out double? d)
            {
                d = null;
                if (s == null || s == "*") return true;
                bool ok = double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double x);
                d = x;
                return ok;
            }

            protected override Query GetRangeQuery(string field, string part1, string part2, bool startInclusive, bool endInclusive)
            {
                if (infos.FieldInfo(field + "$n") != null && Num(part1, out double? a) && Num(part2, out double? b) && (a != null || b != null))
                    return NumericRangeQuery.NewDoubleRange(field + "$n", a, b, startInclusive, endInclusive);
                LowercaseExpandedTerms = text.Contains(field);
                return base.GetRangeQuery(field, part1 == "*" ? null : part1, part2 == "*" ? null : part2, startInclusive, endInclusive);
            }

            protected override Query GetPrefixQuery(string field, string termStr)
            {
                LowercaseExpandedTerms = text.Contains(field);
                return base.GetPrefixQuery(field, termStr);
            }

            protected override Query GetWildcardQuery(string field, string termStr)
            {
                LowercaseExpandedTerms = text.Contains(field);
                return base.GetWildcardQuery(field, termStr);
            }
        }

        /// <summary>
        /// The default field is always the first text field, and the request's df and q.op are not
        /// read, unlike Solr, which takes them from the request.
        /// </summary>
        Parser NewParser(FieldInfos infos) => new Parser(infos, textFields, textFields.First(), analyzer);

        // A query of only negative clauses matches everything but those (as Solr does).
        static Query Fix(Query q)
        {
            if (q is BooleanQuery bq)
            {
                foreach (BooleanClause c in bq.Clauses) Fix(c.Query);
                if (bq.Clauses.Count > 0 && bq.Clauses.All(c => c.Occur == Occur.MUST_NOT)) bq.Add(new MatchAllDocsQuery(), Occur.MUST);
            }
            return q;
        }

        public JObject Select(List<KeyValuePair<string, string>> p)
        {
            string Get(string name) => p.LastOrDefault(kv => kv.Key == name).Value;
            IEnumerable<string> All(string name) => p.Where(kv => kv.Key == name && !string.IsNullOrWhiteSpace(kv.Value)).Select(kv => kv.Value);
            int Int(string name, int def) => string.IsNullOrEmpty(Get(name)) ? def : int.Parse(Get(name), CultureInfo.InvariantCulture);

            IndexSearcher s = searchers.Acquire();
            try
            {
                FieldInfos infos = MultiFields.GetMergedFieldInfos(s.IndexReader);
                Parser parser = NewParser(infos);
                string q = Get("q");
                Query query = Fix(parser.Parse(string.IsNullOrWhiteSpace(q) ? "*:*" : q));

                int start = Int("start", 0), rows = Int("rows", 10);
                string cursor = Get("cursorMark");
                var sortFields = new List<SortField>();
                foreach (string part in (Get("sort") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    string[] t = part.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (t.Length != 2 || (t[1] != "asc" && t[1] != "desc")) throw new BadRequestException($"Can't determine a Sort Order (asc or desc) in sort spec '{part}'");
                    bool desc = t[1] == "desc";
                    // In this stub, sort=score desc sorts on a field named score rather than by
                    // relevance as Solr does.
                    if (infos.FieldInfo(t[0] + "$n") != null) sortFields.Add(new SortField(t[0] + "$n", SortFieldType.DOUBLE, desc));
                    else sortFields.Add(new SortField(t[0] + "$s", SortFieldType.STRING, desc));
                }
                // When the sort lacks the unique key, a cursor request gets it appended as a tie
                // breaker. Solr instead refuses a cursorMark whose sort lacks the uniqueKey.
                if (cursor != null && !sortFields.Any(f => f.Field == Key + "$s")) sortFields.Add(new SortField(Key + "$s", SortFieldType.STRING));
                Sort sort = sortFields.Count == 0 ? Sort.RELEVANCE : new Sort(sortFields.ToArray());

                TopDocs top;
                if (cursor != null && cursor != "*")
                {
                    JArray vals;
                    try { vals = JArray.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(cursor))); }
                    catch (Exception) { throw new BadRequestException($"Unable to parse 'cursorMark' after totem: value={cursor}"); }
                    if (vals.Count != sortFields.Count) throw new BadRequestException("cursorMark does not match the sort");
                    var after = sortFields.Select((f, i) => f.Type == SortFieldType.STRING ? (vals[i].Type == JTokenType.Null ? null : new BytesRef((string)vals[i]))
                        : (object)J2N.Numerics.Double.GetInstance((double)vals[i])).ToArray();
                    top = s.SearchAfter(new FieldDoc(int.MaxValue, float.NaN, after), query, Math.Max(1, rows), sort);
                    // With a cursor, start is ignored, also for cursorMark=* through the skip
                    // below. Solr rejects a cursorMark request whose start is not 0.
                    start = 0;
                }
                else top = s.Search(query, Math.Max(1, cursor != null ? rows : start + rows), sort);

                string[] fl = (Get("fl") ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                bool allFields = fl.Length == 0 || fl.Contains("*");
                ScoreDoc[] hits = top.ScoreDocs.Skip(cursor != null ? 0 : start).Take(rows).ToArray();
                var docs = new JArray();
                foreach (ScoreDoc h in hits)
                {
                    JObject d = JObject.Parse(s.Doc(h.Doc).Get(JsonField));
                    if (!allFields)
                        foreach (JProperty prop in d.Properties().ToList())
                            if (!fl.Any(f => f == prop.Name || (f.EndsWith("*") && prop.Name.StartsWith(f.TrimEnd('*'), StringComparison.Ordinal)))) prop.Remove();
                    docs.Add(d);
                }
                var result = new JObject { ["response"] = new JObject { ["numFound"] = top.TotalHits, ["start"] = start, ["docs"] = docs } };

                bool facet = Get("facet") == "true", stats = Get("stats") == "true";
                if (facet || stats)
                {
                    List<JObject> matched = s.Search(query, Math.Max(1, s.IndexReader.MaxDoc)).ScoreDocs
                        .Select(h => JObject.Parse(s.Doc(h.Doc).Get(JsonField))).ToList();
                    if (facet) result["facet_counts"] = Facets(s.IndexReader, matched, All("facet.field"), Int("facet.limit", 100), Int("facet.mincount", 0));
                    if (stats) result["stats"] = new JObject { ["stats_fields"] = new JObject(All("stats.field").Distinct().Select(f => new JProperty(f, Stats(matched, f)))) };
                }
                if (cursor != null)
                    result["nextCursorMark"] = hits.Length == 0 ? cursor : Convert.ToBase64String(Encoding.UTF8.GetBytes(new JArray(((FieldDoc)hits[^1]).Fields
                        .Select(v => v is BytesRef b ? new JValue(b.Utf8ToString()) : v == null ? JValue.CreateNull() : new JValue(Convert.ToDouble(v, CultureInfo.InvariantCulture)))).ToString(Formatting.None)));
                return result;
            }
            finally { searchers.Release(s); }
        }

        JObject Facets(IndexReader reader, List<JObject> matched, IEnumerable<string> fields, int limit, int mincount)
        {
            var facetFields = new JObject();
            foreach (string f in fields.Distinct())
            {
                // For a text field the stub counts whole stored values, whereas Solr facets on the
                // field's indexed tokens.
                var counts = new Dictionary<string, long>();
                foreach (JObject d in matched)
                    foreach (JToken v in Values(d[f]))
                        counts[Str(v)] = counts.GetValueOrDefault(Str(v)) + 1;
                Terms terms = mincount <= 0 && !textFields.Contains(f) ? MultiFields.GetTerms(reader, f) : null;
                if (terms != null)
                {
                    TermsEnum te = terms.GetEnumerator();
                    while (te.MoveNext()) counts.TryAdd(te.Term.Utf8ToString(), 0);
                }
                var arr = new JArray();
                // Buckets are always ordered by count, then by term. facet.sort is not read here,
                // and Solr orders by term alone when facet.limit is negative.
                foreach (var kv in counts.Where(kv => kv.Value >= mincount).OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key, StringComparer.Ordinal)
                             .Take(limit < 0 ? int.MaxValue : limit))
                {
                    arr.Add(kv.Key);
                    arr.Add(kv.Value);
                }
                facetFields[f] = arr;
            }
            return new JObject { ["facet_queries"] = new JObject(), ["facet_fields"] = facetFields };
        }

        static JObject Stats(List<JObject> matched, string f)
        {
            double sum = 0;
            long count = 0;
            foreach (JObject d in matched)
            {
                foreach (JToken v in Values(d[f]))
                {
                    if (!IsNum(Str(v), out double x)) continue;
                    count++;
                    sum += x;
                }
            }
            // Only count and sum are returned. Solr's stats component also gives min, max, mean,
            // missing, sumOfSquares and stddev.
            return new JObject { ["count"] = count, ["sum"] = sum };
        }
    }
}
