using System;
using System.Collections.Generic;
using System.Linq;
using AppMsg;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using IndexingMsg;
using Newtonsoft.Json.Linq;
using Pelvevel.InfoRetrieval;
using Pelvevel.InfoRetrieval.Constants;
using com.pelvevel.biz.common;
using static DM2ContentIndexingMsg.CVSearchConstants;
using GlobalInitializer = com.pelvevel.biz.legacy.GlobalInitializer;
using NameValueMap = AppMsg.NameValueMap;
using NameValueMaps = AppMsg.NameValueMaps;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Search criteria bound to one subclient's central index documents (one document per item,
    /// keyed by CONTENTID) on the given index servers. One instance serves one request and keeps
    /// what the item lookups found for the later insert and response steps.
    /// </summary>
    public partial class CentralIndexSearchCriteria : SolrBaseSearchCriteria
    {
        private const string CI_URL = "CI_URL";
        private const string FILE_FOLDER = "FILE_FOLDER";
        private const string DATA_TYPE = Constants.DATA_TYPE_KEY;
        private const string CISTATE = Constants.CISTATE_KEY;
        private const string DATE_DELETED = Constants.DATE_DELETED_KEY;
        private const string APPID = "APPID";
        private const string CV_TURBO_GUID = Constants.CV_TURBO_GUID_KEY;

        /// <summary>
        /// Rows read per page when all matching documents are needed.
        /// </summary>
        private const int PageRows = 1000;

        /// <summary>
        /// Longest total length of the values put into one query, so the select URL stays short.
        /// </summary>
        private const int MaxQueryValueChars = 1500;

        private static readonly string[] ItemFields = { SolrMetaField.CONTENTID, SolrMetaField.PARENT_GUID, CI_URL, DATA_TYPE, CISTATE };

        private PathImpl pathImpl;

        // State of one FetchGUID request, kept between SearchGUIDs, InsertDocuments and
        // PopulateAllDocuments: the documents known by path, the paths that existed before, and the
        // parent guids the request gave.
        private Dictionary<string, IndexItem> knownItems;
        private HashSet<string> existingPaths;
        private Dictionary<string, string> givenParentGuids;

        public CentralIndexSearchCriteria(int subclientId, List<CIServer> servers)
        {
            apid = subclientId;
            QueryLayer = new SolrQueryLayer();
            InitSearchEngine(servers);
        }

        public int DataSourceId { get; set; }
        public string DataSourceName { get; set; }
        public string DataSourceType { get; set; }

        /// <summary>
        /// The criteria for the subclient's documents on the given servers, with the query layer of
        /// the subclient's role (or of engineType when given). Subclient 0 with an engine type
        /// addresses every subclient of that role.
        /// </summary>
        public static CentralIndexSearchCriteria Create(int subclientId, List<CIServer> servers, int indexedDataType = 0,
            bool isSingletonWS = false, AnalyticsEngineType engineType = default)
        {
            if (servers == null || servers.Count == 0)
            {
                throw new CustomException(CVResponse.CentralIndexErrorIndexServerNoRecords,
                    string.Format("No index server is known for subclient [{0}]", subclientId));
            }
            string role = (engineType != AnalyticsEngineType.UNKNOWN_ENGINE_TYPE || subclientId == 0)
                ? SearchUtils.GetRoleName(engineType) : SearchUtils.GetRoleName(subclientId);
            CentralIndexSearchCriteria criteria = new CentralIndexSearchCriteria(subclientId, servers);
            if (RoleQueryLayers.TryGetValue(role, out QueryLayerType layerType))
            {
                criteria.queryLayerType = layerType;
            }
            criteria.IsCloudMode = AnalyticsEngineImpl.IsCloudMode(servers[0].cloudID);
            criteria.QueryLayer = QueryLayerFactory.GetQueryLayer(SearchProvider.SOLR, criteria.queryLayerType, criteria.IsCloudMode, criteria.GetIsMultiNode())
                ?? new SolrQueryLayer();
            criteria.InitSearchEngine(servers);
            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:Create", LogLevel.VERBOSE,
                "Subclient [{0}], role [{1}], collection [{2}] on [{3}]", subclientId, role, servers[0].collectionName, servers[0].cIServerURL);
            return criteria;
        }

        /// <summary>
        /// Finds the live documents for the given paths, and for the items keyed by path whose
        /// parent guid is given (found when their document has that parent). Returns the documents
        /// found by this call, keyed by path; the first call takes the path comparer of
        /// itemsWithParentGuid.
        /// </summary>
        public Dictionary<string, IndexItem> SearchGUIDs(List<string> paths, Dictionary<string, IndexItem> itemsWithParentGuid)
        {
            EnsureRequestState(itemsWithParentGuid?.Comparer);
            Dictionary<string, IndexItem> found = new Dictionary<string, IndexItem>(knownItems.Comparer);
            if (paths != null && paths.Count > 0)
            {
                foreach (JObject doc in FindDocs(CI_URL, paths, LiveClause(), ItemFields))
                {
                    RememberItem(doc, found);
                }
            }
            if (itemsWithParentGuid != null && itemsWithParentGuid.Count > 0)
            {
                Dictionary<string, IndexItem> byPath = new Dictionary<string, IndexItem>(itemsWithParentGuid, knownItems.Comparer);
                foreach (KeyValuePair<string, IndexItem> item in byPath)
                {
                    givenParentGuids[item.Key] = item.Value.ParentGuid;
                }
                foreach (JObject doc in FindDocs(CI_URL, byPath.Keys.ToList(), LiveClause(), ItemFields))
                {
                    if (byPath.TryGetValue(Field(doc, CI_URL), out IndexItem item) && item.ParentGuid == Field(doc, SolrMetaField.PARENT_GUID))
                    {
                        RememberItem(doc, found);
                    }
                }
            }
            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:SearchGUIDs", LogLevel.DETAIL, "Found [{0}] existing item(s)", found.Count);
            return found;
        }

        /// <summary>
        /// Creates the documents of the given folders (parents first) and files with their
        /// properties keyed by path; commits when commit is set. An item already known is skipped,
        /// or with METADATA_ONLY gets its properties set; one known with another data type (or a
        /// parent that is a file) throws ExistingFilePathException. externalGuids give the guid of a
        /// new item.
        /// </summary>
        public void InsertDocuments(List<string> files, List<string> folders, Dictionary<string, AppMsg.NameValueMaps> properties,
            string tranClientId, bool commit, bool isAdhocRestore, IndexingOptions indexingOptions, IndexOperationType opType,
            Dictionary<string, string> externalGuids)
        {
            EnsureRequestState(properties.Comparer);
            bool metadataOnly = indexingOptions != null && indexingOptions.updateType == IndexUpdateType.METADATA_ONLY;
            int.TryParse(tranClientId, out int clientId);
            JArray docs = new JArray();
            foreach (string folder in folders.OrderBy(f => f.Count(c => c == GetPathImpl().PathSeparator[0])))
            {
                AddItemDocument(docs, folder, (int)DataType.FOLDER, properties, clientId, metadataOnly, null);
            }
            foreach (string file in files)
            {
                externalGuids.TryGetValue(file, out string externalGuid);
                AddItemDocument(docs, file, (int)DataType.FILE, properties, clientId, metadataOnly, externalGuid);
            }
            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:InsertDocuments", LogLevel.DETAIL,
                "Writing [{0}] document(s) for subclient [{1}], commit [{2}]", docs.Count, apid, commit);
            Write(docs, commit);
        }

        /// <summary>
        /// Fills resp.indexItems (never left null) with the requested paths, or with every known
        /// document when responseItems is empty. True when a requested path already existed.
        /// </summary>
        public bool PopulateAllDocuments(Dictionary<string, ResponseItem> responseItems, CVCentralIndexItemResp resp)
        {
            resp.indexItems ??= new List<CVCentralIndexItem>();
            if (knownItems == null)
            {
                return false;
            }
            bool existed = false;
            if (responseItems != null && responseItems.Count > 0)
            {
                foreach (KeyValuePair<string, ResponseItem> requested in responseItems)
                {
                    if (knownItems.TryGetValue(requested.Key, out IndexItem item))
                    {
                        existed |= existingPaths.Contains(requested.Key);
                        resp.indexItems.Add(ToResponseItem(requested.Key, item, requested.Value.ProcessingInfo as string));
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<string, IndexItem> item in knownItems)
                {
                    resp.indexItems.Add(ToResponseItem(item.Key, item.Value, null));
                }
            }
            return existed;
        }

        /// <summary>
        /// Sets the items' custom properties on the documents each item matches: by guid, by its
        /// oldProperties (all must match), or by the key field (CONTENTID, CV_TURBO_GUID) among its
        /// properties. An empty value removes the field. For a user request on a subclient with
        /// permissions enabled, an item that inherits (INHERIT_FROM_PARENT of the request, else of
        /// the document, true by default) takes every permission field of its parent folder.
        /// </summary>
        public void UpdateIndex(CVCentralIndexItemReq req, bool isUserRequest)
        {
            bool permissionsEnabled = isUserRequest && PermissionHelper.IsPermissionsEnabled(apid);
            JArray updates = new JArray();
            List<Tuple<JObject, string>> inheriting = new List<Tuple<JObject, string>>();
            foreach (CVCentralIndexItem item in req.indexItems ?? new List<CVCentralIndexItem>())
            {
                foreach (JObject doc in FindMatchedDocs(item, SolrMetaField.CONTENTID, SolrMetaField.PARENT_GUID, Constants.INHERIT_FROM_PARENT))
                {
                    JObject update = SetFields(Field(doc, SolrMetaField.CONTENTID), item.customProperties, false);
                    string inherit = CentralIndexHelper.getProp(item, Constants.INHERIT_FROM_PARENT, null) ?? Field(doc, Constants.INHERIT_FROM_PARENT) ?? "true";
                    string parentGuid = Field(doc, SolrMetaField.PARENT_GUID);
                    if (permissionsEnabled && string.IsNullOrEmpty(parentGuid) == false && string.Equals(inherit, "true", StringComparison.OrdinalIgnoreCase))
                    {
                        inheriting.Add(Tuple.Create(update, parentGuid));
                    }
                    updates.Add(update);
                }
            }
            if (inheriting.Count > 0)
            {
                List<string> fields = new List<string>(PermissionHelper.PermissionFields) { SolrMetaField.CONTENTID };
                Dictionary<string, JObject> parents = FindDocs(SolrMetaField.CONTENTID, inheriting.Select(i => i.Item2).ToList(), null, fields.ToArray())
                    .GroupBy(d => Field(d, SolrMetaField.CONTENTID)).ToDictionary(g => g.Key, g => g.First());
                foreach (Tuple<JObject, string> child in inheriting.Where(i => parents.ContainsKey(i.Item2)))
                {
                    foreach (string field in PermissionHelper.PermissionFields)
                    {
                        child.Item1[field] = new JObject { ["set"] = parents[child.Item2][field]?.DeepClone() };
                    }
                }
            }
            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:UpdateIndex", LogLevel.DETAIL,
                "Updating [{0}] document(s), [{1}] inheriting permissions", updates.Count, inheriting.Count);
            Write(updates, !req.noCommit);
        }

        /// <summary>
        /// The given fields of the documents with the given guids, or the live ones at the given
        /// folder paths, keyed by guid and by path: folderPath is the document's own path,
        /// shareDetails comes from the permission fields.
        /// </summary>
        public Dictionary<string, GResultItem> RetrieveCurrentMetadata(List<string> parentGuids, List<string> folderPaths, List<string> fields)
        {
            string[] fl = fields.Union(new[] { SolrMetaField.CONTENTID, CI_URL }).ToArray();
            Dictionary<string, GResultItem> result = new Dictionary<string, GResultItem>(PickComparer(folderPaths));
            List<JObject> docs = FindDocs(SolrMetaField.CONTENTID, parentGuids, null, fl);
            docs.AddRange(FindDocs(CI_URL, folderPaths, LiveClause(), fl));
            bool withPermissions = fields.Intersect(PermissionHelper.PermissionFields).Any();
            foreach (JObject doc in docs)
            {
                GResultItem item = new GResultItem
                {
                    documentId = Field(doc, SolrMetaField.CONTENTID),
                    folderPath = Field(doc, CI_URL),
                    shareDetails = withPermissions ? ToShareDetails(doc) : null
                };
                result[item.documentId] = item;
                if (item.folderPath != null)
                {
                    result[item.folderPath] = item;
                }
            }
            return result;
        }

        /// <summary>
        /// Brings the soft-deleted items (and what was deleted with a folder) back to live.
        /// ExistingFilePathException when a live item holds the path of one of them.
        /// </summary>
        public void RestoreDeletedItems(CVCentralIndexItemReq req)
        {
            string softDeleted = StateClause(Constants.CI_STATE_SOFT_DELETED, Constants.CI_STATE_RECURSIVE_SOFT_DELETED);
            List<JObject> docs = FindDocs(SolrMetaField.CONTENTID, ItemGuids(req), softDeleted, SolrMetaField.CONTENTID, CI_URL, DATA_TYPE);
            JObject holder = FindDocs(CI_URL, docs.Select(d => Field(d, CI_URL)).ToList(), LiveClause(), CI_URL).FirstOrDefault();
            if (holder != null)
            {
                throw new ExistingFilePathException(string.Format("A live item already exists at path [{0}]", Field(holder, CI_URL)));
            }
            docs.AddRange(FindDescendants(docs, StateClause(Constants.CI_STATE_RECURSIVE_SOFT_DELETED)));
            JArray updates = new JArray(docs.Select(d => new JObject
            {
                [SolrMetaField.CONTENTID] = Field(d, SolrMetaField.CONTENTID),
                [CISTATE] = new JObject { ["set"] = Constants.CI_STATE_SUCCESS_EDGE },
                [DATE_DELETED] = new JObject { ["set"] = null }
            }));
            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:RestoreDeletedItems", LogLevel.DETAIL, "Restoring [{0}] document(s)", updates.Count);
            Write(updates, !req.noCommit);
        }

        /// <summary>
        /// Walks from each item along fromField to toField (e.g. CONTENTID to PARENT_GUID) and
        /// returns the chain, nearest first unless topToBottom; the item itself only with
        /// includeCurrentItem, deleted items only with includeDeletedItems (the walk goes on
        /// through them either way).
        /// </summary>
        public CVCentralIndexItemResp GetAllNodes(CVCentralIndexItemReq req, string fromField, string toField,
            bool includeCurrentItem, bool topToBottom, bool includeDeletedItems)
        {
            CVCentralIndexItemResp resp = new CVCentralIndexItemResp { indexItems = new List<CVCentralIndexItem>() };
            string[] fields = ItemFields.Union(new[] { fromField, toField }).ToArray();
            foreach (CVCentralIndexItem item in req.indexItems ?? new List<CVCentralIndexItem>())
            {
                List<CVCentralIndexItem> chain = new List<CVCentralIndexItem>();
                string value = item.guid;
                HashSet<string> visited = new HashSet<string>();
                while (string.IsNullOrEmpty(value) == false && visited.Add(value))
                {
                    JObject doc = FindDocs(fromField, new List<string> { value }, null, fields).FirstOrDefault();
                    if (doc == null)
                    {
                        break;
                    }
                    if ((visited.Count > 1 || includeCurrentItem) && (includeDeletedItems || IsDeleted(doc) == false))
                    {
                        chain.Add(ToResponseItem(Field(doc, CI_URL), ToIndexItem(doc), null));
                    }
                    value = Field(doc, toField);
                }
                if (topToBottom)
                {
                    chain.Reverse();
                }
                resp.indexItems.AddRange(chain);
            }
            return resp;
        }

        /// <summary>
        /// Soft-deletes the live items (CI_STATE_SOFT_DELETED) and everything live under a deleted
        /// folder (CI_STATE_RECURSIVE_SOFT_DELETED), with DATE_DELETED now.
        /// </summary>
        public void DeleteItems(CVCentralIndexItemReq req)
        {
            List<JObject> docs = FindDocs(SolrMetaField.CONTENTID, ItemGuids(req), LiveClause(), SolrMetaField.CONTENTID, DATA_TYPE);
            List<JObject> descendants = FindDescendants(docs, LiveClause());
            long now = Pelvevel.Utils.Helpers.DateTimeToUnixTime(DateTime.Now);
            JArray updates = new JArray(docs.Select(d => SetState(d, Constants.CI_STATE_SOFT_DELETED, now))
                .Concat(descendants.Select(d => SetState(d, Constants.CI_STATE_RECURSIVE_SOFT_DELETED, now))));
            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:DeleteItems", LogLevel.DETAIL,
                "Deleting [{0}] item(s) and [{1}] item(s) under them", docs.Count, descendants.Count);
            Write(updates, !req.noCommit);
        }

        /// <summary>
        /// Hides the items and everything under a hidden folder (CI_STATE_DELETED, DATE_DELETED
        /// now): reads of live items no longer see them.
        /// </summary>
        public void HideItems(CVCentralIndexItemReq req)
        {
            string notHidden = "-" + StateClause(Constants.CI_STATE_DELETED);
            List<JObject> docs = FindDocs(SolrMetaField.CONTENTID, ItemGuids(req), notHidden, SolrMetaField.CONTENTID, DATA_TYPE);
            docs.AddRange(FindDescendants(docs, notHidden));
            long now = Pelvevel.Utils.Helpers.DateTimeToUnixTime(DateTime.Now);
            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:HideItems", LogLevel.DETAIL, "Hiding [{0}] item(s)", docs.Count);
            Write(new JArray(docs.Select(d => SetState(d, Constants.CI_STATE_DELETED, now))), !req.noCommit);
        }

        /// <summary>
        /// Removes the deleted, soft-deleted and hidden documents of the subclient from the index.
        /// </summary>
        public void PruneDeletedItems(CVCentralIndexItemReq req)
        {
            string query = QueryLayer.BuildQuery(new List<string> { AppIdClause(), StateClause(DeletedStates) }, QueryOperator.AND);
            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:PruneDeletedItems", LogLevel.DETAIL, "Deleting by query [{0}]", query);
            SolrLayer.Update(new JObject { ["delete"] = new JObject { ["query"] = query } }, !req.noCommit);
        }

        /// <summary>
        /// Sets each field named in the items' custom properties to null on the matched documents.
        /// </summary>
        public void DeleteProperties(CVCentralIndexItemReq req)
        {
            JArray updates = new JArray();
            foreach (CVCentralIndexItem item in req.indexItems ?? new List<CVCentralIndexItem>())
            {
                foreach (JObject doc in FindMatchedDocs(item, SolrMetaField.CONTENTID))
                {
                    updates.Add(SetFields(Field(doc, SolrMetaField.CONTENTID), item.customProperties, true));
                }
            }
            Write(updates, !req.noCommit);
        }

        /// <summary>
        /// Writes the transaction's items as one upsert and commits once. For a synthetic full
        /// (BFSDIAG_APPLY_IDX_COMPACTION) the subclient's documents the transaction does not hold
        /// are removed.
        /// </summary>
        public void SubmitTransaction(CVCentralIndexItemReq req)
        {
            JArray docs = ToItemDocuments(req);
            if (docs.Count > 0)
            {
                SolrLayer.Update(docs, false);
            }
            if (req.opType == IndexOperationType.BFSDIAG_APPLY_IDX_COMPACTION)
            {
                HashSet<string> held = new HashSet<string>(docs.Select(d => Field((JObject)d, SolrMetaField.CONTENTID)));
                List<string> stale = FindDocs(new List<string> { AppIdClause() }, SolrMetaField.CONTENTID)
                    .Select(d => Field(d, SolrMetaField.CONTENTID)).Where(id => held.Contains(id) == false).ToList();
                GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:SubmitTransaction", LogLevel.DETAIL,
                    "Transaction [{0}]: removing [{1}] document(s) it does not hold", req.transactionID, stale.Count);
                if (stale.Count > 0)
                {
                    SolrLayer.Update(new JObject { ["delete"] = new JArray(stale) }, false);
                }
            }
            Write(new JArray(), !req.noCommit);
        }

        /// <summary>
        /// Applies the retention rules: each item's custom properties name a Unix-time field of the
        /// documents (DATE_DELETED, MODIFIEDTIME ...) and the days its value is kept; a document
        /// whose fields are all older than that for one item is past retention. With
        /// VersionFlags.HIDE those documents are hidden, otherwise removed. Subclient 0 applies the
        /// rules to every subclient on the servers.
        /// </summary>
        public void ProcessRetentionRules(CVCentralIndexItemReq req)
        {
            bool hide = req.indexingOptions == null || req.indexingOptions.versionFlag == VersionFlags.HIDE;
            long now = Pelvevel.Utils.Helpers.DateTimeToUnixTime(DateTime.Now);
            foreach (CVCentralIndexItem item in req.indexItems ?? new List<CVCentralIndexItem>())
            {
                if (item.customProperties?.nameValues == null || item.customProperties.nameValues.Count == 0)
                {
                    throw new ArgumentException("No rules specified");
                }
                List<string> clauses = new List<string> { AppIdClause() };
                foreach (NameValueMap rule in item.customProperties.nameValues)
                {
                    if (int.TryParse(rule.value, out int days) == false || days < 0)
                    {
                        throw new ArgumentException(string.Format("Invalid retention days [{0}] for [{1}]", rule.value, rule.name));
                    }
                    clauses.Add(rule.name + ":[* TO " + (now - days * 86400L) + "]");
                }
                GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:ProcessRetentionRules", LogLevel.DETAIL,
                    "Subclient [{0}]: {1} items past retention [{2}]", apid, hide ? "hiding" : "removing", string.Join(" AND ", clauses));
                if (hide)
                {
                    clauses.Add("-" + StateClause(Constants.CI_STATE_DELETED));
                    Write(new JArray(FindDocs(clauses, SolrMetaField.CONTENTID, DATE_DELETED).Select(d => new JObject
                    {
                        [SolrMetaField.CONTENTID] = Field(d, SolrMetaField.CONTENTID),
                        [CISTATE] = new JObject { ["set"] = Constants.CI_STATE_DELETED },
                        [DATE_DELETED] = new JObject { ["set"] = d[DATE_DELETED]?.DeepClone() ?? now }
                    })), false);
                }
                else
                {
                    SolrLayer.Update(new JObject { ["delete"] = new JObject { ["query"] = QueryLayer.BuildQuery(clauses, QueryOperator.AND) } }, false);
                }
            }
            Write(new JArray(), !req.noCommit);
        }

        /// <summary>
        /// Throws ExistingFilePathException when a target path is taken by another live item or a
        /// folder would move into its own subtree.
        /// </summary>
        public void ValidateRequest(CVCentralIndexItemReq req)
        {
            foreach (Tuple<JObject, string, string> move in ResolveMoves(req, null))
            {
                string oldPath = Field(move.Item1, CI_URL);
                JObject holder = FindDocs(CI_URL, new List<string> { move.Item2 }, LiveClause(), SolrMetaField.CONTENTID, CI_URL)
                    .FirstOrDefault(d => Field(d, SolrMetaField.CONTENTID) != Field(move.Item1, SolrMetaField.CONTENTID));
                if (holder != null)
                {
                    throw new ExistingFilePathException(string.Format("A live item already exists at path [{0}]", move.Item2));
                }
                if (IsFolder(move.Item1) && oldPath != null && move.Item2.StartsWith(oldPath + GetPathImpl().PathSeparator, StringComparison.Ordinal))
                {
                    throw new ExistingFilePathException(string.Format("Folder [{0}] cannot move under itself to [{1}]", oldPath, move.Item2));
                }
            }
        }

        /// <summary>
        /// Upserts the items' documents (keyed by guid, else by a CONTENTID property). An empty
        /// item list only commits. Commits when allowCommit is set and the request does not say
        /// noCommit.
        /// </summary>
        public void InsertNewItems(CVCentralIndexItemReq req, bool skipNonBackupMetadata, bool allowCommit,
            Dictionary<string, string> extraParams = null)
        {
            JArray docs = ToItemDocuments(req);
            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:InsertNewItems", LogLevel.DETAIL,
                "Writing [{0}] document(s) for subclient [{1}]", docs.Count, apid);
            Write(docs, allowCommit && !req.noCommit);
        }

        /// <summary>
        /// Moves or renames the items (by guid) to their itemPath, or with useParentGuid to the
        /// file name of itemPath under their given parentGuid: CI_URL, FILE_FOLDER and PARENT_GUID
        /// of the item are rewritten and, for a folder, the paths of everything under it.
        /// </summary>
        public void UpdatePath(CVCentralIndexItemReq req, bool isFolderUpdate = true, bool useParentGuid = false)
        {
            JArray updates = new JArray();
            foreach (Tuple<JObject, string, string> move in ResolveMoves(req, useParentGuid))
            {
                string oldPath = Field(move.Item1, CI_URL);
                updates.Add(SetPath(Field(move.Item1, SolrMetaField.CONTENTID), move.Item2, move.Item3));
                if (IsFolder(move.Item1) && oldPath != null)
                {
                    foreach (JObject child in FindDescendants(new List<JObject> { move.Item1 }, null, CI_URL))
                    {
                        string childPath = Field(child, CI_URL);
                        if (childPath != null && childPath.StartsWith(oldPath, StringComparison.Ordinal))
                        {
                            updates.Add(SetPath(Field(child, SolrMetaField.CONTENTID), move.Item2 + childPath.Substring(oldPath.Length), null));
                        }
                    }
                }
            }
            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:UpdatePath", LogLevel.DETAIL, "Rewriting the path of [{0}] document(s)", updates.Count);
            Write(updates, !req.noCommit);
        }

        /// <summary>
        /// Removes every document that matches the items' custom properties (APPID) from the index,
        /// on each of the servers.
        /// </summary>
        public void DropSubclientItemsFromIndex(CVCentralIndexItemReq req)
        {
            foreach (CVCentralIndexItem item in req.indexItems ?? new List<CVCentralIndexItem>())
            {
                List<string> clauses = (item.customProperties?.nameValues ?? new List<NameValueMap>())
                    .Where(nv => string.IsNullOrEmpty(nv.value) == false)
                    .Select(nv => QueryLayer.BuildQuery(nv.name, new List<string> { nv.value })).ToList();
                if (clauses.Count == 0)
                {
                    continue;
                }
                string query = QueryLayer.BuildQuery(clauses, QueryOperator.AND);
                foreach (CIServer server in ciServers)
                {
                    GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:DropSubclientItemsFromIndex", LogLevel.BRIEF,
                        "Deleting [{0}] from [{1}] on [{2}]", query, server.collectionName, server.cIServerURL);
                    new SolrQueryLayer { Servers = new List<CIServer> { server } }
                        .Update(new JObject { ["delete"] = new JObject { ["query"] = query } }, true);
                }
            }
        }

        /// <summary>
        /// The next batch (at most batchSize) of items still to be content indexed: the subclient's
        /// live files whose CI_STATUS is not success.
        /// </summary>
        public CVSearchResp FindItemsForCI(CVCentralIndexItemReq req, int batchSize)
        {
            QueryLayer.Fields = new List<string>();
            QueryLayer.SortFields = new Dictionary<string, int>();
            return QueryLayer.Execute(QueryLayer.BuildQuery(new List<string>
            {
                AppIdClause(), LiveClause(), DATA_TYPE + ":" + (int)DataType.FILE,
                "-" + Constants.CI_STATUS_KEY + ":" + (int)global::com.pelvevel.biz.com.pelvevel.biz.CentralIndex.CIStatus.CiSuccess,
            }, QueryOperator.AND), batchSize);
        }

        protected SolrQueryLayer SolrLayer
        {
            get { return (SolrQueryLayer)QueryLayer; }
        }

        private PathImpl GetPathImpl()
        {
            return pathImpl ??= new PathImpl(new dmClient().GetDelimiter(apid));
        }

        /// <summary>
        /// The rule FetchGUID picks its comparer with: the first path holding a backslash keeps
        /// case-insensitive matching, the first holding a slash makes it case-sensitive.
        /// </summary>
        private static StringComparer PickComparer(IEnumerable<string> paths)
        {
            foreach (string path in paths ?? Enumerable.Empty<string>())
            {
                if (path != null && path.Contains(@"\"))
                {
                    break;
                }
                if (path != null && path.Contains("/"))
                {
                    return StringComparer.CurrentCulture;
                }
            }
            return StringComparer.OrdinalIgnoreCase;
        }

        private void EnsureRequestState(IEqualityComparer<string> comparer)
        {
            if (knownItems == null)
            {
                knownItems = new Dictionary<string, IndexItem>(comparer);
                existingPaths = new HashSet<string>(comparer);
                givenParentGuids = new Dictionary<string, string>(comparer);
            }
        }

        private void RememberItem(JObject doc, Dictionary<string, IndexItem> found)
        {
            string path = Field(doc, CI_URL);
            if (path == null || found.ContainsKey(path))
            {
                return;
            }
            found[path] = knownItems[path] = ToIndexItem(doc);
            existingPaths.Add(path);
        }

        private void AddItemDocument(JArray docs, string path, int dataType, Dictionary<string, NameValueMaps> properties, int clientId,
            bool metadataOnly, string externalGuid)
        {
            properties.TryGetValue(path, out NameValueMaps props);
            if (knownItems.TryGetValue(path, out IndexItem existing))
            {
                if (existing.DataType != dataType)
                {
                    throw new ExistingFilePathException(string.Format("Path [{0}] exists with data type [{1}]", path, existing.DataType));
                }
                if (metadataOnly && props != null)
                {
                    docs.Add(SetFields(existing.DocumentID, props, false));
                }
                return;
            }
            string folder = GetPathImpl().GetDirectoryName(path);
            givenParentGuids.TryGetValue(path, out string parentGuid);
            if (parentGuid == null && knownItems.TryGetValue(folder, out IndexItem parent))
            {
                if (parent.DataType != (int)DataType.FOLDER)
                {
                    throw new ExistingFilePathException(string.Format("Parent [{0}] of [{1}] is not a folder", folder, path));
                }
                parentGuid = parent.DocumentID;
            }
            string guid = string.IsNullOrEmpty(externalGuid) ? Guid.NewGuid().ToString() : externalGuid;
            JObject doc = ToDocument(guid, path, parentGuid, dataType, clientId);
            AddProperties(doc, props);
            docs.Add(doc);
            knownItems[path] = new IndexItem(parentGuid, dataType, false, false, null) { DocumentID = guid };
        }

        /// <summary>
        /// The full document of each request item: guid (else a CONTENTID property, else a new
        /// one), path fields when a path is given, the item's parent, data type and properties.
        /// </summary>
        private JArray ToItemDocuments(CVCentralIndexItemReq req)
        {
            JArray docs = new JArray();
            foreach (CVCentralIndexItem item in req.indexItems ?? new List<CVCentralIndexItem>())
            {
                string guid = string.IsNullOrEmpty(item.guid) ? CentralIndexHelper.getProp(item, SolrMetaField.CONTENTID, null) : item.guid;
                string path = item.itemPath?.TrimEnd('\\', '/');
                JObject doc = ToDocument(string.IsNullOrEmpty(guid) ? Guid.NewGuid().ToString() : guid, path, item.parentGuid, item.datatype, req.tranClientId);
                AddProperties(doc, item.customProperties);
                docs.Add(doc);
            }
            return docs;
        }

        private JObject ToDocument(string guid, string path, string parentGuid, int dataType, int clientId)
        {
            JObject doc = new JObject
            {
                [SolrMetaField.CONTENTID] = guid,
                [APPID] = apid,
                [CISTATE] = Constants.CI_STATE_SUCCESS_EDGE
            };
            if (string.IsNullOrEmpty(path) == false)
            {
                doc[CI_URL] = path;
                string folder = GetPathImpl().GetDirectoryName(path);
                if (string.IsNullOrEmpty(folder) == false)
                {
                    doc[FILE_FOLDER] = folder;
                }
            }
            if (string.IsNullOrEmpty(parentGuid) == false)
            {
                doc[SolrMetaField.PARENT_GUID] = parentGuid;
            }
            if (dataType != 0)
            {
                doc[DATA_TYPE] = dataType;
            }
            if (clientId > 0)
            {
                doc[SolrMetaField.CLIENT_ID] = clientId;
            }
            return doc;
        }

        private static void AddProperties(JObject doc, NameValueMaps props)
        {
            foreach (NameValueMap prop in props?.nameValues ?? new List<NameValueMap>())
            {
                if (string.IsNullOrEmpty(prop?.name) == false)
                {
                    doc[prop.name] = ToValue(prop);
                }
            }
        }

        private static JToken ToValue(NameValueMap prop)
        {
            if (prop.values != null && prop.values.Count > 0)
            {
                return new JArray(prop.values);
            }
            return string.IsNullOrEmpty(prop.value) ? JValue.CreateNull() : new JValue(prop.value);
        }

        /// <summary>
        /// An atomic update setting each property (null, that is removed, when empty or when
        /// clearAll is set). The document key itself is never set.
        /// </summary>
        internal static JObject SetFields(string guid, NameValueMaps props, bool clearAll)
        {
            JObject update = new JObject { [SolrMetaField.CONTENTID] = guid };
            foreach (NameValueMap prop in props?.nameValues ?? new List<NameValueMap>())
            {
                if (string.IsNullOrEmpty(prop?.name) == false && prop.name != SolrMetaField.CONTENTID)
                {
                    update[prop.name] = new JObject { ["set"] = clearAll ? JValue.CreateNull() : ToValue(prop) };
                }
            }
            return update;
        }

        private static JObject SetState(JObject doc, string state, long dateDeleted)
        {
            return new JObject
            {
                [SolrMetaField.CONTENTID] = Field(doc, SolrMetaField.CONTENTID),
                [CISTATE] = new JObject { ["set"] = state },
                [DATE_DELETED] = new JObject { ["set"] = dateDeleted }
            };
        }

        private JObject SetPath(string guid, string path, string parentGuid)
        {
            JObject update = new JObject
            {
                [SolrMetaField.CONTENTID] = guid,
                [CI_URL] = new JObject { ["set"] = path },
                [FILE_FOLDER] = new JObject { ["set"] = NullIfEmpty(GetPathImpl().GetDirectoryName(path)) }
            };
            if (parentGuid != null)
            {
                update[SolrMetaField.PARENT_GUID] = new JObject { ["set"] = NullIfEmpty(parentGuid) };
            }
            return update;
        }

        /// <summary>
        /// For each request item with a guid, its live document, its target path and its new parent
        /// guid: with useParentGuid the target is the file name under the given parent's path;
        /// otherwise itemPath, under the live folder at its directory (empty when there is none).
        /// Null for useParentGuid lets each item decide by whether it names a parent.
        /// </summary>
        private List<Tuple<JObject, string, string>> ResolveMoves(CVCentralIndexItemReq req, bool? useParentGuid)
        {
            List<Tuple<JObject, string, string>> moves = new List<Tuple<JObject, string, string>>();
            List<CVCentralIndexItem> items = (req.indexItems ?? new List<CVCentralIndexItem>())
                .Where(i => string.IsNullOrEmpty(i.guid) == false && string.IsNullOrEmpty(i.itemPath) == false).ToList();
            Dictionary<string, JObject> docs = FindDocs(SolrMetaField.CONTENTID, items.Select(i => i.guid).ToList(), LiveClause(), ItemFields)
                .GroupBy(d => Field(d, SolrMetaField.CONTENTID)).ToDictionary(g => g.Key, g => g.First());
            foreach (CVCentralIndexItem item in items.Where(i => docs.ContainsKey(i.guid)))
            {
                string path = item.itemPath.TrimEnd('\\', '/');
                string parentGuid;
                if (useParentGuid ?? item.parentGuid != null)
                {
                    parentGuid = item.parentGuid;
                    string parentPath = FindDocs(SolrMetaField.CONTENTID, new List<string> { parentGuid }, null, CI_URL).Select(d => Field(d, CI_URL)).FirstOrDefault();
                    path = GetPathImpl().CombinePath(parentPath, GetPathImpl().GetFileName(path));
                }
                else
                {
                    string folder = GetPathImpl().GetDirectoryName(path);
                    parentGuid = FindDocs(CI_URL, new List<string> { folder }, LiveClause(), SolrMetaField.CONTENTID)
                        .Select(d => Field(d, SolrMetaField.CONTENTID)).FirstOrDefault() ?? string.Empty;
                }
                moves.Add(Tuple.Create(docs[item.guid], path, parentGuid));
            }
            return moves;
        }

        /// <summary>
        /// The documents an update item addresses: by guid, by its oldProperties (an empty value
        /// matches a missing field), or by the key field among its properties. None when the item
        /// names no match.
        /// </summary>
        private List<JObject> FindMatchedDocs(CVCentralIndexItem item, params string[] fields)
        {
            List<string> clauses = new List<string> { AppIdClause() };
            if (string.IsNullOrEmpty(item.guid) == false)
            {
                clauses.Add(QueryLayer.BuildQuery(SolrMetaField.CONTENTID, new List<string> { item.guid }));
            }
            foreach (NameValueMap prop in item.oldProperties?.nameValues ?? new List<NameValueMap>())
            {
                List<string> values = prop.values != null && prop.values.Count > 0 ? prop.values : new List<string> { prop.value };
                string clause = QueryLayer.BuildQuery(prop.name, values);
                clauses.Add(string.IsNullOrEmpty(clause) ? "-" + prop.name + ":[* TO *]" : clause);
            }
            if (clauses.Count == 1)
            {
                string key = new[] { SolrMetaField.CONTENTID, CV_TURBO_GUID }.FirstOrDefault(k => string.IsNullOrEmpty(CentralIndexHelper.getProp(item, k, null)) == false);
                if (key == null)
                {
                    GlobalInitializer.getLogger().Error("CentralIndexSearchCriteria:FindMatchedDocs", "Item [{0}] names no document to update", item.itemPath);
                    return new List<JObject>();
                }
                clauses.Add(QueryLayer.BuildQuery(key, new List<string> { CentralIndexHelper.getProp(item, key, null) }));
            }
            return FindDocs(clauses, fields);
        }

        /// <summary>
        /// Everything under the given folders, walking PARENT_GUID down level by level; stateClause
        /// (when given) limits the documents taken and walked through.
        /// </summary>
        private List<JObject> FindDescendants(List<JObject> docs, string stateClause, params string[] fields)
        {
            string[] fl = fields.Union(new[] { SolrMetaField.CONTENTID, DATA_TYPE }).ToArray();
            List<JObject> all = new List<JObject>();
            List<string> folders = docs.Where(IsFolder).Select(d => Field(d, SolrMetaField.CONTENTID)).ToList();
            while (folders.Count > 0)
            {
                List<JObject> children = FindDocs(SolrMetaField.PARENT_GUID, folders, stateClause, fl);
                all.AddRange(children);
                folders = children.Where(IsFolder).Select(d => Field(d, SolrMetaField.CONTENTID)).ToList();
            }
            return all;
        }

        /// <summary>
        /// The subclient's documents whose field holds one of the values (and that match
        /// stateClause when given), read in as many queries as the values need. None for no values.
        /// </summary>
        private List<JObject> FindDocs(string field, List<string> values, string stateClause, params string[] fields)
        {
            List<JObject> docs = new List<JObject>();
            List<string> chunk = new List<string>();
            int chars = 0;
            foreach (string value in (values ?? new List<string>()).Where(v => string.IsNullOrEmpty(v) == false).Distinct())
            {
                chunk.Add(value);
                chars += value.Length;
                if (chars >= MaxQueryValueChars)
                {
                    docs.AddRange(FindDocs(new List<string> { QueryLayer.BuildQuery(field, chunk), AppIdClause(), stateClause }, fields));
                    chunk = new List<string>();
                    chars = 0;
                }
            }
            if (chunk.Count > 0)
            {
                docs.AddRange(FindDocs(new List<string> { QueryLayer.BuildQuery(field, chunk), AppIdClause(), stateClause }, fields));
            }
            return docs;
        }

        /// <summary>
        /// Every document matching all the clauses, with the given fields, from every server.
        /// </summary>
        private List<JObject> FindDocs(List<string> clauses, params string[] fields)
        {
            QueryLayer.Fields = fields.ToList();
            QueryLayer.SortFields = new Dictionary<string, int>();
            return SolrLayer.ExecuteAll(QueryLayer.BuildQuery(clauses, QueryOperator.AND), PageRows).ToList();
        }

        /// <summary>
        /// Sends the documents or updates, when there are any, and commits when asked.
        /// </summary>
        private void Write(JArray docs, bool commit)
        {
            if (docs.Count > 0 || commit)
            {
                SolrLayer.Update(docs, commit);
            }
        }

        /// <summary>
        /// The APPID filter every query carries; none for subclient 0 (every subclient of the role).
        /// </summary>
        protected string AppIdClause()
        {
            return apid == 0 ? null : APPID + ":" + apid;
        }

        private static bool IsDeleted(JObject doc)
        {
            return DeletedStates.Contains(Field(doc, CISTATE));
        }

        private static bool IsFolder(JObject doc)
        {
            return Field(doc, DATA_TYPE) == ((int)DataType.FOLDER).ToString();
        }

        private static IndexItem ToIndexItem(JObject doc)
        {
            int.TryParse(Field(doc, DATA_TYPE), out int dataType);
            return new IndexItem(Field(doc, SolrMetaField.PARENT_GUID), dataType, false, false, null)
            {
                DocumentID = Field(doc, SolrMetaField.CONTENTID)
            };
        }

        private static CVCentralIndexItem ToResponseItem(string path, IndexItem item, string processingInfo)
        {
            return new CVCentralIndexItem
            {
                itemPath = path,
                guid = item.DocumentID,
                parentGuid = item.ParentGuid,
                datatype = item.DataType,
                processingInfo = processingInfo
            };
        }

        private static ShareDetails ToShareDetails(JObject doc)
        {
            bool.TryParse(Field(doc, PermissionHelper.IS_PERMISSION_SET_FIELD), out bool isPermissionSet);
            return new ShareDetails
            {
                isPermissionSet = isPermissionSet,
                permissions = new SharePermissions { allow = ToShareControl(doc, true), deny = ToShareControl(doc, false) }
            };
        }

        private static ShareControl ToShareControl(JObject doc, bool allow)
        {
            return new ShareControl
            {
                view = new ShareEntity
                {
                    users = Field(doc, PermissionHelper.GetUserPermissionField(allow, true)),
                    groups = Field(doc, PermissionHelper.GetGroupPermissionField(allow, true))
                },
                edit = new ShareEntity
                {
                    users = Field(doc, PermissionHelper.GetUserPermissionField(allow, false)),
                    groups = Field(doc, PermissionHelper.GetGroupPermissionField(allow, false))
                }
            };
        }

        /// <summary>
        /// The field's text (a list joined by ","), or null when the document lacks it.
        /// </summary>
        private static string Field(JObject doc, string name)
        {
            JToken value = doc[name];
            if (value == null || value.Type == JTokenType.Null)
            {
                return null;
            }
            return SolrQueryLayer.Text(value);
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        private static List<string> ItemGuids(CVCentralIndexItemReq req)
        {
            return (req.indexItems ?? new List<CVCentralIndexItem>()).Select(i => i.guid).Where(g => string.IsNullOrEmpty(g) == false).ToList();
        }
    }
}
