using System;
using System.Collections.Concurrent;
using DM2ContentIndexingMsg;
using DM2WebLib;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Starts, polls and ends background tasks (IAsyncTaskProcessor) by task id.
    /// </summary>
    public static class AsyncTaskReqHandler
    {
        private static readonly ConcurrentDictionary<string, IAsyncTaskProcessor> tasks = new ConcurrentDictionary<string, IAsyncTaskProcessor>();

        public static AsyncTaskResp beginTask(AsyncTaskReq req)
        {
            string taskName = "AsyncTaskReqHandler:beginTask";
            AsyncTaskResp resp = new AsyncTaskResp();
            try
            {
                IAsyncTaskProcessor processor = GetProcessor(req);
                processor.EnsureValidRequest(req);
                string taskId = Guid.NewGuid().ToString();
                tasks[taskId] = processor;
                processor.process(req);
                resp.taskId = taskId;
                resp.state = AsyncTaskState.INITIATED;
                GlobalInitializer.getLogger().DebugLvl(taskName, 4, "Task [{0}] of type [{1}] initiated", taskId, req.taskType);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(taskName, ex);
                resp.state = AsyncTaskState.FAILED;
                resp.errorCode = CVResponse.SearchAndUpdateBeginError;
                resp.error = ex.Message;
            }
            return resp;
        }

        public static AsyncTaskResp getTaskStatus(AsyncTaskReq req)
        {
            IAsyncTaskProcessor processor;
            if (req?.taskId == null || tasks.TryGetValue(req.taskId, out processor) == false)
            {
                return UnknownTask("AsyncTaskReqHandler:getTaskStatus", req?.taskId);
            }
            AsyncTaskResp resp = processor.getStatus();
            resp.taskId = req.taskId;
            return resp;
        }

        public static AsyncTaskResp endTask(AsyncTaskReq req)
        {
            IAsyncTaskProcessor processor;
            if (req?.taskId == null || tasks.TryRemove(req.taskId, out processor) == false)
            {
                return UnknownTask("AsyncTaskReqHandler:endTask", req?.taskId);
            }
            AsyncTaskResp resp = processor.finish();
            resp.taskId = req.taskId;
            GlobalInitializer.getLogger().DebugLvl("AsyncTaskReqHandler:endTask", 4, "Task [{0}] ended in state [{1}]", req.taskId, resp.state);
            return resp;
        }

        private static IAsyncTaskProcessor GetProcessor(AsyncTaskReq req)
        {
            switch (req?.taskType)
            {
                case AsyncTaskType.SEARCH_AND_UPDATE:
                    return new SearchAndUpdateTaskProcessor();
                default:
                    throw new ArgumentException("Unsupported task type [" + req?.taskType + "]");
            }
        }

        private static AsyncTaskResp UnknownTask(string taskName, string taskId)
        {
            GlobalInitializer.getLogger().DebugLvl(taskName, 1, "Task [{0}] not found", taskId);
            return new AsyncTaskResp
            {
                taskId = taskId,
                state = AsyncTaskState.FAILED,
                errorCode = CVResponse.BadParameters,
                error = "Task [" + taskId + "] not found"
            };
        }
    }
}
