using System;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Starts, polls and ends background tasks (IAsyncTaskProcessor) by task id.
    /// </summary>
    public static class AsyncTaskReqHandler
    {
        public static AsyncTaskResp beginTask(AsyncTaskReq req)
        {
            throw new NotImplementedException();
        }

        public static AsyncTaskResp getTaskStatus(AsyncTaskReq req)
        {
            throw new NotImplementedException();
        }

        public static AsyncTaskResp endTask(AsyncTaskReq req)
        {
            throw new NotImplementedException();
        }
    }
}
