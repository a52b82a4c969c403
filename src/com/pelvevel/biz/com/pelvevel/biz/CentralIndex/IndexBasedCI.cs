/*
 * Indexes files already restored to disk by running them through the base class's text-extraction
 * and insertion pipeline. IndexContentFromFile sets the job fields, calls Initialize, obtains the
 * pipeline from GetTaskDelegates, feeds it one SearchTextReq per item, then waits for every task
 * and calls Commit. Items are then split into failed and successful by whether their request was
 * put in FailedRequests by either pipeline stage.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppMsg;
using DM2ContentIndexingMsg;
using PelvevelService.Logger;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    /// <summary>
    /// Content indexing of the files of a request already restored to disk, for the given role
    /// (CIEngineRole).
    /// </summary>
    public class IndexBasedCI : ContentIndexingEdge
    {
        protected string role;

        public IndexBasedCI(string role)
        {
            this.role = role;
        }

        /// <summary>
        /// Extracts and indexes the text of each item's file and reports the failed and the
        /// successful items. An item's itemPath is its restored file; its indexingFlag gives the
        /// extraction (CEOperationType).
        /// </summary>
        public IndexBasedCIResp IndexContentFromFile(CVCentralIndexItemReq req)
        {
            string methodName = "IndexBasedCI:IndexContentFromFile";
            IndexBasedCIResp resp = new IndexBasedCIResp
            {
                error = new GenericResp(),
                ciFailedItems = new List<CVCentralIndexItem>(),
                ciSuccessItems = new List<CVCentralIndexItem>()
            };
            try
            {
                subclientId = req.appId.subclientId;
                // JobId tags the log lines written by the pipeline tasks, so it is set before they
                // start.
                JobId = req.jobId;
                EntityExtractionPolicyId = req.entityExtractionPolicyId;
                Initialize(req);
                IndexLogger.Logger.DebugLvl(methodName, 3, JobId, "Indexing the content of [{0}] items for role [{1}]", req.indexItems?.Count ?? 0, role);

                // Without a partition item the pipeline is fed here: text generation, then insertion.
                Tuple<List<Task>, BlockingCollection<SearchTextReq>> pipeline = GetTaskDelegates(null);
                // Maps each request sent into the pipeline back to its item for the final report.
                Dictionary<SearchTextReq, CVCentralIndexItem> items = new Dictionary<SearchTextReq, CVCentralIndexItem>();
                try
                {
                    foreach (CVCentralIndexItem item in req.indexItems ?? new List<CVCentralIndexItem>())
                    {
                        SearchTextReq textReq = new SearchTextReq
                        {
                            ItemPath = item.itemPath,
                            ItemGuid = item.guid,
                            VersionGuid = item.versionGuid,
                            ExtractionType = (CEOperationType)item.indexingFlag
                        };
                        items.Add(textReq, item);
                        pipeline.Item2.Add(textReq);
                    }
                }
                finally
                {
                    // Completing the queue even when feeding throws lets the pipeline's consuming
                    // loops end instead of blocking.
                    pipeline.Item2.CompleteAdding();
                }
                // A task that ended with a fatal ContentIndexingException makes WaitAll throw,
                // which skips Commit and the report below.
                Task.WaitAll(pipeline.Item1.ToArray());
                Commit();

                // An item counts as failed when either the text-generation stage or the insert
                // stage queued its request.
                foreach (KeyValuePair<SearchTextReq, CVCentralIndexItem> entry in items)
                {
                    (FailedRequests.Contains(entry.Key) ? resp.ciFailedItems : resp.ciSuccessItems).Add(entry.Value);
                }
                IndexLogger.Logger.DebugLvl(methodName, 3, JobId, "Indexed [{0}] items, [{1}] failed", resp.ciSuccessItems.Count, resp.ciFailedItems.Count);
            }
            catch (Exception ex)
            {
                IndexLogger.Logger.logException(methodName, ex);
                // Any exception gives error 1003 with its message, and both item lists are
                // returned empty.
                resp.error.errorCode = 1003;
                resp.error.errorMessage = ex.Message;
            }
            return resp;
        }
    }
}
