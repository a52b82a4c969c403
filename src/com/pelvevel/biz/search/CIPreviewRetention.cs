/*
 * Prunes stored preview files for a set of mailboxes and clears their preview path in the central
 * index, then reports the outcome through a cached asynchronous status. ApplyRetention reads the
 * request, counts matching index items per custodian with a facet query, and returns a RUNNING
 * response. The work then continues on a background task. That task loads each custodian's base
 * preview paths from the database and repeatedly queries that custodian's items in batches. Each
 * batch is split into partitions that delete files in parallel and reset the index entries of the
 * files that were removed. All of these steps share the per-custodian state in
 * custodianCIPreviewInfo, and the final status replaces the cached entry under the same
 * OperationToken.
 */
using CvEntitiesMsg;
using databrowseMsg;
using DM2ContentIndexingMsg;
using DM2WebDB;
using ICAWarmUpMsg;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using XmlManagedMsg;
using DM2WebLib;
using DM2Cache = DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using DM2WebLib.CustomGen;
using AppMsg;
using static DM2WebDB.dmClient;
using static DM2WebDB.DbHelper;
using static DM2ContentIndexingMsg.CVSearchConstants;
using static com.pelvevel.biz.search.SearchImpl;
using com.pelvevel.biz.common;
using static AppMsg.GenericMsg;
using IdaMsg;
using static AppMsg.CentralIndexingMsg;
using static AppMsg.RetentionMsg;
using static com.pelvevel.biz.search.CIContainerManagement;

namespace com.pelvevel.biz.search
{
    public abstract class CIPreviewRetention :ExchangeIdxSearchCriteria
    {
        #region Members

        protected  string LogFunction;
        const int PER_BATCH_COUNT = 1000;
        const int PARITION_COUNT = 100;
        protected string inputQuery;
        protected string _token;
        /// <summary>
        /// Per-custodian state keyed by the address that GetCustodianSMTP extracts, compared
        /// case-insensitively. Entries are added only by PopulateCustodianInitialCount, so
        /// custodians that are not in the facet results are never pruned. Later steps change only
        /// the fields of the stored objects, which lets PrunePreviewCustodians write to them while
        /// it enumerates the dictionary.
        /// </summary>
        private Dictionary<string, CustodianPreviewInfo> custodianCIPreviewInfo = new Dictionary<string, CustodianPreviewInfo>(StringComparer.InvariantCultureIgnoreCase);
        #endregion

        #region User Defined types 
        /// <summary>
        /// Holds one custodian's counts and paths. ownerId and previewPathObj come from the
        /// database rows in FillCIPreviewInfoToPrune, and activePreviewPathObj is chosen once by
        /// DecideActiveBasePreviewPath.
        /// </summary>
        protected class CustodianPreviewInfo
        {
            public string ownerId;
            public List<CVPreviewPath> previewPathObj;
            public CVPreviewPath activePreviewPathObj;
            /// <summary>
            /// Set from the facet count, then replaced by totalHits of the first batch query when
            /// the two differ. It also caps how many items PruneOneCustodianPreview will process.
            /// </summary>
            public long initialCount;
            public long finalCount;
            /// <summary>
            /// Updated with Interlocked.Add, because the partitions of a batch update it
            /// concurrently.
            /// </summary>
            public long successDeletedCount;
            public long failDeletedCount;
            public string errorMessage;
        }
        #endregion
        #region Properties

        /// <summary>
        /// When true, the active path is still chosen but nothing is deleted, and each custodian
        /// records "Report mode" as its error message.
        /// </summary>
        protected bool ReportMode { get; set; }
        protected List<string> mailboxGUIDs { get; set; }

        protected string LogPrefix
        {
            get
            {
                return string.Format("Subclient:[{0}]", apid);
            }
        }

        protected string CustodianPrefix(string custodian)
        {
            return LogPrefix + " Custodian:[" + custodian + "]";
        }

        /// <summary>
        /// Criteria string from the subclass, added to both the facet count query and the
        /// per-custodian batch query, so both select the same items.
        /// </summary>
        protected abstract string PruningCriteriaQuery { get; }
        #endregion

        /// <summary>
        /// Returns immediately: SUCCESS when nothing matches, otherwise RUNNING with the token that
        /// callers use to look up the final status in the cache.
        /// </summary>
        public virtual AppMsg.GenericAsyncResp ApplyRetention(AppMsg.CVCentralIndexItemReq req)
        {
            string LogHeader = "CIPreviewRetention:ProcessCIPreviewRetention";
            GenericAsyncResp asyncResp = new GenericAsyncResp()
            {
                status = ProcessingStatus.RUNNING,
                token = OperationToken
            };
            ExchangeIndexLogger.Logger.DebugLvl(LogHeader, 10, "Request received [" + XMLEncoder.encode(req) + "]");
            // Must run before FilterItems and MailboxCount, since it creates mailboxGUIDs and
            // throws on a request without rules or mailboxes.
            ProcessInputs(req);
            FilterItems();
         
            if (MailboxCount == 0)
            {
                ExchangeIndexLogger.Logger.DebugLvl(LogFunction, 1, "[" + LogPrefix + "] No custodians found after filtering.. Nothing to prune.");
                asyncResp.status = ProcessingStatus.SUCCESS;
                return asyncResp;
            }
          
            // Fills custodianCIPreviewInfo, so the emptiness check below depends on this call.
            PopulateCustodianInitialCount();
            if (custodianCIPreviewInfo.Count > 0)
            {
                // The RUNNING entry is cached before the task starts, so the token already
                // resolves while the pruning runs. PrunePreviewSet later overwrites it under the
                // same key.
                DM2Cache.CacheImpl.Add(OperationToken, asyncResp);
                ExchangeIndexLogger.Logger.DebugLvl(LogFunction, 1, $"[{LogPrefix}] Found [{custodianCIPreviewInfo.Count}] custodians for the criteria [{PruningCriteriaQuery}] and input mailboxset");
                Task.Factory.StartNew(() =>
                {
                    PrunePreviewSet();
                });
            }
            else
            {
                ExchangeIndexLogger.Logger.DebugLvl(LogFunction, 1, "[" + LogPrefix + "] No custodians found in index for criteria [" + PruningCriteriaQuery + "] and input mailbox list.. Nothing to prune.");
                // This SUCCESS response is not cached, because no background work follows.
                asyncResp.status = ProcessingStatus.SUCCESS;
            }
            return asyncResp;
        }
        /// <summary>
        /// LogFunction takes the concrete subclass's type name, so the logs and the OperationToken
        /// show which retention type is running.
        /// </summary>
        public CIPreviewRetention(int subclientid, List<CIServer> ciServers) : base(subclientid, ciServers, false)
        {
            LogFunction = this.GetType().Name;
            ExchangeIndexLogger.Logger.DebugLvl("CIPreviewRetention", 4, "Creating CIPreviewRetention Type [" + LogFunction + "]");
        }

        /// <summary>
        /// Builds an AND of app id, pruning criteria, DATA_TYPE 2 and, if any are given, the input
        /// owners. It then asks only for CUSTODIAN facet counts, with count -1 and minCount 1.
        /// </summary>
        protected void PopulateCustodianInitialCount()
        {
            List<string> BaseQry = new List<string>();
            BaseQry.Add(QueryLayer.BuildQuery("APPID", apid.ToString(), QueryOperator.AND));          

            BaseQry.Add(QueryLayer.BuildQuery(PruningCriteriaQuery));
            BaseQry.Add(QueryLayer.BuildQuery("DATA_TYPE", "2", QueryOperator.AND));
           
            if(mailboxGUIDs.Count > 0)
            {
                BaseQry.Add(QueryLayer.BuildQuery("OWNER", mailboxGUIDs));
            }
            // The facet is set on the shared QueryLayer and removed right after the query. Without
            // the removal it would also apply to the batch queries in ExecutePreviewInfoQuery.
            QueryLayer.AddFacet("CUSTODIAN", new StringParameter() { count = -1, minCount = 1 });
            //Get custodians
            var custodiansDict = QueryLayer.Execute(SearchType.FACET_RESULT, QueryLayer.BuildQuery(BaseQry, QueryOperator.AND)) as Dictionary<string, int>;
            
            QueryLayer.RemoveFacet("CUSTODIAN");
            foreach (var kvp in custodiansDict)
            {
                // Different facet values can reduce to the same address. Their counts are summed
                // under one case-insensitive key, so "x (y)" with 3 and "y" with 2 give y an
                // initialCount of 5.
                var custodian = GetCustodianSMTP(kvp.Key);

                if (custodianCIPreviewInfo.ContainsKey(custodian))
                {
                    custodianCIPreviewInfo[custodian].initialCount += kvp.Value;
                }
                else
                {
                    custodianCIPreviewInfo[custodian] = new CustodianPreviewInfo()
                    {
                        initialCount = kvp.Value
                    };
                }
            }
        }

        /// <summary>
        /// Returns the text between the first '(' and the first ')' when both are found and '(' is
        /// not the first character. Otherwise it returns the input unchanged.
        /// </summary>
        protected string GetCustodianSMTP(string mailboxFromIndex)
        {
            string retVal = mailboxFromIndex;
            try
            {
                int st = mailboxFromIndex.IndexOf('(');
                int end = mailboxFromIndex.IndexOf(')');

                // Example: "Display (id)" gives st 8 and end 11, so Substring(9, 2) returns "id".
                // "(id)" has st 0 and is returned as is.
                if (st > 0 && end > 0)
                {
                    // If ')' comes before '(' the length is negative and Substring throws. The
                    // catch logs this and the original string is returned.
                    retVal = mailboxFromIndex.Substring(st + 1, end - st - 1);
                }
            }
            catch (Exception e)
            {
                ExchangeIndexLogger.Logger.logException("CIPreviewRetention:GetCustodianSMTP", e);
            }
            return retVal;
        }

        /// <summary>
        /// Builds an update that sets PREVIEW_PATH to null for the item whose guid and CONTENTID
        /// are both the document id.
        /// </summary>
        protected CVCentralIndexItem GetPreviewUpdateIndexItem(string docId)
        {
            return new CVCentralIndexItem()
            {
                guid = docId,
                customProperties = new NameValueMaps
                {
                    nameValues = new List<NameValueMap>()
                        {
                            new NameValueMap()
                            {
                                name = "PREVIEW_PATH",
                                value = null
                            },
                            new NameValueMap()
                            {
                                name = "CONTENTID",
                                value = docId
                            }
                        }
                }
            };
        }

        /// <summary>
        /// Sends one index update for all given ids. An empty or null list does nothing, and a
        /// failure is logged with every id and then rethrown.
        /// </summary>
        protected void ResetPreviewPathInIndex(string custodian, List<string> documentIds, long batchIndex, long partitionIndex)
        {
            if (documentIds != null && documentIds.Any())
            {
                using (new TimerLog(ExchangeIndexLogger.Logger, LogFunction, 2, $"[{CustodianPrefix(custodian)}] Resetting preview path for [{documentIds.Count}] in index ", true))
                {
                    try
                    {
                        CVCentralIndexItemReq updateReq = new CVCentralIndexItemReq()
                        {
                            appId = new GenericEntity { subclientId = apid },
                            indexItems = new List<CVCentralIndexItem>(),
                            indexingOptions = SearchUtils.GetDefaultIndexingOption()
                        };

                        documentIds.ForEach((id) =>
                        {
                            updateReq.indexItems.Add(GetPreviewUpdateIndexItem(id));
                        });

                        // Only ids whose preview file was actually deleted reach here, so index
                        // entries never lose a path to a file that still exists.
                        UpdateIndex(updateReq, false);
                        ExchangeIndexLogger.Logger.DebugLvl(LogFunction, 4, $"[{CustodianPrefix(custodian)}] : Batch:[{batchIndex}:{partitionIndex}] Succesfully reset preview path for [{documentIds.Count}] items in index");
                    }
                    catch (Exception e)
                    {
                        ExchangeIndexLogger.Logger.logException("CIPreviewRetention:ResetPreviewPathInIndex", e);
                        ExchangeIndexLogger.Logger.DebugLvl(LogFunction, 1, $"[{CustodianPrefix(custodian)}] : Batch:[{batchIndex}:{partitionIndex}] Exception in clearing preview path in index for items [{StringUtil.JoinValues<string>(",", documentIds)}]");
                        // The rethrow leaves Parallel.ForEach inside an AggregateException.
                        // PrunePreviewCustodians unwraps it with InnerException.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Requires ownerId to be set, so it can only run after FillCIPreviewInfoToPrune. It
        /// returns at most PER_BATCH_COUNT items with only CONTENTID and PREVIEW_PATH.
        /// </summary>
        protected CVSearchResp ExecutePreviewInfoQuery(string custodian)
        {
            List<string> BaseQry = new List<string>();
            BaseQry.Add(QueryLayer.BuildQuery("APPID", apid.ToString(), QueryOperator.AND));           
            BaseQry.Add(QueryLayer.BuildQuery("OWNER", custodianCIPreviewInfo[custodian].ownerId, QueryOperator.OR));
            BaseQry.Add(QueryLayer.BuildQuery(PruningCriteriaQuery));
            BaseQry.Add(QueryLayer.BuildQuery("DATA_TYPE", "2", QueryOperator.AND));
            // SortFields and Fields stay set on the shared QueryLayer after this call. Each call
            // sets them again, so every pass uses the same order and columns.
            QueryLayer.SortFields = new Dictionary<string, int>() { { "EXTRACTING_AT", 1 } };
            QueryLayer.Fields = new List<string> { "CONTENTID", "PREVIEW_PATH" };
            var query = QueryLayer.BuildQuery(BaseQry, QueryOperator.AND);
            return QueryLayer.Execute(query, PER_BATCH_COUNT);
        }

        /// <summary>
        /// Deletes the preview file of each item in one partition through the custodian's active
        /// base path. It adds its local counts to the shared totals, then clears the index path of
        /// the items it deleted.
        /// </summary>
        protected void PruneOneBatchPreview(string custodian, List<GResultItem> resultSet, long batchIndex, long partitionIndex)
        {
            List<string> deletedDocumentIds = new List<string>();
            int deletedCount = 0, failedCount = 0;
            var basePath = custodianCIPreviewInfo[custodian].activePreviewPathObj;

            if (basePath != null)
            {
                using (new TimerLog(ExchangeIndexLogger.Logger, LogFunction, 2, $"[{CustodianPrefix(custodian)}] Deleting previews for [{resultSet.Count}] items ", true))
                {
                    foreach (var item in resultSet)
                    {
                        // Reads the upper-case property first and falls back to the lower-case
                        // name.
                        var previewPath = CustomExtensionCommon.GetCustomProperty(item, "PREVIEW_PATH") ?? CustomExtensionCommon.GetCustomProperty(item, "previewpath");
                        // Items without a path or a document id are logged and counted neither as
                        // deleted nor as failed.
                        if (!string.IsNullOrEmpty(previewPath) && !string.IsNullOrEmpty(item.documentId))
                        {
                            if (basePath.DeleteFile(previewPath))
                            {
                                ++deletedCount;
                                deletedDocumentIds.Add(item.documentId);
                            }
                            else
                            {
                                ++failedCount;
                            }
                        }
                        else
                        {
                            ExchangeIndexLogger.Logger.DebugLvl(LogFunction, 1, $"[{CustodianPrefix(custodian)}] Batch:[{batchIndex}:{partitionIndex}]: Index item is missing previewpath [{previewPath}] and documentId [{item.documentId}] information to prune the preview. Some of the previews may not be pruned");
                        }
                    }
                }
                // The counts are gathered in locals and added once per partition, which limits the
                // atomic updates to two for each partition.
                Interlocked.Add(ref custodianCIPreviewInfo[custodian].successDeletedCount, deletedCount);
                Interlocked.Add(ref custodianCIPreviewInfo[custodian].failDeletedCount, failedCount);
                ExchangeIndexLogger.Logger.DebugLvl(LogFunction, 10, $"[{CustodianPrefix(custodian)}] After Batch:[{batchIndex}:{partitionIndex}]: PreviewFile deletion statistics: Successful =[{custodianCIPreviewInfo[custodian].successDeletedCount}]; Failed: [{custodianCIPreviewInfo[custodian].failDeletedCount}]  in path [{basePath.BasePreviewPath}]");
                ResetPreviewPathInIndex(custodian, deletedDocumentIds, batchIndex, partitionIndex);
            }
            else
            {
                ExchangeIndexLogger.Logger.DebugLvl(LogFunction, 1, $"[{CustodianPrefix(custodian)}] Batch:[{batchIndex}:{partitionIndex}] : Failed to get previewpath object for previewPath [{basePath?.BasePreviewPath}] ");
                // Reached when no active path was decided. The exception ends this custodian's
                // pruning, and PrunePreviewCustodians records its message.
                throw new CustomException(15401, "PreviewPath object cannot be obtained for path [" + basePath?.BasePreviewPath + "]");
            }
        }

        /// <summary>
        /// Runs on every batch but decides only once per custodian. Later calls keep the path
        /// chosen from the first batch's first item.
        /// </summary>
        protected void DecideActiveBasePreviewPath(string custodian, string latestPreview)
        {
            if (custodianCIPreviewInfo[custodian].activePreviewPathObj == null)
            {
                // With several stored base paths, the first one that contains the first item's
                // preview wins. Example: with three paths and the file found only in the second, i
                // stops at 1. If no path has it, i reaches 3, which equals Count, and path 0 is
                // used.
                if (custodianCIPreviewInfo[custodian].previewPathObj.Count > 1)
                {
                    ExchangeIndexLogger.Logger.DebugLvl(CustodianPrefix(custodian), 1, $"[{custodianCIPreviewInfo[custodian].previewPathObj.Count}] base preview path found from DB. Decide the correct path based on file existence for 1st item ( i.e latest CIed item)");

                    int i = 0;
                    for (i = 0; i < custodianCIPreviewInfo[custodian].previewPathObj.Count; i++)
                    {

                        ExchangeIndexLogger.Logger.DebugLvl(CustodianPrefix(custodian), 1, "Checking if latest [" + latestPreview + "] exist in preview path [" + custodianCIPreviewInfo[custodian].previewPathObj[i].BasePreviewPath + "]");


                        if (custodianCIPreviewInfo[custodian].previewPathObj[i].IsFileExists(latestPreview))
                        {
                            break;
                        }
                    }

                    if (i == custodianCIPreviewInfo[custodian].previewPathObj.Count)
                    {
                        ExchangeIndexLogger.Logger.DebugLvl(CustodianPrefix(custodian), 1, "The latest preview doesnt exist in any available preview path . We will continue with 1st one");

                        custodianCIPreviewInfo[custodian].activePreviewPathObj = custodianCIPreviewInfo[custodian].previewPathObj[0];
                    }
                    else
                    {
                        custodianCIPreviewInfo[custodian].activePreviewPathObj = custodianCIPreviewInfo[custodian].previewPathObj[i];
                    }

                }
                else
                {
                    // A single path is used without checking for the file. An empty list makes
                    // this index read throw, and the caller records that as the custodian's error.
                    custodianCIPreviewInfo[custodian].activePreviewPathObj = custodianCIPreviewInfo[custodian].previewPathObj[0];
                }
                ExchangeIndexLogger.Logger.DebugLvl(CustodianPrefix(custodian), 1, "Active preview base path is decided as [" + custodianCIPreviewInfo[custodian].activePreviewPathObj.BasePreviewPath + "]. We will continue with this path for all items pruning");
            }

        }

        /// <summary>
        /// Runs query passes until a pass returns no items, until the processed total exceeds
        /// initialCount, until nothing has been deleted, or until report mode stops it.
        /// </summary>
        protected void PruneOneCustodianPreview(string custodian)
        {
            using (new TimerLog(ExchangeIndexLogger.Logger, LogFunction, 1, $"[{CustodianPrefix(custodian)}]  Pruning preview path", true))
            {
                int resultCount;
                long totalResultCount = 0;
                long batchIndex = 0;

                CVSearchResp searchResult = null;
                // Each pass runs the same query without an offset. The loop moves forward only as
                // pruned items stop matching it, and the totalResultCount bound stops it
                // otherwise. Example: with initialCount 2500 and full passes of 1000, the totals
                // 1000, 2000 and 3000 end the loop after the third pass.
                do
                {
                    searchResult = ExecutePreviewInfoQuery(custodian);
                    if (searchResult != null)
                    {
                        if (searchResult.searchResult?.resultItem?.Count > 0)
                        {
                            if (batchIndex == 0)
                            {
                                // The first pass's totalHits replaces the facet count, so the loop
                                // bound uses the count that this per-custodian query actually
                                // sees.
                                if ((searchResult?.proccessingInfo?.totalHits ?? 0) != custodianCIPreviewInfo[custodian].initialCount)
                                {
                                    ExchangeIndexLogger.Logger.DebugLvl(LogFunction, 1, $"[{CustodianPrefix(custodian)}] " +
                                        $"Initial Count [{custodianCIPreviewInfo[custodian].initialCount}] doesnt match with " +
                                        $"totalHits [{searchResult.proccessingInfo.totalHits}]. Overwriting initial count with totalHits.");
                                    custodianCIPreviewInfo[custodian].initialCount = searchResult.proccessingInfo.totalHits;
                                }
                            }

                            DecideActiveBasePreviewPath(custodian, CustomExtensionCommon.GetCustomProperty(searchResult.searchResult.resultItem[0], "PREVIEW_PATH") ?? CustomExtensionCommon.GetCustomProperty(searchResult.searchResult.resultItem[0], "previewpath"));

                            // Report mode stops after the path has been chosen and before any
                            // items are counted or files deleted.
                            if (ReportMode)
                            {
                                custodianCIPreviewInfo[custodian].errorMessage = "Report mode";
                                break;
                            }

                            totalResultCount += searchResult.searchResult.resultItem.Count;
                            // The partitions run concurrently, and each receives its partition
                            // index for logging. batchIndex is only read inside, because it
                            // changes after Parallel.ForEach returns.
                            Parallel.ForEach(searchResult.searchResult.resultItem.Partition<GResultItem>(PARITION_COUNT), (set, state, index) =>
                            {
                                PruneOneBatchPreview(custodian, set, batchIndex, index);
                            });

                            // The total is cumulative, so this aborts only when no pass so far has
                            // deleted anything for this custodian. A later pass with zero
                            // deletions does not stop the loop here.
                            if (custodianCIPreviewInfo[custodian].successDeletedCount == 0)
                            {
                                ExchangeIndexLogger.Logger.DebugLvl(LogFunction, 1, $"[{CustodianPrefix(custodian)}] Batch:[{batchIndex}] No previews are succesfully pruned in this batch. Aborting the pruning for this custodian");
                                break;
                            }
                        }
                    }
                    // The ++ inside the log string is what moves batchIndex forward. It runs on
                    // every pass, including passes with no results.
                    ExchangeIndexLogger.Logger.DebugLvl(LogFunction, 10, $"[{CustodianPrefix(custodian)}] " +
                        $"After Batch:[{++batchIndex}]: " +
                        $"BasePath [" + custodianCIPreviewInfo[custodian].activePreviewPathObj?.BasePreviewPath + "]" +
                        $"Successfuly deleted =[{custodianCIPreviewInfo[custodian].successDeletedCount}]; " +
                        $"Failed to delete: [{custodianCIPreviewInfo[custodian].failDeletedCount}]  ");

                }
                while ((resultCount = searchResult?.searchResult?.resultItem?.Count ?? 0) > 0 && totalResultCount <= custodianCIPreviewInfo[custodian].initialCount);
            }
        }

        /// <summary>
        /// Logs one summary line from the custodian's stored state, whether or not pruning
        /// succeeded.
        /// </summary>
        protected void LogCustodianStats(string custodian)
        {
            var info = custodianCIPreviewInfo[custodian];

            ExchangeIndexLogger.Logger.DebugLvl(LogFunction + " : LogCIPreviewRetentionStats", 1, $"[{CustodianPrefix(custodian)}] : Path:[{info.activePreviewPathObj?.BasePreviewPath}] " +
                $"Initial Count:[{info.initialCount}] " +
                $"Successfully Deleted:[{info.successDeletedCount}] " +
                $"Failed to delete:[{info.failDeletedCount}] " +
                $"Error: [{info.errorMessage}]");
        }

        /// <summary>
        /// Points searches at the index that holds this mailbox: a single container in cloud mode,
        /// otherwise that mailbox's index servers.
        /// </summary>
        protected void RepickServersForCustodian(string mailboxGUID)
        {
            if (IsCloudMode)
            {
                
                // Sets the routing key before GetCloudRoutingKeyForSearch is called, so the
                // container it returns depends on this mailbox.
                this.indexRoutingKey = mailboxGUID;
                var containerName = GetCloudRoutingKeyForSearch()?.ToString();
                if (!string.IsNullOrEmpty(containerName))
                {
                    //single container search
                    QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.CONTAINER_GUID.ToString()] = new List<string>() { containerName };
                }

            }
            else
            {
                var indexServers = getIndexServers(apid, mailboxGUID);
                // More than one server list for a mailbox throws 1001. That ends only this
                // custodian's pruning, because PrunePreviewCustodians catches it.
                if ((indexServers?.Count ?? 0) > 1)
                {
                    throw new CustomException(1001, "More than 1 solr collection found for mailbox GUID [" + mailboxGUID + "]. Cannot proceed to prune the preview");
                }
                InitSearchEngine(indexServers);
            }
        }

        /// <summary>
        /// Restores search across the whole subclient: it drops the single-container parameter in
        /// cloud mode, or reselects servers for the app id.
        /// </summary>
        protected void RepickServers()
        {
            if(IsCloudMode)
            {
                QueryLayer.ExtendedSearchParameters.Remove(Pelvevel.InfoRetrieval.Constants.ExtendedParams.CONTAINER_GUID.ToString());
            }
            else
            {
               
                var indexServers = GetIndexServer(new CVCentralIndexItemReq() { appId = new GenericEntity { subclientId = apid } });
                InitSearchEngine(indexServers);
            }
           
        }
        /// <summary>
        /// Prunes custodians one after another. Each one's failure is caught, so the others still
        /// run and every custodian's statistics are logged.
        /// </summary>
        protected void PrunePreviewCustodians()
        {
            foreach (var kvp in custodianCIPreviewInfo)
            {
                try
                {
                    // previewPathObj stays null when the database returned no row for this
                    // custodian, and this is recorded as its error.
                    if (custodianCIPreviewInfo[kvp.Key].previewPathObj != null)
                    {
                        RepickServersForCustodian(custodianCIPreviewInfo[kvp.Key].ownerId);
                        PruneOneCustodianPreview(kvp.Key);
                    }
                    else
                    {
                        throw new Exception("Base preview path object is null");
                    }
                }
                catch (Exception e)
                {
                    ExchangeIndexLogger.Logger.logException("CIPreviewRetention:PrunePreviewCustodians", e);
                    Exception actualException = null;
                    // Prefers the inner exception, so errors from Parallel.ForEach report the
                    // underlying message rather than the aggregate wrapper.
                    actualException = e.InnerException ?? e;
                    ExchangeIndexLogger.Logger.DebugLvl(LogFunction, 1, $"[{CustodianPrefix(kvp.Key)}] : Exception in prune preview. Message: [{(actualException.Message)}]");
                    custodianCIPreviewInfo[kvp.Key].errorMessage = actualException.Message;
                }
                LogCustodianStats(kvp.Key);
            }
        }

        /// <summary>
        /// Body of the background task. Its status is FAILED when no custodian deleted anything,
        /// including report mode, where nothing is deleted.
        /// </summary>
        protected void PrunePreviewSet()
        {
            using (new TimerLog(ExchangeIndexLogger.Logger, LogFunction, 1, $"[{LogPrefix}]  Pruning preview path for [{mailboxGUIDs.Count}] custodians", true))
            {
                GenericAsyncResp asyncResp = new GenericAsyncResp()
                {
                    status = ProcessingStatus.RUNNING,
                    token = OperationToken
                };

                try
                {
                    // Must come first, because it sets the ownerId and base paths that the query
                    // and deletion steps read.
                    FillCIPreviewInfoToPrune();
                    PrunePreviewCustodians();
                    Cleanup();
                    // Example: one custodian with 40 deletions and another with 0 gives SUCCESS.
                    // Two custodians with 0 each give FAILED.
                    asyncResp.status = custodianCIPreviewInfo.All(kvp => kvp.Value.successDeletedCount == 0) ? ProcessingStatus.FAILED : ProcessingStatus.SUCCESS;
                }
                catch (Exception e)
                {
                    ExchangeIndexLogger.Logger.logException(LogFunction, e);
                    // Exceptions reaching here come from the database lookup, such as a row
                    // without an SMTP address. Per-custodian errors are caught earlier.
                    asyncResp.status = ProcessingStatus.FAILED;
                    asyncResp.errorCode = 1003;
                    asyncResp.errorMessage = e.Message;
                }
                finally
                {
                    // Overwrites the RUNNING entry cached by ApplyRetention under the same token,
                    // so the final status replaces it even when an exception occurred.
                    DM2Cache.CacheImpl.Add(OperationToken, asyncResp);
                }
            }

        }

        /// <summary>
        /// Removes empty directories under each distinct active base path once per run. Errors are
        /// only logged, so the status is computed afterwards anyway.
        /// </summary>
        public void Cleanup()
        {
            try
            {
                var baseObjs = custodianCIPreviewInfo?.Values?.Where(v => v.activePreviewPathObj != null)?.Select(val => val.activePreviewPathObj);
                if (baseObjs.Count() > 0)
                {

                    using (new TimerLog(ExchangeIndexLogger.Logger, LogFunction, 2, $"[{LogPrefix}]  Deleting empty preview directories ", true))
                    {
                        // The comparer removes duplicates when several custodians share a base
                        // path, so each tree is walked only once.
                        HashSet<CVPreviewPath> basePaths = new HashSet<CVPreviewPath>(baseObjs, new PreviewPathComparer());
                        foreach (var path in basePaths)
                        {
                            ExchangeIndexLogger.Logger.DebugLvl(LogFunction, 2, $"[{LogPrefix}] Deleting empty directories and sub directories of [{path.BasePreviewPath}]");
                            DM2WebLib.CVDirectory.DeleteEmptyDirectoryRecursive(path.BasePreviewPath, true);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                ExchangeIndexLogger.Logger.logException(LogFunction, e);
            }
        }

        /// <summary>
        /// Fills ReportMode and mailboxGUIDs from the request's name/value pairs and ignores any
        /// other names. Every item must carry at least one pair.
        /// </summary>
        protected void ProcessInputs(CVCentralIndexItemReq req)
        {
            if (req == null || req.indexItems == null)
            {
                throw new ArgumentException("No rules specified");
            }
            mailboxGUIDs = new List<string>();
            foreach (CVCentralIndexItem item in req.indexItems)
            {
                if (item.customProperties == null || item.customProperties.nameValues.Count == 0)
                {
                    throw new ArgumentException("No rules specified");
                }
                foreach (NameValueMap nv in item.customProperties.nameValues)
                {
                    switch (nv.name)
                    {
                        case "CI_PRUNE_REPORT_MODE":
                        {
                            bool flag = false;
                            // A value that does not parse leaves ReportMode as it was.
                            if (bool.TryParse(nv.value, out flag))
                            {
                                ReportMode = flag;
                            }
                            break;
                        }                        
                        case "EX_IDX_MAILBOX_GUID":
                        {
                            // GUIDs are added in request order, and duplicates are kept.
                            mailboxGUIDs.Add(nv.value);
                            break;
                        }                                               
                    }
                }
            }
            // Virtual, so a subclass can replace the base rule that at least one mailbox GUID is
            // required.
            ValidateInputs();
            ExchangeIndexLogger.Logger.DebugLvl("CIPreviewRetention:ProcessInputs", 4, $"Running in report mode : [{ReportMode}] ");
        }

        protected virtual void ValidateInputs()
        {
            if (mailboxGUIDs?.Count > 0)
            {
                ExchangeIndexLogger.Logger.DebugLvl("CIPreviewRetention:ProcessInputs", 4, $"Input mailbox count: [{mailboxGUIDs.Count}] ");
                return;
            }
            throw new CustomException(1001, "Input mailbxoGUID(s) not specified for pruning");

        }

        /// <summary>
        /// Returns null for an empty string or for XML that cannot be read or converted. The
        /// failure is logged with the raw XML.
        /// </summary>
        protected CVPreviewPath GetPreviewPathObj(string xml)
        {
            CVPreviewPath pathObj = null;
            try
            {
                if (!string.IsNullOrEmpty(xml))
                {
                    FilePath path = new FilePath();
                    path = XMLDecoder.ReadXml(xml, path);
                    pathObj = CVPreviewPath.GetPreviewPathObject(path);
                }
            }
            catch (Exception e)
            {
                ExchangeIndexLogger.Logger.logException("CIPreviewRetention:GetPreviewPathObj", e);
                ExchangeIndexLogger.Logger.DebugLvl("CIPreviewRetention:GetPreviewPathObj", 1, "Failed to get preview path object for [" + xml + "]");
            }

            return pathObj;
        }

        /// <summary>
        /// Looks up the base preview paths and owner ids for all custodian keys with one database
        /// call.
        /// </summary>
        protected void FillCIPreviewInfoToPrune()
        {
            using (new TimerLog(ExchangeIndexLogger.Logger, LogFunction, 5, "[" + LogPrefix + "]: Fetching preview path information from CSDB ", true))
            {
                NameValueMaps request = new NameValueMaps();
                var rows = new NameValueMapsList();

                request.AddValue(DbInOutParam.SubclientId, apid);
                request.AddValues(DbInOutParam.SMTPs, custodianCIPreviewInfo.Keys);

                rows = dmClient.GetLastActivePreviewPath(request);
                if (rows != null)
                {
                    rows.nameValueMaps.ForEach((row) =>
                    {
                        var smtp = row.GetValue<string>(DbInOutParam.SMTP);
                        var previewPathXml = row.GetValue<string>(DbInOutParam.PreviewPath);

                        // A row without an SMTP address throws out of ForEach. The exception is
                        // not caught per custodian, so the whole run ends as FAILED.
                        if (string.IsNullOrEmpty(smtp))
                        {
                            throw new Exception("GetLastActiveCIPreviewPath returned invalid SMTP address ( null)");
                        }

                        // Rows for addresses that are not in the dictionary are skipped.
                        if (custodianCIPreviewInfo.ContainsKey(smtp))
                        {
                            // Each matching row overwrites ownerId, so when there are several rows
                            // the last one sets it.
                            custodianCIPreviewInfo[smtp].ownerId = row.GetValue<string>(DbInOutParam.UserGuid);
                            // Paths are added only if not already present, compared ignoring case,
                            // so duplicate rows do not add duplicate paths; a row without a usable
                            // path adds none.
                            custodianCIPreviewInfo[smtp].previewPathObj = custodianCIPreviewInfo[smtp].previewPathObj ?? new List<CVPreviewPath>();
                            var newObj = GetPreviewPathObj(previewPathXml);
                            if (newObj != null && !custodianCIPreviewInfo[smtp].previewPathObj.Exists((p) =>
                            {
                                return string.Equals(p.BasePreviewPath, newObj.BasePreviewPath, StringComparison.InvariantCultureIgnoreCase);
                            }))
                            {
                                custodianCIPreviewInfo[smtp].previewPathObj.Add(newObj);
                            }
                        }
                    }
                    );
                }
            }
        }

        /// <summary>
        /// Empty hook that runs before the mailbox count check, so a subclass can narrow the inputs
        /// here.
        /// </summary>
        protected virtual void FilterItems()
        {

        }

        /// <summary>
        /// Zero when mailboxGUIDs is null or empty, which makes ApplyRetention return SUCCESS
        /// without pruning.
        /// </summary>
        protected virtual int MailboxCount
        {
            get
            {
                return mailboxGUIDs?.Count ?? 0;
            }
        }

        /// <summary>
        /// Created once on first use from the type name, apid and a new GUID, then reused. This
        /// gives ApplyRetention and PrunePreviewSet the same cache key.
        /// </summary>
        protected string OperationToken
        {
            get {
                if(string.IsNullOrEmpty(_token))
                {
                    _token = $"{LogFunction}_Subclient{apid}_{Guid.NewGuid().ToString()}";
                }
                return _token;
            }
        }

    }
    
}
