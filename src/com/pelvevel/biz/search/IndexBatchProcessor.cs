using AppMsg;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Accepts collect requests and processes them in the background, one processor per
    /// transaction.
    /// </summary>
    public static class IndexBatchProcessor
    {
        /// <summary>
        /// Takes the request's collect file into its transaction folder, queues it and returns the
        /// transaction's processor with RUNNING status.
        /// </summary>
        public static EdgeProcessor AddRequest(CVCentralIndexItemReq collectReq)
        {
            EdgeProcessor processor = EdgeProcessor.Create(collectReq.tranClientId, collectReq.appId.subclientId, collectReq.transactionID);
            processor.Start(collectReq);
            IndexBatchLogger.Logger.DebugLvl("IndexBatchProcessor:AddRequest", IndexingMsg.LogLevel.DETAIL, "Queued transaction [{0}] of subclient [{1}] in [{2}]",
                processor.TransactionID, collectReq.appId.subclientId, processor.TransactionPath);
            return processor;
        }
    }
}
