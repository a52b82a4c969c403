/*
 * Manages content-indexing tasks held in the queue named by QUEUENAME, using a new ActiveMQHandler
 * for each call. CreateCITask encodes a request to XML, adds it to the queue and decodes the
 * handler's reply into the response. DoCITask removes the message found by the request's
 * referenceKey and adds it back by that key. When the re-add reply carries a key, it runs
 * index-based content indexing on the request's central index and copies the indexer's status and
 * item lists. EndCITask deletes the message by key and removes the request's restore path.
 * Exceptions inside each method are caught and returned as status 1003 rather than thrown, and the
 * queue name is the only state the methods share.
 */
using AppMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using XmlManagedMsg;

namespace com.pelvevel.biz
{
    namespace com.pelvevel.biz.CentralIndex
    {
        public class ContentIndexingTasks
        {
            #region Private Variables
            /// <summary>
            /// Passed as the queue name to every handler call below. It is static and not readonly,
            /// so reassigning it would redirect all three methods at once.
            /// </summary>
            static string QUEUENAME = "CONTENTINDEXINGQUEUE";
            #endregion

            #region public Methods
            /// <summary>
            /// This functios will add the Task in ActiveQueue.
            /// </summary>
            /// <param name="taskReq"></param>
            /// <returns></returns>
            public static CITaskMsgResp CreateCITask(CITaskMsgReq taskReq)
            {
                // Returns a response with no status when the request is queued, so callers must
                // treat a null status as "not reported".
                string methodname = "ContentIndexingTasks:CreateCITask";
                // No status is attached here, so on the queued path the response is filled only
                // from the handler's reply XML.
                CITaskMsgResp taskResp = new CITaskMsgResp();
                try
                {
                    if (taskReq != null)
                    {
                        // convert the incoming CITaskMsgReq object to XML String.
                        string taskReqXml = XMLEncoder.encode(taskReq);
                        LogUtil.getLogger().DebugLvl(methodname, DM2ErrorCode.MSG_LEVEL_DEBUG5, "Creating message in the queue.");

                        //control the add in thread(synchronized)
                        global::com.pelvevel.biz.queue.ActiveMQHandler activehandler = new global::com.pelvevel.biz.queue.ActiveMQHandler();
                        // Add returns the new message as XML. A null or blank reply skips
                        // decoding, so the response comes back empty with no error status.
                        String newMessageXml = activehandler.Add(QUEUENAME, taskReqXml);

                        // convert the recieved string to CITaskMsgResp
                        if (!string.IsNullOrWhiteSpace(newMessageXml))
                        {
                            // ReadXml fills taskResp in place from the reply, including
                            // referenceKey and any status the reply carries.
                            XMLDecoder.ReadXml(newMessageXml, taskResp);
                            // The key only decides whether the success line is logged; a missing
                            // key sets no error.
                            if (!string.IsNullOrWhiteSpace(taskResp.referenceKey))
                            {
                                LogUtil.getLogger().DebugLvl(methodname, DM2ErrorCode.MSG_LEVEL_DEBUG5, "Message created");
                            }
                        }
                    }
                    else
                    {
                        // A null request sets error status 1001; an exception sets 1003.
                        LogUtil.getLogger().DebugLvl(methodname, DM2ErrorCode.MSG_LEVEL_DEBUG1, "Input request is null.");
                        taskResp.status = new GenericResp();
                        taskResp.status.errorCode = 1001;
                        taskResp.status.errorMessage = "Input request is null.";
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is returned to the caller as 1003 with the exception text.
                    LogUtil.getLogger().logException(methodname, ex);
                    taskResp.status = new GenericResp();
                    taskResp.status.errorCode = 1003;
                    taskResp.status.errorMessage = ex.Message;
                }
                return taskResp;
            }

            /// <summary>
            /// This method process the CI task and delete the content from queue.
            /// </summary>
            /// <param name="taskReq"></param>
            /// <returns></returns>
            public static CITaskMsgResp DoCITask(CITaskMsgReq taskReq)
            {
                string methodname = "ContentIndexingTasks:DoCITask";

                #region Initilize
                // Status is created up front so every error branch below can set errorCode and
                // errorMessage without a null check.
                CITaskMsgResp taskResp = new CITaskMsgResp() {status = new GenericResp()};
                #endregion

                try
                {
                    // A null request and an empty referenceKey both land in the 1001 branch.
                    if (taskReq != null && !string.IsNullOrEmpty(taskReq.referenceKey))
                    {
                        // control the deletion through active Queue(synchronized)
                        global::com.pelvevel.biz.queue.ActiveMQHandler activehandler = new global::com.pelvevel.biz.queue.ActiveMQHandler();
                        // The result is tested only against null below; a null result skips every
                        // later step.
                        string deletedMessageXml = activehandler.DeleteMessage(QUEUENAME, taskReq.referenceKey);

                        // When the delete returns null, no branch runs. The pre-made status is
                        // returned as is, with no error code set and no indexing done.
                        if (deletedMessageXml != null)
                        {
                            // Add back the same message in queue at last
                            string updatedMessageXml = activehandler.AddToQueue(QUEUENAME, taskReq.referenceKey);

                            // convert the recieved string to CITaskMsgResp
                            CITaskMsgResp newTaskReq = new CITaskMsgResp();
                            // Only the decoded referenceKey is used, as the check that the re-add
                            // worked; the object is otherwise discarded.
                            XMLDecoder.ReadXml(updatedMessageXml, newTaskReq);
                            // A blank key is reported as 1001 "Error adding message in queue." and
                            // skips indexing.
                            if (!string.IsNullOrWhiteSpace(newTaskReq.referenceKey))
                            {
                                LogUtil.getLogger().DebugLvl(methodname, DM2ErrorCode.MSG_LEVEL_DEBUG5, "Starting Content indexing for message [{0}]", taskReq.referenceKey);

                                // Call the Content Indexing API
                                CentralIndex.IndexBasedCI obj = new CentralIndex.IndexBasedCI(Pelvevel.InfoRetrieval.Constants.CIEngineRole.ExchangeRole);
                                IndexBasedCIResp response;

                                // Update item in centralIndex if indexing flag is not set in any item.
                                if (taskReq.centralIndex.indexItems != null && taskReq.centralIndex.indexItems.Count > 0)
                                {
                                    // Items are changed in place on the request's own central
                                    // index, which is then the object sent to the indexer.
                                    foreach (CVCentralIndexItem item in taskReq.centralIndex.indexItems)
                                    {
                                        object value = 0;
                                        // A false return from getFieldValue makes the item take
                                        // the request's ciOptions; items whose lookup succeeds
                                        // keep their flag, and the looked-up value itself is never
                                        // read.
                                        if (false == item.getFieldValue(item.getNameToFieldId("indexingFlag"), ref value))
                                            item.indexingFlag = taskReq.ciOptions;
                                    }
                                }

                                // Only a positive policy id overrides the central index's own
                                // value; zero or a negative id leaves it unchanged.
                                if(taskReq.entityExtractionPolicyId > 0)
                                {
                                    taskReq.centralIndex.entityExtractionPolicyId = taskReq.entityExtractionPolicyId;
                                }

                                // Call the Index Based API & get the response items
                                response = obj.IndexContentFromFile(taskReq.centralIndex);
                                // With a null response the pre-made status stays in place.
                                // Otherwise the indexer's error object replaces it, and that
                                // object may itself be null.
                                if (response != null)
                                {
                                    taskResp.status = response.error;
                                    taskResp.ciFailedItems = response.ciFailedItems;
                                    taskResp.ciSuccessItems = response.ciSuccessItems;
                                }

                                // Writing the response.
                                if (taskResp.status != null && taskResp.status.errorCode == 0)
                                {
                                    LogUtil.getLogger().DebugLvl(methodname, DM2ErrorCode.MSG_LEVEL_DEBUG5, taskReq.centralIndex.jobId, "Finished Content indexing for message [{0}]", taskReq.referenceKey);
                                    taskResp.referenceKey = taskReq.referenceKey;
                                }
                                else if (taskResp.status == null)
                                {
                                    // Reached only when the indexer's response carried a null
                                    // error, which is then reported as failure 1003.
                                    taskResp.status = new GenericResp();
                                    taskResp.status.errorCode = 1003;
                                    taskResp.status.errorMessage = "Failed to content index.";
                                }
                            }
                            else
                            {
                                taskResp.status.errorCode = 1001;
                                taskResp.status.errorMessage = "Error adding message in queue.";
                            }
                        }
                    }
                    else
                    {
                        taskResp.status.errorCode = 1001;
                        taskResp.status.errorMessage = "CITaskMsgReq.referenceKey must be supplied.";
                    }
                }
                catch (Exception ex)
                {
                    // The exception text overwrites any status the indexer already reported.
                    taskResp.status.errorCode = 1003;
                    taskResp.status.errorMessage = ex.Message;
                    LogUtil.getLogger().logException(methodname, ex);
                }
                return taskResp;
            }

            /// <summary>
            /// This method will de-queued the entry from the Queue.
            /// </summary>
            /// <param name="taskReq"> Request object </param>
            /// <returns></returns>
            public static CITaskMsgResp EndCITask(CITaskMsgReq taskReq)
            {
                string methodname = "ContentIndexingTasks:EndCITask";
                CITaskMsgResp taskResp = new CITaskMsgResp() {status = new GenericResp() };
                try
                {
                    if (taskReq != null && !string.IsNullOrEmpty(taskReq.referenceKey))
                    {
                        // The key is echoed before the delete, so it is still returned when a
                        // later step throws.
                        taskResp.referenceKey = taskReq.referenceKey;
                        LogUtil.getLogger().DebugLvl(methodname, DM2ErrorCode.MSG_LEVEL_DEBUG5, "Removing message[{0}] from the queue.", taskReq.referenceKey);
                        global::com.pelvevel.biz.queue.ActiveMQHandler activehandler = new global::com.pelvevel.biz.queue.ActiveMQHandler();
                        // The deleted message is ignored, so removing a key that is not queued is
                        // not treated as an error.
                        activehandler.DeleteMessage(QUEUENAME, taskReq.referenceKey);

                        // Removing the Restore Path.
                        try
                        {
                            // Recursive delete of the restore directory. Its own try keeps a
                            // failure here from failing the task.
                            CVDirectory.Delete(taskReq.restorePath, true);
                        }
                        catch (Exception deleteEx)
                        {
                            LogUtil.getLogger().DebugLvl(methodname, DM2ErrorCode.MSG_LEVEL_DEBUG3, "Non-fatal exception while deleting path.{0}", deleteEx);
                        }
                        // NoError is set whether or not the directory delete worked.
                        taskResp.status.errorCode = DM2ErrorCode.DM2ErrorCode_NoError;
                    }
                    else
                    {
                        taskResp.status.errorCode = 1001;
                        taskResp.status.errorMessage = "CITaskMsgReq.referenceKey must be supplied.";
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.getLogger().logException(methodname, ex);
                    taskResp.status.errorCode = 1003;
                    // Unlike the other two methods, this message is prefixed with "Exception: ".
                    taskResp.status.errorMessage = "Exception: " + ex.Message.ToString();
                }
                return taskResp;
            }
            #endregion
        }
    }
}
