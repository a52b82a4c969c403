/*
 * Runs one content-indexing job for a subclient: it downloads items, extracts their text through
 * the preview service and writes the text and status fields into the index server. Initialize must
 * run first, because it stores indexRequest and builds Criteria, and nearly every later method
 * reads them. GetTaskDelegates links three long-running tasks through two bounded blocking
 * collections (download, then text generation, then insert), so several items flow at once.
 * CreateText is throttled by the shared _semaphoreSlim and reuses cached output when it exists.
 * Failed items go through UpdateErrorCodeForItem, and Commit sends the final commit unless the
 * request opted out.
 */
using AppMsg;
using Pelvevel.InfoRetrieval.Constants;
using Pelvevel.Utils;
using PelvevelService.Common;
using PelvevelService.Logger;
using CvDotNetCoreStub;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using LongPath;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using com.pelvevel.biz.common;
using com.pelvevel.biz.restore;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public class ContentIndexingEdge : ContentIndexingBase
    {
        const string DATASOURCEEENERPROPNAME = "EntityExtractionNER";
        const string PREVIEWREQEENERPROPNAME = "entitiesToExtractNER";
        const string DATASOURCEEERERPROPNAME = "EntityExtractionRER";
        const string PREVIEWREQEERERPROPNAME = "entitiesToExtractRER";
        /// <summary>
        /// Has a separator on both sides, so PreserveFile can add a file name straight after it and
        /// place it under the folder two levels above the item.
        /// </summary>
        private static string CIFAILURE_DUMP_PATH = @"\CIFailures\";
        /// <summary>
        /// Built once by Initialize and shared by FindItemsForCI, UpdateItemInIndex and Commit;
        /// calling those before Initialize leaves it null.
        /// </summary>
        public CentralIndexSearchCriteria Criteria { get; set; }
        /// <summary>
        /// Sent to the preview service as the INDEXSERVERLANGUAGE attribute on every
        /// PreviewRequest.
        /// </summary>
        public IndexServerLanguage CloudLanguage { get; set; }

        /// <summary>
        /// Gates the preview-path property in SetIndexedFields; with it false,
        /// GetRelativePreviewPath and CompressPreview are never reached from there.
        /// </summary>
        public bool storePreviewPathInIndex = false;
        /// <summary>
        /// Written to the sync-upload cache entry by CleanUp when the local file was not deleted.
        /// </summary>
        public const uint APP_SYNC_FLAG_PREVIEW_EXTRACTION_TASK_COMPLETE = 0x200;

        /// <summary>
        /// Pages through candidate items using the stored request and QueryBatchSize, so it depends
        /// on Initialize having set both indexRequest and Criteria.
        /// </summary>
        public override CVSearchResp FindItemsForCI()
        {
            return Criteria.FindItemsForCI(indexRequest, QueryBatchSize);
        }

        /// <summary>
        /// Stores the request, fills default indexing options and builds Criteria only when it is
        /// still null, so a second call keeps the first Criteria even for a different request. It
        /// either returns true or throws; it has no path that returns false.
        /// </summary>
        public override bool Initialize(CVCentralIndexItemReq req)
        {
            string methodName = "ContentIndexingEdge:Initialize";
            bool result = false;
            try
            {
                indexRequest = req;

                // Later code reads indexingOptions.coreType to pick the document key, so a null
                // here is replaced with defaults.
                if (indexRequest.indexingOptions == null)
                {
                    indexRequest.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                }

                if (Criteria == null)
                {
                    List<CIServer> indexServer = null;
                    // For SearchText the server list comes from the data source. Only a null
                    // result falls back to SearchImpl.GetIndexServer; an empty list is kept as is.
                    if (req.opType == IndexOperationType.SearchText)
                    {
                        indexServer = DataSourceImpl.GetDataSourceBySubClient(indexRequest.appId.subclientId);
                    }
                    if (indexServer == null)
                    {
                        indexServer = SearchImpl.GetIndexServer(indexRequest);
                    }

                    // Runs before Criteria is created so that extraParams already holds the
                    // exact-search entry when UpdateItemInIndex and Commit later pass it to the
                    // server.
                    setExactSearchEnabled();

                    if (indexServer != null && indexServer.Count > 0)
                    {
                        IndexLogger.Logger.DebugLvl(methodName, 2, indexRequest.jobId, "CIServer for the subclientid[{0}] is [{1}].", subclientId, indexServer[0].cIServerURL);
                    }
                    Criteria = CentralIndexSearchCriteria.Create(indexRequest.appId.subclientId, indexServer, indexedDataType: 0, isSingletonWS: false,engineType: AnalyticsEngineType.Unknown);

                    if (req.opType == IndexOperationType.SearchText)
                    {
                        // A null data source makes the next lines throw, which the catch below
                        // turns into a connection error. When the literal properties lack
                        // "data_source_type", TryGetValue yields null and DataSourceType is set to
                        // null.
                        var dataSource = DataSourceImpl.GetDataSourceDetailsForSubClientIdWitRetry(indexRequest.appId.subclientId);
                        var literalProp = DataSourceImpl.GetLiteralProperties(dataSource.LiteralProperties);
                        Criteria.DataSourceId = dataSource.dataSourceId;
                        Criteria.DataSourceName = dataSource.datasourceName;
                        if (literalProp != null)
                        {
                            literalProp.TryGetValue("data_source_type", out string dataSourceType);
                            Criteria.DataSourceType = dataSourceType;
                        }
                    }
                }
                result = true;
            }
            catch (Exception ex)
            {
                // Callers get a plain Exception whose text embeds the original message, whatever
                // stage actually failed.
                var exMessage = string.Format("Error connecting to Indexing Server, exception during creating criteria.Exception[{0}] ", ex.Message);
                IndexLogger.Logger.DebugLvl(methodName, 1, indexRequest.jobId, "Exception in getting criteria :", ex.Message);

                throw new Exception(exMessage);
            }
            return result;
        }

        /// <summary>
        /// Builds a retrieve request from the result item's archive location and a fresh random
        /// UserGuid for each call, then restores synchronously. It returns null on any failure,
        /// which DownloadTask treats as a failed download.
        /// </summary>
        public override RetrieveResp DownloadFile(GResultItem resultItem)
        {
            var methodName = "ContentIndexingEdge:DownloadFile";
            RetrieveResp downloadinformation = null;
            Stopwatch sw = Stopwatch.StartNew();

            try
            {
                RetrieveReq req = new RetrieveReq
                {
                    AppType = 33,
                    SubclientId = resultItem.appId,
                    ArchiveFileID = resultItem.aFileId,
                    ArchiveFileOffset = resultItem.aFileOffset,
                    CommcellNumber = resultItem.commcellNo,
                    FileName = resultItem.fileName,
                    UserGuid = Guid.NewGuid().ToString()
                };

                IndexLogger.Logger.DebugLvl(methodName, 3, indexRequest.jobId, "Submitting restore for [{0}]", resultItem.turboGuid);
                downloadinformation = RetrieveItemThroughAPI.Retrieve(req); //sync restore
            }
            catch (Exception e)
            {
                IndexLogger.Logger.DebugLvl(methodName, 1, indexRequest.jobId, "Failed to download the item:{0}, error:{1}", resultItem.turboGuid, e);
            }
            finally
            {
                // Integer division of milliseconds, so 1,999 ms logs as 1 sec and anything under
                // 1,000 ms logs as 0.
                IndexLogger.Logger.DebugLvl(methodName, 4, indexRequest.jobId, "Time taken to Download for [{0}] : {1} sec", resultItem.turboGuid, sw.ElapsedMilliseconds / 1000);
            }
            return downloadinformation;
        }

        /// <summary>
        /// A non-blank VersionGuid wins over ItemGuid, so a versioned request reads and writes its
        /// cache under the version's guid and not under the item's.
        /// </summary>
        private string GetGuidForPreviewPath(SearchTextReq req)
        {
            var methodName = "IndexBasedCI:GetGuidForPreviewPath";
            if (!string.IsNullOrWhiteSpace(req.VersionGuid))
            {
                IndexLogger.Logger.DebugLvl(methodName, 5, indexRequest.jobId, "Using  oldPath/turboguid [{0}]", req.VersionGuid);
                return req.VersionGuid;
            }
            return req.ItemGuid;
        }

        /// <summary>
        /// Checks the cache folder for each output the flags ask for; a hit on either one sets
        /// previewPathExist. When both ExtractText and GeneratePreview are requested, both paths
        /// must be found. For example, a text-only request with cached text returns a response
        /// whose PreviewPath is null, while a both-outputs request with only a cached preview
        /// returns null.
        /// </summary>
        private PreviewResponse ReturnSearchOrPreviewIfExists(string cachePath, CEOperationType extType)
        {
            var methodName = "IndexBasedCI:ReturnSearchOrPreviewIfExists";
            PreviewResponse previewResponse = null;
            try
            {
                string searchTexPath = null;
                string previewPath = null;
                bool previewPathExist = false;

                if ((extType & CEOperationType.GeneratePreview) == CEOperationType.GeneratePreview)
                {
                    if (SearchUtils.TryGetPreviewPath(cachePath, string.Empty, out previewPath))
                    {
                        previewPathExist = true;
                        IndexLogger.Logger.DebugLvl(methodName, 3, indexRequest.jobId, "TryGetPreviewPath return PreviewPath[{0}]", previewPath);
                    }
                }
                if ((extType & CEOperationType.ExtractText) == CEOperationType.ExtractText)
                {
                    if (SearchUtils.TryGetSearchTextPath(cachePath, out searchTexPath))
                    {
                        previewPathExist = true;
                        IndexLogger.Logger.DebugLvl(methodName, 3, indexRequest.jobId, "TryGetSearchTextPath return searchPath[{0}]", searchTexPath);
                    }
                }

                if ((extType & CEOperationType.ExtractText) == CEOperationType.ExtractText && (extType & CEOperationType.GeneratePreview) == CEOperationType.GeneratePreview)
                {
                    if (string.IsNullOrWhiteSpace(previewPath) || string.IsNullOrWhiteSpace(searchTexPath))
                    {
                        previewPathExist = false;
                    }
                }
                if (previewPathExist)
                {
                    previewResponse = new PreviewResponse
                    {
                        SearchTextPath = searchTexPath,
                        PreviewPath = previewPath,
                        Success = true
                    };
                }
            }
            catch (Exception e)
            {
                // Any error only means "not cached": the method returns null and CreateText calls
                // the preview service again.
                IndexLogger.Logger.DebugLvl(methodName, 10, indexRequest.jobId, "Non-fatal exception  [{0}]", e.Message);
            }

            return previewResponse;
        }

        /// <summary>
        /// Always carries the server language. A cache token holding the job id is added when
        /// either a DC plan or an entity-extraction policy id is positive. The plan id wins over
        /// the policy id: with DCPlanId 5 and policy 7 the map holds language, token and
        /// PREVIEWDCPLANID=5, and no policy id.
        /// </summary>
        public virtual PreviewRequest PreparePreviewRequest(SearchTextReq req, String cachePath)
        {
            IndexServerLanguage serverLanguage = this.CloudLanguage;
            List<CEOpTypeAttrMap> customMap = null;

            customMap = new List<CEOpTypeAttrMap>()
                        { new CEOpTypeAttrMap() {attrKey = INDEXSERVERLANGUAGE, attrValue = serverLanguage.ToString()} };

            if (this.DCPlanId > 0 || this.EntityExtractionPolicyId > 0)
            {
                customMap.Add(new CEOpTypeAttrMap()
                {
                    attrKey = PREVIEWEECACHETOKEN,
                    attrValue = indexRequest.jobId.ToString()
                });
                if (this.DCPlanId > 0)
                {
                    customMap.Add(new CEOpTypeAttrMap()
                    {
                        attrKey = PREVIEWDCPLANID,
                        attrValue = this.DCPlanId.ToString()
                    });

                }
                else
                {
                    customMap.Add(new CEOpTypeAttrMap()
                    {
                        attrKey = PREVIEW_DC_POLICY_ID,
                        attrValue = this.EntityExtractionPolicyId.ToString()
                    });
                }
            }
            return new PreviewRequest()
            {
                SubClientId = subclientId,
                documentId = req.ItemGuid,
                ExtractionMode = req.ExtractionType,
                RestoredItemPath = req.ItemPath,
                requestParamMap = customMap,
                OutputDir = cachePath,
                IsJournal = req.IsJournal
            };
        }

        /// <summary>
        /// Produces the extracted text (and preview, if flagged) for one request. It waits for a
        /// permit from the shared semaphore, checks the input file, reuses the cache or calls the
        /// preview service, and in finally records failures, cleans up and releases the permit. The
        /// returned value can be null, a cached response, or a service response with Success false.
        /// </summary>
        public override PreviewResponse CreateText(SearchTextReq req)
        {
            var methodName = "IndexBasedCI:CreateText";
            Stopwatch sw = Stopwatch.StartNew();
            GenericResp resp = new GenericResp();
            bool isErroneous = false;
            int errorCode = 0;
            string errorMessage = null;
            bool isSlimLockRequired = false;
            PreviewResponse previewResponse = null;

            try
            {
                IndexLogger.Logger.DebugLvl(methodName, 4, indexRequest.jobId, "Input itemguid [{0}] , ExtractionType : [{1}], Path [{2}] with semaphore count [{3}]", req.ItemGuid, req.ExtractionType.ToString(), req.ItemPath, _semaphoreSlim.CurrentCount);

                // 600000 ms is a 10-minute wait. isSlimLockRequired becomes true only after Wait
                // succeeds, so finally never releases a permit that was not taken.
                if (_semaphoreSlim.Wait(600000))
                {
                    isSlimLockRequired = true;
                    if (!string.IsNullOrEmpty(req.ItemPath))
                    {
                        // A missing file is sorted by its parent folder. A missing folder throws
                        // ContentIndexingException 10375, an existing folder throws
                        // ArgumentException, and an empty parent name throws
                        // ContentIndexingException 10375 too.
                        if (!CVFile.Exists(req.ItemPath))
                        {
                            IndexLogger.Logger.DebugLvl(methodName, 1, indexRequest.jobId, "File doesn't exist [{0}]", req.ItemPath);
                            var directoryName = CVFile.GetParentDirectory(req.ItemPath);

                            if (!string.IsNullOrEmpty(directoryName))
                            {
                                if (!CVDirectory.Exists(directoryName))
                                {
                                    throw new ContentIndexingException("Fatal error as folder is deleted:" + directoryName, 10375);
                                }
                                throw new ArgumentException("File path doesn't exist.");
                            }

                            throw new ContentIndexingException("Fatal error as folder is empty:" + req.ItemPath, 10375);
                        }
                    }
                    else
                    {
                        throw new ArgumentException("File path is empty.");
                    }
                    // The cache folder is derived from GetGuidForPreviewPath, so the lookup below
                    // and the OutputDir given to the service point to the same place.
                    string cachePath = SearchUtils.ConstructPathToSavePreview(GetGuidForPreviewPath(req), PreviewContentMode.Ignore);
                    previewResponse = ReturnSearchOrPreviewIfExists(cachePath, req.ExtractionType);
                    if (previewResponse == null)
                    {
                        PreviewRequest previewRequest = PreparePreviewRequest(req, cachePath);
                        using (TimerLog invokePreviewServiceLogger = new TimerLog(LogUtil.getLogger(), methodName, 3, "PreviewService for Guid: " + req.ItemGuid + " and mode : [" + req.ExtractionType.ToString() + "] ", true))
                        {
                            previewResponse = SearchUtils.invokePreviewServiceViaDoAnalysis(previewRequest, indexRequest.jobId);
                        }
                        FilterContentAnalyzerResponse(ref previewResponse);
                        // A null or unsuccessful response leaves errorCode at 0, so finally marks
                        // the item CiFailed with code "4".
                        if (previewResponse != null && previewResponse.Success)
                        {
                            FilterContentAnalyzerResponse(ref previewResponse);
                            IndexLogger.Logger.DebugLvl(methodName, 3, indexRequest.jobId, "Successfully called invokePreviewService guid [{0}], ExtractionType[{1}]", req.ItemGuid, req.ExtractionType.ToString());
                        }
                        else
                        {
                            isErroneous = true;
                            IndexLogger.Logger.DebugLvl(methodName, 1, indexRequest.jobId, "Failed to generate the search text for [{0}]", req.ItemGuid);
                        }
                    }
                    else
                    {
                        IndexLogger.Logger.DebugLvl(methodName, 3, indexRequest.jobId, "ReturnSearchOrPreviewIfExists returned not null. cachePath[{0}]", cachePath);
                    }
                }

                else
                {
                    // 7001 is the same code HandleException gives timeouts. Finally turns it into
                    // ExtractionFailed and skips CleanUp, so the input file stays in place.
                    isErroneous = true;
                    errorCode = 7001;
                    errorMessage = "Failed to get slim lock for extraction, marking document as timeout failure";
                    IndexLogger.Logger.DebugLvl(methodName, 1, indexRequest.jobId, $"{errorMessage} for {req.ItemGuid} and with remaining lock count {_semaphoreSlim.CurrentCount}");
                }
            }
            catch (ContentIndexingException e)
            {
                isErroneous = true;
                HandleException(e, ref errorCode);
            }
            catch (ArgumentException e)
            {
                // errorCode stays 0, so this message becomes the error text written by
                // UpdateErrorCodeForItem in finally.
                isErroneous = true;
                IndexLogger.Logger.Error(methodName, e.Message);

                resp = new GenericResp {
                    errorMessage = e.Message,
                    errorCode = 3022
                };
                errorMessage = resp.errorMessage;
                IndexLogger.Logger.logException(methodName, e);
            }
            catch (Exception e)
            {
                isErroneous = true;
                resp = new GenericResp {
                    errorMessage = e.Message,
                    errorCode = 3001
                };
                errorMessage = resp.errorMessage;
                IndexLogger.Logger.logException(methodName, e);
            }
            finally
            {
                try
                {
                    // errorCode 0 means CiFailed, 7001 means ExtractionFailed, and any code
                    // HandleException set (such as 3011 or 3032) leaves the index entry untouched.
                    if (isErroneous)
                    {
                        if (errorCode == 0)
                        {
                            UpdateErrorCodeForItem(req, errorMessage, "4", CIStatus.CiFailed);
                        }
                        else if(errorCode == 7001)
                        {
                            // when content extraction is giving time out we are making it as CIStatus.ExtractionFailed  
                            UpdateErrorCodeForItem(req, errorMessage, "4", CIStatus.ExtractionFailed);
                        }
                        else
                        {
                            IndexLogger.Logger.DebugLvl(methodName, 4, indexRequest.jobId, "Skip updating index for the itemguid [{0}]", req.ItemGuid);
                        }
                    }
                    // Runs for successful and failed items alike, but not for semaphore or
                    // operation timeouts.
                    if (configuration.deleteSourceFilesAfterProcessing && errorCode != 7001)
                    {
                        CleanUp(req, isErroneous);
                    }
                }
                catch (ContentIndexingException e)
                {
                    // A fatal error while marking the item aborts the job, as in InsertText.
                    IndexLogger.Logger.logException(methodName, e);
                    throw;
                }
                catch (Exception e)
                {
                    IndexLogger.Logger.DebugLvl(methodName, 1, indexRequest.jobId, "Failed to delete the path:{0}, error:{1}", req.ItemPath, e.Message);
                }
                finally
                {
                    // Sits in an inner finally so the permit is returned even when the catch above
                    // rethrows.
                    if (isSlimLockRequired)
                    {
                        _semaphoreSlim.Release();
                    }
                }
                // Skipped when the inner block rethrows, because the exception then leaves the
                // outer finally early.
                IndexLogger.Logger.DebugLvl(methodName, 3, indexRequest.jobId, "Time taken to generate text for [{0}] : {1} milliseconds", req.ItemGuid, sw.ElapsedMilliseconds);
            }
            return previewResponse;
        }

        /// <summary>
        /// Producer for the pipeline. It downloads one item, picks its document id to match
        /// GetIndexingKey, and queues a text-only extraction request. Finally always calls
        /// CompleteAdding, so the consumer ends whether zero or one request was added; a failed
        /// download is only logged here and queues nothing.
        /// </summary>
        protected void DownloadTask(BlockingCollection<SearchTextReq> output, GResultItem resultItem)
        {
            var methodName = "IndexBasedCI:DownloadTask";
            try
            {
                RetrieveResp downloadInformation = DownloadFile(resultItem);
                string docId = null;
                // The Strecth core type uses documentId, matching the CONTENTID key; otherwise
                // turboGuid matches CV_TURBO_GUID.
                if (indexRequest.indexingOptions != null && indexRequest.indexingOptions.coreType == IndexCoreType.Strecth)
                {
                    docId = resultItem.documentId;
                    IndexLogger.Logger.DebugLvl(methodName, 3, indexRequest.jobId, "Using documentId to downloadtext {0}", docId);
                }
                else
                {
                    docId = resultItem.turboGuid;
                    IndexLogger.Logger.DebugLvl(methodName, 3, indexRequest.jobId, "Using turboGuid to downloadtext {0}", docId);
                }

                // Also covers a reported path that no longer exists on disk. The bare exception
                // only routes control to the catch, so the logged error text is the default
                // message.
                if (downloadInformation == null || string.IsNullOrEmpty(downloadInformation.DownloadPath) || !File.Exists(downloadInformation.DownloadPath))
                {
                    throw new Exception();
                }

                SearchTextReq textReq = new SearchTextReq
                {
                    ItemPath = downloadInformation.DownloadPath,
                    ItemGuid = docId,
                    ExtractionType = CEOperationType.ExtractText
                };

                // The collection is bounded by BufferSize, so Add blocks while the text generator
                // is behind.
                output.Add(textReq);
            }
            catch (Exception e)
            {
                IndexLogger.Logger.Error(methodName, "Failed to download for {0}, error:{1}", resultItem.turboGuid, e.Message);
            }
            finally
            {
                output.CompleteAdding();
            }
        }

        // This method will be called from content indexing execution thread for each row in partition.
        // Recommend: create a task to download first and place it in BC1.
        // Create a task to consume it from BC1 and do text extraction and place it in BC2.
        // Create a task to consume it from BC2 and update it in index.
        public override Tuple<List<Task>, BlockingCollection<SearchTextReq>> GetTaskDelegates(object input)
        {
            // A non-null input of another type throws InvalidCastException here. A null input
            // skips the download stage.
            GResultItem eachPartition = (GResultItem)input;
            // LongRunning suits these tasks because each one blocks on a collection for most of
            // its life.
            TaskFactory taskFactory = new TaskFactory(TaskCreationOptions.LongRunning, TaskContinuationOptions.None);
            List<Task> allTasks = new List<Task>();
            // Both links are bounded by BufferSize, so a slow stage holds back the stage before it
            // and memory stays limited.
            BlockingCollection<SearchTextReq> dtToTextGenTask = new BlockingCollection<SearchTextReq>(BufferSize);
            BlockingCollection<SearchTextReq> textGenToTextSaveTask = new BlockingCollection<SearchTextReq>(BufferSize);
            if (eachPartition != null)
            {
                allTasks.Add(taskFactory.StartNew(() => DownloadTask(dtToTextGenTask, eachPartition)));
            }
            // The text generator reads from the first collection and writes to the second, and the
            // insert task drains the second.
            allTasks.Add(taskFactory.StartNew(() => TextGeneratorTask(textGenToTextSaveTask, dtToTextGenTask)));
            allTasks.Add(taskFactory.StartNew(() => InsertTextTask(textGenToTextSaveTask)));

            // With a partition, the download task owns the first collection and null is returned.
            // Without one, the first collection is returned, and requests reach the text generator
            // only through it.
            return Tuple.Create(allTasks, eachPartition != null ? null : dtToTextGenTask);
        }

        /// <summary>
        /// The returned name is also the branch condition in UpdateItemInIndex. The Strecth core
        /// type uses CONTENTID; everything else, including null options, uses CV_TURBO_GUID.
        /// </summary>
        public virtual string GetIndexingKey()
        {
            var methodName = "IndexBasedCI:GetIndexingKey";
            if (indexRequest.indexingOptions != null && indexRequest.indexingOptions.coreType == IndexCoreType.Strecth)
            {
                IndexLogger.Logger.DebugLvl(methodName, 4, indexRequest.jobId, "Using contentid");
                return "CONTENTID";
            }
            IndexLogger.Logger.DebugLvl(methodName, 4, indexRequest.jobId, "Using cvturboguid");
            return "CV_TURBO_GUID";
        }

        /// <summary>
        /// Blank or missing paths do nothing, and delete errors are logged and swallowed.
        /// </summary>
        public void DeleteFile(string filePath)
        {
            var methodName = "IndexBasedCI:DeleteFile";
            // As of now deleting the file from local only, if required we can do for remote servers as well
            try
            {
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    if (CVFile.Exists(filePath))
                    {
                        CVFile.Delete(filePath);
                    }
                }
            }
            catch (Exception e)
            {
                IndexLogger.Logger.logException(methodName, e);
            }
        }

        /// <summary>
        /// Copies the item file for diagnostics when diagnostics are on for every item, or when the
        /// failed-only setting is on and this item failed. The target is two GetParentDirectory
        /// steps above the item, then CIFailures, then the file name. The folder is created on
        /// demand, an earlier copy with the same name is overwritten, and errors are only logged.
        /// </summary>
        public void PreserveFile(SearchTextReq req, bool isErroneous)
        {
            var methodName = "IndexBasedCI:PreserveFile";
            try
            {
                if (CVFile.Exists(req.ItemPath))
                {
                    // Backup failed file or all the time at diganostic path, if enabled
                    if (DM2WebLib.dmConf.IsCIDiagnosticEnabled() ||
                        (isErroneous && DM2WebLib.dmConf.IsCIFailedOnlyEnabled()))
                    {
                        string parentDir = CVFile.GetParentDirectory(req.ItemPath);
                        parentDir = CVFile.GetParentDirectory(parentDir);
                        string destPath = parentDir + CIFAILURE_DUMP_PATH;

                        if (!CVDirectory.Exists(destPath))
                        {
                            CVDirectory.CreateDirectory(destPath);
                        }
                        destPath += Path.GetFileName(req.ItemPath);
                        CVFile.CopyFile(req.ItemPath, destPath, true);

                        IndexLogger.Logger.DebugLvl(methodName, 5, indexRequest.jobId, "Copying file at [{0}] for diagnostic", destPath);
                    }
                }
            }
            catch (Exception e)
            {
                IndexLogger.Logger.logException(methodName, e);
            }
        }

        /// <summary>
        /// PreserveFile runs first because the item file may be deleted next. If the sync-upload
        /// record says backup is complete, the file is deleted and its cache entry removed.
        /// Otherwise, or if the delete fails, the entry is flagged with
        /// APP_SYNC_FLAG_PREVIEW_EXTRACTION_TASK_COMPLETE. Errors are only logged.
        /// </summary>
        public virtual void CleanUp(SearchTextReq req, bool isErroneous)
        {
            var methodName = "IndexBasedCI:CleanUp";
            try
            {
                bool backupCompleted = false;
                // Preserve file for diagnostic purpose
                PreserveFile(req, isErroneous);

                dmSyncUploadInfo dmInfo = new dmSyncUploadInfo();
                if (dmInfo.IsBackupComplete(req.ItemPath))
                {
                    try
                    {
                        LongPathFile.Delete(req.ItemPath);
                        IndexLogger.Logger.DebugLvl(methodName, 1, JobId, "Deleted file[{0}] from Webserver SyncUpload Cache as backup and preview is complete", req.ItemPath);
                        backupCompleted = true;
                    }
                    catch (Exception e)
                    {
                        IndexLogger.Logger.logException(methodName, e);
                        IndexLogger.Logger.DebugLvl(methodName, 1, JobId, "Unable to delete file[{0}] from Webserver SyncUpload Cache. Going to update the flag with preview complete", req.ItemPath);
                    }
                }


                if (backupCompleted)
                {
                    IndexLogger.Logger.DebugLvl(methodName, 1, JobId, "Delete file entry from SyncUploadCache db for localPath[{0}] returned status[{1}] .", req.ItemPath, dmInfo.DeleteCacheIfBackupComplete(req.ItemPath));
                }
                else
                {
                    IndexLogger.Logger.DebugLvl(methodName, 1, JobId, "Update file entry as preview complete in SyncUploadCache db for localPath[{0}] returned status[{1}] .", req.ItemPath, dmInfo.UpdateFlagForFilePath(req.ItemPath, APP_SYNC_FLAG_PREVIEW_EXTRACTION_TASK_COMPLETE));
                }
            }
            catch (Exception e)
            {
                IndexLogger.Logger.logException(methodName, e);
            }
        }

        /// <summary>
        /// Returns nothing here; UpdateErrorCodeForItem appends whatever an override returns.
        /// </summary>
        protected virtual List<NameValueMap> GetAdditionalProperties()
        {
            return null;
        }

        /// <summary>
        /// Writes a failure record for one item as a no-commit update, so it reaches the index only
        /// with the next commit. Errors go through HandleException: connection-type messages become
        /// a thrown ContentIndexingException, and other errors are swallowed.
        /// </summary>
        public void UpdateErrorCodeForItem(SearchTextReq req, string errorMessage, string code, CIStatus ciStatus = CIStatus.CiFailed)
        {
            var methodName = "IndexBasedCI:UpdateErrorCodeForItem";
            try
            {
                IndexLogger.Logger.DebugLvl(methodName, 3, indexRequest.jobId, "Updating erroneous item in index for [{0}] ", req.ItemGuid);
                // The failure record names the item by guid, as InsertText does, and by
                // GetIndexingKey, and carries ERRNO, APPID and CI_STATUS; caller properties
                // appended later may repeat these names.
                CVCentralIndexItemReq itemReq = new CVCentralIndexItemReq
                {
                    appId = new GenericEntity { subclientId = subclientId },
                    opType = IndexOperationType.Update,
                    indexItems = new List<CVCentralIndexItem>(),
                    indexingOptions = GetIndexingOptions(),
                    noCommit = true
                };
                List<NameValueMap> customProperties = new List<NameValueMap>()
                {
                    new NameValueMap{ name = "ERRNO", value = code },
                    new NameValueMap{ name = "APPID", value = subclientId.ToString() },
                    new NameValueMap{ name = "CI_STATUS", value = ((int)ciStatus).ToString() },
                    new NameValueMap{ name = GetIndexingKey(), value = req.ItemGuid }                                        
                };

                List<NameValueMap> courebasedProperties = GetAdditionalProperties();
                if (courebasedProperties != null)
                {
                    customProperties.AddRange(courebasedProperties.ToList());
                }

                itemReq.indexItems.Add( new CVCentralIndexItem
                {
                    versionGuid = req.VersionGuid,
                    guid = string.IsNullOrWhiteSpace(req.ItemGuid) ? null : req.ItemGuid,
                    customProperties = new NameValueMaps
                    {
                        nameValues = customProperties
                    }
                });
                if (req.CustomProperties?.nameValues?.Count > 0)
                {
                    itemReq.indexItems[0].customProperties.nameValues.AddRange(req.CustomProperties.nameValues);
                }

                if(itemReq != null && itemReq.indexItems != null && itemReq.indexItems.Count > 0)
                {
                    UpdateItemInIndex(itemReq);
                }
            }
            catch (Exception e)
            {
                IndexLogger.Logger.logException(methodName, e);
                int errorCodeValue = 0;
                HandleException(e, ref errorCodeValue);
            }
        }
        /// <summary>
        /// This class has no relative preview path. When SetIndexedFields reaches this call, its
        /// general catch logs the ArgumentException and returns null, and InsertText then marks the
        /// item CiFailed.
        /// </summary>
        public virtual String GetRelativePreviewPath(SearchTextReq req)
        {
            throw new ArgumentException("GetRelativePreviewPath not implemented for edge.");
        }

        /// <summary>
        /// Reached from SetIndexedFields only when the common-preview setting is on, with the same
        /// result as GetRelativePreviewPath.
        /// </summary>
        protected virtual bool CompressPreview(SearchTextReq req)
        {
            throw new ArgumentException("CompressPreview not implemented for edge.");
        }

        /// <summary>
        /// Builds all properties written for one item: ERRNO and the key, then BODY, preview path,
        /// the request's own properties, face and geolocation data, CI status, data-source literals
        /// and EXTRACTING_AT. ContentIndexingException is rethrown; any other error returns null.
        /// </summary>
        private NameValueMaps SetIndexedFields(SearchTextReq req)
        {
            var methodName = "IndexBasedCI:SetIndexedFields";
            try
            {
                // The UpdateModTime flag forces ErrNo to the ignore value, replacing any error
                // number the request already had.
                if ((req.SpecialFlags & (int)PreviewAndSearchTextFlags.UpdateModTime) > 0)
                    req.ErrNo = (int)CvComReg.Msg.Error.IGNORE_CONTENTINDEX_ERROR;

                if (req.ErrNo > 0)
                {
                    IndexLogger.Logger.DebugLvl(methodName, 4, JobId, "Errno is set to [{0}], contentid [{1}]", req.ErrNo, req.ItemGuid);
                }

                StringBuilder searchText = new StringBuilder();
                CIStatus cistatus = CIStatus.CiSuccess;

                NameValueMaps customProperties = new NameValueMaps
                {
                    nameValues = new List<NameValueMap>
                    {
                        new NameValueMap { name = "ERRNO", value = req.ErrNo.ToString() },
                        new NameValueMap { name = GetIndexingKey(), value = req.ItemGuid }
                    }
                };

                if (!string.IsNullOrEmpty(req.ItemPath))
                {
                    // The whole text file is read into memory. If it holds characters XML cannot
                    // carry, VerifyXmlChars throws and BODY is sent as an empty string, not left
                    // out.
                    searchText.Append(LongPathFile.ReadAllText(req.ItemPath));

                    try
                    {
                        XmlConvert.VerifyXmlChars(searchText.ToString());

                    }
                    catch (Exception e)
                    {
                        IndexLogger.Logger.DebugLvl(methodName, 3, indexRequest.jobId, "Invalid search text, error:{0}", e.Message);
                        searchText = searchText.Clear();
                    }
                    IndexLogger.Logger.DebugLvl(methodName, 5, indexRequest.jobId, "Updating 'body' and cistatus=[1] (CI_STATUS_SUCCESS) for [{0}]", req.ItemGuid);

                    var body = new NameValueMap
                    {
                        name = "BODY",
                        value = searchText.ToString()
                    };
                    customProperties.nameValues.Add(body);
                }

                // cistatus starts as CiSuccess and becomes CiFailed only when compression runs and
                // fails, in which case no path is added.
                if (storePreviewPathInIndex && !string.IsNullOrWhiteSpace(req.PreviewPath))
                {
                    if (CVFile.Exists(req.PreviewPath))
                    {
                        if (DM2WebLib.dmConf.isGenerateCommonPreviewEnabled())
                        {
                            cistatus = CompressPreview(req) ? CIStatus.CiSuccess : CIStatus.CiFailed;
                        }
                        if (cistatus == CIStatus.CiSuccess)
                        {
                            var previewPath = GetRelativePreviewPath(req);
                            if (string.IsNullOrWhiteSpace(previewPath))
                            {
                                IndexLogger.Logger.DebugLvl(methodName, 4, indexRequest.jobId, "Failed while getting preview path for document id [{0}]. ", req.ItemGuid);
                            }
                            else
                            {
                                var previewPathNameValue = new NameValueMap
                                {
                                    name = (this is ContentIndexingEdgeV2) ? "DB_PRV_CVI_FILE_NAME" : "PREVIEW_PATH",
                                    value = previewPath
                                };
                                customProperties.nameValues.Add(previewPathNameValue);
                            }
                        }
                    }
                }

                // Appended before the status check, so a status property supplied in the request
                // stops the computed one from being added.
                if (req.CustomProperties?.nameValues?.Count > 0)
                {
                    customProperties.nameValues.AddRange(req.CustomProperties.nameValues);
                }

                if (req.FaceDetectionResponse != null)
                {
                    var faceDetectionResponse = new NameValueMap
                    {
                        name = !(this is ContentIndexingEdgeV2) ? "FACE_DETECTION_RESPONSE" : "DB_PRV_CV_FACE_CATEGORIES",
                        value = req.FaceDetectionResponse
                    };
                    customProperties.nameValues.Add(faceDetectionResponse);
                }

                if (!string.IsNullOrWhiteSpace(req.GeoLocationTags))
                {
                    IndexLogger.Logger.DebugLvl(methodName, 20, indexRequest.jobId, "Adding geolocation tag [{0}]", req.GeoLocationTags);
                    NameValueMap geoLocationTag = new NameValueMap
                    {
                        name = !(this is ContentIndexingEdgeV2) ? "GEO_LOCATION" : IndexingConstants.GeoLocationPreview,
                        value = req.GeoLocationTags
                    };
                    customProperties.nameValues.Add(geoLocationTag);
                }


                // Status is added only for text or preview operations, and only when neither this
                // variant's status name nor ContentIndexingStatus is already present. For example,
                // a non-V2 item whose request already carries CIStatusBackup gets no second
                // status.
                if ((req.ExtractionType & CEOperationType.ExtractText) == CEOperationType.ExtractText || (req.ExtractionType & CEOperationType.GeneratePreview) == CEOperationType.GeneratePreview)
                {
                    if (customProperties.nameValues.FindIndex(prop => string.Equals(( !(this is ContentIndexingEdgeV2) ? IndexingConstants.CIStatusBackup : IndexingConstants.CIStatus), prop.name)) == -1)
                    {
                        if (customProperties.nameValues.FindIndex(prop => string.Equals(IndexingConstants.ContentIndexingStatus, prop.name)) == -1)
                        {
                            var cistatusNameValue = new NameValueMap
                            {
                                name =  ( !(this is ContentIndexingEdgeV2) ? IndexingConstants.CIStatusBackup : IndexingConstants.CIStatus),
                                value = ((int)cistatus).ToString()
                            };
                            customProperties.nameValues.Add(cistatusNameValue);
                        }
                    }
                }

                // Status-like literal properties are added only when no status-like name is
                // present yet. All other literals are always added, even if a name already
                // appears.
                if (IsDataSource())
                {
                    var literalProperty = DataSourceImpl.GetLiteralProperties(subclientId);

                    if (literalProperty != null)
                    {
                        foreach (var prop in literalProperty)
                        {
                            var nameValue = new NameValueMap
                            {
                                name = prop.Key,
                                value = prop.Value
                            };
                            // Do not update ci status from datasource property
                            if (string.Equals(IndexingConstants.ContentIndexingStatus, nameValue.name) || string.Equals(IndexingConstants.CIStatusBackup, nameValue.name) || string.Equals(IndexingConstants.CIStatus, nameValue.name))
                            {
                                if (!customProperties.nameValues.Any(x => x.name == IndexingConstants.ContentIndexingStatus || x.name == IndexingConstants.CIStatusBackup || x.name == IndexingConstants.CIStatus))
                                {
                                    customProperties.nameValues.Add(nameValue);
                                }
                            }
                            else
                            {
                                customProperties.nameValues.Add(nameValue);
                            }
                        }
                    }

                    // Backup spefic property
                    if (!customProperties.nameValues.Any(x => x.name == IndexingConstants.DataSourceId))
                    {
                        int dataSourceId = DataSourceImpl.GetDataSourceIdForSubClient(subclientId);
                        if (dataSourceId == 0)
                        {
                            IndexLogger.Logger.DebugLvl(methodName, 10, JobId, "Failed to get the datasource id for subclient id {0}", subclientId);
                        }
                        else
                            customProperties.nameValues.Add(new NameValueMap { name = IndexingConstants.DataSourceId, value = dataSourceId.ToString() });
                    }
                }

                // Runs last, so EXTRACTING_AT follows every other property.
                AddOtherIndexFields(ref customProperties);
                return customProperties;
            }
            catch (ContentIndexingException e)
            {
                IndexLogger.Logger.logException(methodName, e);
                throw;
            }
            catch (Exception e)
            {
                IndexLogger.Logger.logException(methodName, e);
            }
            return null;
        }

        /// <summary>
        /// Adds EXTRACTING_AT as the current local time converted by
        /// Helpers.DateTimeToUnixTimeAsString. A null map or list is skipped, and errors are only
        /// logged.
        /// </summary>
        public virtual void AddOtherIndexFields(ref NameValueMaps properties)
        {
            var methodName = "ContentIndexingEdge:AddOtherIndexFields";
            try
            {
                IndexLogger.Logger.DebugLvl(methodName, 10, indexRequest.jobId, "Adding EXTRACTING_AT in the index field.");

                properties?.nameValues?.Add(new NameValueMap { name = "EXTRACTING_AT", value = Helpers.DateTimeToUnixTimeAsString(DateTime.Now) });
            }
            catch (Exception e)
            {
                IndexLogger.Logger.Error(methodName, "Exception {0}", e.Message);
            }
        }

        /// <summary>
        /// Maps an exception to an HTTP status. A protocol error with an HTTP response gives that
        /// response's code, a name-resolution or connect failure gives NotFound, a timeout gives
        /// RequestTimeout, and anything else, including non-web exceptions, stays
        /// InternalServerError.
        /// </summary>
        private HttpStatusCode GetHttpStatusCode(Exception ex)
        {
            var methodName = "IndexBasedCI:GetHttpStatusCode";
            HttpStatusCode statusCode = HttpStatusCode.InternalServerError;

            if (ex is WebException)
            {
                WebException webException = ex as WebException;

                if (webException.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse webResponse = webException.Response as HttpWebResponse;
                    if (webResponse != null)
                    {
                        statusCode = webResponse.StatusCode;
                    }
                }
                else if (webException.Status == WebExceptionStatus.NameResolutionFailure || webException.Status == WebExceptionStatus.ConnectFailure)
                {
                    statusCode = HttpStatusCode.NotFound;
                }
                else if (webException.Status == WebExceptionStatus.Timeout)
                {
                    statusCode = HttpStatusCode.RequestTimeout;
                }
            }

            IndexLogger.Logger.DebugLvl(methodName, 3, indexRequest.jobId, "WebException: StatusCode {0}", statusCode);
            return statusCode;
        }

        /// <summary>
        /// Sorts an error by its message. Connection failures (including a NotFound status), Java
        /// out-of-memory and internal server errors set 3011 and throw ContentIndexingException.
        /// "Expectation Failed" sets 3032 and timeouts or cancellations set 7001, and both return.
        /// Anything else leaves 0. Because errorCode is passed by ref, the caller keeps 3011 even
        /// when the throw follows.
        /// </summary>
        private void HandleException(Exception e, ref int errorCode)
        {
            var methodName = "IndexBasedCI:HandleException";
            errorCode = 0;
            if (e != null)
            {
                var httpStatusCode = GetHttpStatusCode(e);
                // A blank message skips every check, so the code stays 0 even when the status code
                // alone would have matched.
                if (!string.IsNullOrWhiteSpace(e.Message))
                {
                    if (e.Message.IndexOf("The remote name could not be resolved:", StringComparison.CurrentCultureIgnoreCase) != -1 ||
                        e.Message.IndexOf("Unable to connect to the remote server", StringComparison.CurrentCultureIgnoreCase) != -1 ||
                        e.Message.IndexOf("No connection could be made because the target machine actively refused it", StringComparison.CurrentCultureIgnoreCase) != -1 ||
                        httpStatusCode == HttpStatusCode.NotFound)
                    {
                        errorCode = 3011;
                        throw new ContentIndexingException("Unable to connect to the remote server.", 3011);
                    }
                    if (e.Message.IndexOf("java.lang.OutOfMemoryError", StringComparison.CurrentCultureIgnoreCase) != -1)
                    {
                        errorCode = 3011;
                        throw new ContentIndexingException("java.lang.OutOfMemoryError.", 3011);
                    }
                    if (e.Message.IndexOf("Expectation Failed", StringComparison.CurrentCultureIgnoreCase) != -1)
                    {
                        errorCode = 3032;
                        IndexLogger.Logger.Error(methodName, "Non-fatal Expectation Failed error, continuing with other items");
                        return;
                    }
                    if (e.Message.IndexOf("The operation has timed out", StringComparison.CurrentCultureIgnoreCase) != -1
                        || e.Message.IndexOf("A task was canceled", StringComparison.CurrentCultureIgnoreCase) != -1
                        )
                    {
                        errorCode = 7001;
                        IndexLogger.Logger.Error(methodName, "Non-fatal 'The operation has timed out' error, continuing with other items");
                        return;
                    }
                    if (e.Message.IndexOf("Internal Server Error", StringComparison.CurrentCultureIgnoreCase) != -1)
                    {
                        errorCode = 3011;
                        throw new ContentIndexingException("Internal Server Error.", 3011);
                    }
                }
            }
        }
        /// <summary>
        /// Writes one item's extracted fields to the index as a no-commit update and counts the
        /// success. Items with no properties, or with a zero subclient, are marked failed. Fatal
        /// ContentIndexingException errors are rethrown after finally has run.
        /// </summary>
        public override GenericResp InsertText(SearchTextReq req)
        {
            GenericResp resp = new GenericResp();
            var methodName = "IndexBasedCI:InsertText";
            Stopwatch sw = Stopwatch.StartNew();
            bool isErroneous = false;
            int errorCode = 0;
            string errorMessage = null;
            CVCentralIndexItemReq itemReq = null;

            try
            {
                if (subclientId == 0)
                {
                    throw new ArgumentException("Invalid subclient ID");
                }
                itemReq = new CVCentralIndexItemReq
                {
                    appId = new GenericEntity { subclientId = subclientId },
                    opType = IndexOperationType.Update,
                    indexItems = new List<CVCentralIndexItem>(),
                    indexingOptions = GetIndexingOptions(),
                    noCommit = true
                };

                itemReq.indexItems.Add( new CVCentralIndexItem
                {
                    versionGuid = req.VersionGuid,
                    guid = string.IsNullOrWhiteSpace(req.ItemGuid) ? null : req.ItemGuid,
                    customProperties = SetIndexedFields(req)
                });
                // Empty properties include the null that SetIndexedFields returns after an error.
                if (itemReq != null && itemReq.indexItems?.Count > 0 && itemReq != null && itemReq.indexItems[0]?.customProperties?.nameValues?.Count > 0)
                {
                    UpdateItemInIndex(itemReq);
                    // Interlocked keeps the shared counter correct when insert tasks for several
                    // partitions run at once.
                    Interlocked.Increment(ref SuccessItemCount);
                }
                else
                {
                    IndexLogger.Logger.DebugLvl(methodName, 1, indexRequest.jobId, "Error whilte extracting content [{0}], marking item as extraction failed", req.ItemGuid);
                    // errorMessage is still null at this point, so the failure record carries code
                    // "4" and no message.
                    UpdateErrorCodeForItem(req, errorMessage, "4", CIStatus.CiFailed);
                }
            }
            catch (ContentIndexingException)
            {
                isErroneous = true;
                // A nonzero code keeps finally from writing a failure record, but CleanUp still
                // runs before the rethrow.
                errorCode = 1003;
                throw;
            }
            catch (ArgumentException e)
            {
                isErroneous = true;
                IndexLogger.Logger.Error(methodName, e.Message);

                resp = new GenericResp {
                    errorMessage = e.Message,
                    errorCode = 3022
                };
                errorMessage = resp.errorMessage;
                IndexLogger.Logger.logException(methodName, e);
            }

            catch (Exception e)
            {
                isErroneous = true;
                resp = new GenericResp {
                    errorMessage = e.Message,
                    errorCode = 3001
                };
                errorMessage = resp.errorMessage;
                IndexLogger.Logger.logException(methodName, e);
                // May set 3032 or 7001, which skips the failure record, or may throw
                // ContentIndexingException with 3011 set, which leaves this method once finally
                // completes.
                HandleException(e, ref errorCode);
            }
            finally
            {
                try
                {
                    // Only unclassified failures get a record, with code "3". CreateText uses "4"
                    // for its failures.
                    if (isErroneous && errorCode == 0)
                    {
                        UpdateErrorCodeForItem(req, errorMessage, "3", CIStatus.CiFailed);
                    }
                    if (errorCode != 0)
                    {
                        IndexLogger.Logger.DebugLvl(methodName, 4, indexRequest.jobId, "Skip updating index for the itemguid [{0}]", req.ItemGuid);
                    }
                    // Controlled by deleteSearchTextFileAfterProcessing, not by the
                    // deleteSourceFilesAfterProcessing setting that CreateText checks.
                    if (configuration.deleteSearchTextFileAfterProcessing)
                    {
                        CleanUp(req, isErroneous);
                    }
                }
                catch (ContentIndexingException e)
                {
                    IndexLogger.Logger.logException(methodName, e);
                    throw;
                }
                catch (Exception e)
                {
                    IndexLogger.Logger.Error(methodName, "Failed to delete the search text:{0}, error:{1}", req.ItemPath, e);
                }
                IndexLogger.Logger.DebugLvl(methodName, 3, indexRequest.jobId, "Time taken in batch:{2} to insert text for [{0}] : {1} milliseconds", req.ItemGuid, sw.ElapsedMilliseconds, CurrentBatchId);
            }
            // Unless an ArgumentException or other non-fatal error replaced it, this is the
            // default GenericResp created at the start.
            return resp;
        }

        /// <summary>
        /// Per-item requests set noCommit true, and this request, with no items and noCommit false,
        /// is the one that sets it false. It is skipped when the job's own request has noCommit
        /// set.
        /// </summary>
        public override void Commit()
        {
            GenericResp resp = new GenericResp();
            var methodName = "IndexBasedCI:Commit";

            if (!indexRequest.noCommit)
            {
                Stopwatch sw = Stopwatch.StartNew();
                CVCentralIndexItemReq commitReq = new CVCentralIndexItemReq
                {
                    appId = new GenericEntity { subclientId = subclientId },
                    indexingOptions = GetIndexingOptions(),
                    noCommit = false
                };

                // The insert runs inside a MethodDiagNoLogs scope built with the central-index
                // lock prefix and mutex timeout, and the scope is disposed right after.
                using (new MethodDiagNoLogs(methodName,
                            EdgeOperationType.IndexContent,
                            subclientId,
                            commitReq,
                            resp,
                            Constants.CentralIndexLockPrefix,
                            ServerConstants.MutextTimeOut))
                {
                    Criteria.InsertNewItems(commitReq, true, true, extraParams);
                }
                IndexLogger.Logger.DebugLvl(methodName, 3, indexRequest.jobId, "Time taken to Commit the index : {0} milliseconds", sw.ElapsedMilliseconds);
            }
            else
            {
                IndexLogger.Logger.DebugLvl(methodName, 20, indexRequest.jobId, "skipping commit as nocommit is true.");
            }
        }
        public ContentIndexingEdge(int subclientId)
        {
            // Sets the subclient used in every request; the parameterless constructor leaves it 0,
            // which InsertText rejects.
            this.subclientId = subclientId;
        }
        public ContentIndexingEdge()
        {

        }
        /// <summary>
        /// Uses the same key choice as GetIndexingKey. Turbo-guid indexes go through UpdateIndex
        /// without extraParams, while CONTENTID indexes go through InsertNewItems, which also
        /// receives the exact-search entry.
        /// </summary>
        public virtual void UpdateItemInIndex(CVCentralIndexItemReq request)
        {
            string methodName = "ContentIndexingEdge:UpdateItemInIndex";
            if(GetIndexingKey()=="CV_TURBO_GUID")
            {
                IndexLogger.Logger.DebugLvl(methodName, 10, JobId, "calling  UpdateIndex to update the entry in the index server.");
                Criteria.UpdateIndex(request, false);
            }
            else
            {
                IndexLogger.Logger.DebugLvl(methodName, 10, JobId, "calling  InsertNewItems to update the entry in the index server.");
                Criteria.InsertNewItems(request, true, false, extraParams);
            }
            

        }

        /// <summary>
        /// Adds the exact-search entry with the value "True" at most once, so repeated calls leave
        /// extraParams unchanged. Errors are only logged.
        /// </summary>
        protected override void setExactSearchEnabled()
        {
            string methodName = "ContentIndexingEdge:setExactSearchEnabled";
            try
            {
                if (IsExactSearchEnabled())
                {
                    if (!extraParams.ContainsKey(EdgeExtendedParams.EDGE_EXTN_EXACT_SEARCH_SET.ToString()))
                    {
                        extraParams.Add(EdgeExtendedParams.EDGE_EXTN_EXACT_SEARCH_SET.ToString(), bool.TrueString.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                IndexLogger.Logger.logException(methodName, ex);
            }
        }

        /// <summary>
        /// Only a flag value of exactly 1 for the plan and subclient turns exact search on. Any
        /// other value or a lookup error gives false.
        /// </summary>
        public override bool IsExactSearchEnabled()
        {
            bool exactSearchEnabled = false;
            string methodName = "ContentIndexingEdge:IsExactSearchEnabled";
            try
            {
                dmCloud cloudObj = new dmCloud();
       
                if (cloudObj.GetExactSearchFlagFromDCPlanId(dcPlanId, subclientId) == 1)
                {
                    exactSearchEnabled = true;
                }
                else
                {
                    exactSearchEnabled = false;
                }
            }
            catch (Exception ex)
            {
                IndexLogger.Logger.logException(methodName, ex);
            }
            return exactSearchEnabled;
        }
    }
}
