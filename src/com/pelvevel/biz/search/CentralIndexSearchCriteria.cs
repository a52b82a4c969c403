using System;
using System.Collections.Generic;
using AppMsg;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Search criteria bound to one subclient's central index documents (one document per item,
    /// keyed by CONTENTID) on the given index servers. One instance serves one request and keeps
    /// what the item lookups found for the later insert and response steps.
    /// </summary>
    public partial class CentralIndexSearchCriteria : SolrBaseSearchCriteria
    {
        protected int subclientId;
        protected List<CIServer> indexServers;

        public CentralIndexSearchCriteria(int subclientId, List<CIServer> servers)
        {
            this.subclientId = subclientId;
            indexServers = servers;
        }

        public int DataSourceId { get; set; }
        public string DataSourceName { get; set; }
        public string DataSourceType { get; set; }

        /// <summary>
        /// The criteria for the subclient's documents on the given servers. Subclient 0 with an
        /// engine type addresses every subclient of that role.
        /// </summary>
        public static CentralIndexSearchCriteria Create(int subclientId, List<CIServer> servers, int indexedDataType = 0,
            bool isSingletonWS = false, AnalyticsEngineType engineType = default)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Finds the existing documents for the given paths, and for the items keyed by path whose
        /// parent guid is given. Returns the found documents keyed by path.
        /// </summary>
        public Dictionary<string, IndexItem> SearchGUIDs(List<string> paths, Dictionary<string, IndexItem> itemsWithParentGuid)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Creates the documents of the given folders (parents first) and files with their
        /// properties keyed by path; commits when commit is set.
        /// </summary>
        public void InsertDocuments(List<string> files, List<string> folders, Dictionary<string, AppMsg.NameValueMaps> properties,
            string tranClientId, bool commit, bool isAdhocRestore, IndexingOptions indexingOptions, IndexOperationType opType,
            Dictionary<string, string> externalGuids)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Fills resp.indexItems (never left null) with the requested paths, or with every known
        /// document when responseItems is empty. True when a requested path already existed.
        /// </summary>
        public bool PopulateAllDocuments(Dictionary<string, ResponseItem> responseItems, CVCentralIndexItemResp resp)
        {
            throw new NotImplementedException();
        }

        public void UpdateIndex(CVCentralIndexItemReq req, bool isUserRequest)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The given fields of the documents with the given guids or folder paths, keyed by guid
        /// and by folder path.
        /// </summary>
        public Dictionary<string, GResultItem> RetrieveCurrentMetadata(List<string> parentGuids, List<string> folderPaths, List<string> fields)
        {
            throw new NotImplementedException();
        }

        public void RestoreDeletedItems(CVCentralIndexItemReq req)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Walks from each item along fromField to toField (e.g. CONTENTID to PARENT_GUID) and
        /// returns the chain.
        /// </summary>
        public CVCentralIndexItemResp GetAllNodes(CVCentralIndexItemReq req, string fromField, string toField,
            bool includeCurrentItem, bool topToBottom, bool includeDeletedItems)
        {
            throw new NotImplementedException();
        }

        public void DeleteItems(CVCentralIndexItemReq req)
        {
            throw new NotImplementedException();
        }

        public void HideItems(CVCentralIndexItemReq req)
        {
            throw new NotImplementedException();
        }

        public void PruneDeletedItems(CVCentralIndexItemReq req)
        {
            throw new NotImplementedException();
        }

        public void DeleteProperties(CVCentralIndexItemReq req)
        {
            throw new NotImplementedException();
        }

        public void SubmitTransaction(CVCentralIndexItemReq req)
        {
            throw new NotImplementedException();
        }

        public void ProcessRetentionRules(CVCentralIndexItemReq req)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws ExistingFilePathException when a target path is taken or a folder would move
        /// into its own subtree.
        /// </summary>
        public void ValidateRequest(CVCentralIndexItemReq req)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Upserts the items' documents. An empty item list only commits.
        /// </summary>
        public void InsertNewItems(CVCentralIndexItemReq req, bool skipNonBackupMetadata, bool allowCommit,
            Dictionary<string, string> extraParams = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Moves or renames the items: by default folders, rewriting the paths below them; with
        /// useParentGuid the items are placed under their given parentGuid.
        /// </summary>
        public void UpdatePath(CVCentralIndexItemReq req, bool isFolderUpdate = true, bool useParentGuid = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Removes every document of the request's subclient (APPID) from the index.
        /// </summary>
        public void DropSubclientItemsFromIndex(CVCentralIndexItemReq req)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The next batch (at most batchSize) of items still to be content indexed.
        /// </summary>
        public CVSearchResp FindItemsForCI(CVCentralIndexItemReq req, int batchSize)
        {
            throw new NotImplementedException();
        }
    }
}
