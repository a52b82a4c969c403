using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// This lets us to take on board a new long running async operation with much ease and redusal of complexity..
    /// </summary>  
    public interface IAsyncTaskProcessor
    {
        /// <summary>
        /// throws an exception if an invalid request is passed
        /// </summary>
        /// <param name="req"></param>
        void EnsureValidRequest(AsyncTaskReq req);

        /// <summary>
        /// Aynchronuous task is initiated and processing begins in the background.
        /// Information about duration, errors, number of tasks, jobs completeted etc. are collected during 
        /// the processing stage.
        /// You must return immediately, and allow the result data to be written by the background process
        /// without blocking the incoming requests..
        /// </summary>
        /// <param name="req"></param>
        void process(AsyncTaskReq req);

        /// <summary>
        /// This is used to collect status information.. If processing is finished, an empty resp is returned
        /// from this function 
        /// </summary>
        /// <returns></returns>
        AsyncTaskResp getStatus();

        /// <summary>
        /// This is called when the user confirms that they have captured the statistics..
        /// At this point all persistenced data can be removed if they're no longer needed.
        /// </summary>
        AsyncTaskResp finish();
     }
}
