/*
 * Tracks background tasks in one process-wide concurrent map, keyed by a new GUID task id.
 * beginTask picks a processor by task type, validates the request, stores the entry and then
 * starts the processor. getTaskStatus asks the processor for its state and ends a finished task
 * once its retention window has passed. endTask removes the entry and returns the processor's
 * final reply. A null or unknown id gets a FAILED reply with BadParameters instead of an
 * exception, so a caller needs the id from beginTask to poll or end a task.
 */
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
        /// <summary>
        /// A finished task that is not ended is dropped once its status has been polled this long.
        /// </summary>
        private static readonly TimeSpan PollRetention = TimeSpan.FromMinutes(2);

        /// <summary>
        /// firstPolled stays null until the first status poll, and from then on it marks the start
        /// of the retention window.
        /// </summary>
        private class TaskEntry
        {
            public IAsyncTaskProcessor processor;
            public DateTime? firstPolled;
        }

        private static readonly ConcurrentDictionary<string, TaskEntry> tasks = new ConcurrentDictionary<string, TaskEntry>();

        public static AsyncTaskResp beginTask(AsyncTaskReq req)
        {
            string taskName = "AsyncTaskReqHandler:beginTask";
            AsyncTaskResp resp = new AsyncTaskResp();
            // An exception from an unsupported type, from validation or from process becomes a
            // FAILED reply with SearchAndUpdateBeginError and no task id.
            try
            {
                IAsyncTaskProcessor processor = GetProcessor(req);
                processor.EnsureValidRequest(req);
                string taskId = Guid.NewGuid().ToString();
                tasks[taskId] = new TaskEntry { processor = processor };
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
            TaskEntry entry;
            if (req?.taskId == null || tasks.TryGetValue(req.taskId, out entry) == false)
            {
                return UnknownTask("AsyncTaskReqHandler:getTaskStatus", req?.taskId);
            }
            AsyncTaskResp resp = entry.processor.getStatus();
            resp.taskId = req.taskId;
            // Only the first poll sets the time, so retention counts from the first poll and not
            // from when the task finished. For example, a first poll at minute 0 while the task
            // runs, completion at minute 1 and a poll at minute 2.5 give 2.5 minutes, which is
            // over 2, so that poll ends the task.
            entry.firstPolled = entry.firstPolled ?? DateTime.UtcNow;
            if (resp.state != AsyncTaskState.INITIATED && resp.state != AsyncTaskState.IN_PROCESS
                && DateTime.UtcNow - entry.firstPolled.Value > PollRetention)
            {
                // The reply from endTask is discarded and the caller gets this status reply.
                // Because the entry is removed, the next poll answers that the task is not found.
                endTask(req);
            }
            return resp;
        }

        public static AsyncTaskResp endTask(AsyncTaskReq req)
        {
            TaskEntry entry;
            // TryRemove lets only one caller end a task. A second endTask, or one that races the
            // automatic end in getTaskStatus, gets the not-found reply.
            if (req?.taskId == null || tasks.TryRemove(req.taskId, out entry) == false)
            {
                return UnknownTask("AsyncTaskReqHandler:endTask", req?.taskId);
            }
            AsyncTaskResp resp = entry.processor.finish();
            resp.taskId = req.taskId;
            GlobalInitializer.getLogger().DebugLvl("AsyncTaskReqHandler:endTask", 4, "Task [{0}] ended in state [{1}]", req.taskId, resp.state);
            return resp;
        }

        private static IAsyncTaskProcessor GetProcessor(AsyncTaskReq req)
        {
            // A null request or a null task type also reaches default and throws, and beginTask
            // catches that.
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
