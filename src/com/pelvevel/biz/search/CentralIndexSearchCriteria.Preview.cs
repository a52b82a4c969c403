using AppMsg;

namespace com.pelvevel.biz.search
{
    public partial class CentralIndexSearchCriteria
    {
        /// <summary>
        /// Starts pruning the previews of the subclient's inactive mailboxes (see
        /// InactiveMailboxCIPreviewRetention); the token of the response is polled with
        /// GetIndexOperationStatus.
        /// </summary>
        public GenericAsyncResp ProcessCIPreviewRetention(CVCentralIndexItemReq req)
        {
            return new InactiveMailboxCIPreviewRetention(apid, ciServers).ApplyRetention(req);
        }
    }
}
