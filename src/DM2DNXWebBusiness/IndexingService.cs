/*
 * A service contract for indexing, search, export and task operations. Most item operations take a
 * CVCentralIndexItemReq and return a GenericResp, so callers tell them apart only by the method
 * they call. Search and export take a CVSearchReq. Follow-up reads and status calls take a plain
 * string id or token instead of a request. The rest are grouped by their own request and response
 * types: collect handling, CI tasks, cloud collections, Exchange index retention and statistics,
 * and async tasks.
 */
using System.Collections.Generic;
using AppMsg;
using DM2ContentIndexingMsg;
using XmlDNXMessage;

namespace DM2DNXWebBusiness
{

    /// <summary>
    /// Implementations hold the QueryParams dictionary as instance state, so each method on the
    /// same instance can read whatever a caller has set there.
    /// </summary>
    public interface IndexingService
    {
        /*
         * exposed over HTTP. 
         */

        CVCentralIndexItemResp FetchGUID(CVCentralIndexItemReq itemReq);
        GenericResp InsertNewItems(CVCentralIndexItemReq insertReq);
        GenericResp InsertExtents(CVCentralIndexItemReq insertReq);
        GenericResp UpdateItems(CVCentralIndexItemReq updateReq);
        GenericResp DeleteItems(CVCentralIndexItemReq deleteReq);
        GenericResp SubmitTransaction(CVCentralIndexItemReq insertReq);
        GenericResp RestoreDeletedItems(CVCentralIndexItemReq undeleteReq);
        GenericResp EraseItems(CVCentralIndexItemReq eraseReq);
        GenericResp PruneDeletedItems(CVCentralIndexItemReq eraseReq);
        GenericResp ProcessRetentionRules(CVCentralIndexItemReq req);
        GenericResp UpdateMetadata(CVCentralIndexItemReq updateReq);
        GenericResp DeleteProperties(CVCentralIndexItemReq updateReq);
        GenericResp UpdatePath(CVCentralIndexItemReq updateReq);
        CVCentralIndexItemResp ProcessCollect(CVCentralIndexItemReq collectReq);
        CVCentralIndexItemResp PollCollectStatus(CVCentralIndexItemReq collectReq);
        CVCentralIndexItemResp DeleteCollectResponse(CVCentralIndexItemReq collectReq);
        CVSearchResp Search(CVSearchReq searchReq);
        /// <summary>
        /// Returns a raw Stream rather than a response message, so the caller reads and disposes
        /// the exported data itself.
        /// </summary>
        System.IO.Stream Export(CVSearchReq searchReq);
        /// <summary>
        /// Takes only a result id string, not the original CVSearchReq, so any earlier search state
        /// must be found again through that id.
        /// </summary>
        CVSearchResp GetNextSearchResults(string resultId);
        GenericResp EndReadSearchResults(string resultId);

       /// <summary>
       /// A settable dictionary of string pairs on the service instance, shared by every method of
       /// that instance rather than passed in with each request.
       /// </summary>
       Dictionary<string, string> QueryParams { get; set; }
       CITaskMsgResp CreateCITask(CITaskMsgReq taskReq);
       CITaskMsgResp DoCITask(CITaskMsgReq taskReq);
       CITaskMsgResp EndCITask(CITaskMsgReq taskReq);

        /// <summary>
        /// These two methods differ only in taking one collection request or a bulk request.
        /// </summary>
        CloudCollectionResp CreateCollectionUns(CloudCollectionReq request);
        CloudCollectionBulkResp CreateBatchCollectionUns(CloudCollectionBulkReq request);

        CVImportIndexResp ImportIndex(CVImportIndexReq importReq);

        GenericResp ProcessExchangeIdxRetentionRules(CVExchangeIndexItemReq request);

        GenericResp ProcessExchangeIdxReparation(ExchangeIdxReparationReq request);

        GenericResp EraseByQuery(CVSearchReq eraseReq);
        GenericResp processExchangeIdxStatsReq(IndexingMsg.ExchangeIdxStatsReq request);
        GenericResp populateIdxStatsReq(IndexingMsg.PopulateIdxStatsReq request);

        GenericResp DropSubclientItems(SubClientIdxServerInfo subclientInfo);
        SEGetDataSourceRoutesResp GetDataSourceRoutes(SEGetDataSourceRoutesReq request);

        EntityDetailsResp GetEntityExtractorInfo(EntityDetailsReq strReq);

        /// <summary>
        /// Like Export, this returns a Stream that the caller consumes, here for a
        /// PITCompareSearchReq.
        /// </summary>
        System.IO.Stream PITCompareResults(PITCompareSearchReq searchReq);

        GenericAsyncResp ProcessCIPreviewRetention(AppMsg.CVCentralIndexItemReq inputReq);

        CVCentralIndexItemResp GetAllParents(AppMsg.CVCentralIndexItemReq itemReq);

        GenericAsyncResp GetIndexOperationStatus(string token);

        ScaleIndexResp ScaleIndex(ScaleIndexReq req);

        /// <summary>
        /// These three methods share AsyncTaskReq and AsyncTaskResp, so the same request shape
        /// serves beginning, polling and ending a task.
        /// </summary>
        AsyncTaskResp BeginAsyncTask(AsyncTaskReq req);
        AsyncTaskResp PollAsyncTaskStatus(AsyncTaskReq req);
        AsyncTaskResp EndAsyncTask(AsyncTaskReq req);
    }
}
