using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AppMsg;
using DM2ContentIndexingMsg;
using com.pelvevel.biz.search;
using PelvevelService.Logger;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    /// <summary>
    /// Content indexing of one request: finds the items to index, downloads them, extracts their
    /// text through the content extractor and writes it to the index, as a pipeline of tasks
    /// joined by bounded queues.
    /// </summary>
    public abstract class ContentIndexingBase
    {
        // Attribute keys sent to the content extractor with each request.
        protected const string INDEXSERVERLANGUAGE = "indexServerLanguage";
        protected const string PREVIEWEECACHETOKEN = "eeCacheToken";
        protected const string PREVIEWDCPLANID = "dcPlanId";
        protected const string PREVIEW_DC_POLICY_ID = "dcPolicyId";

        /// <summary>
        /// Limits the number of extractions running at once in this process.
        /// </summary>
        protected static readonly SemaphoreSlim _semaphoreSlim =
            new SemaphoreSlim(Environment.ProcessorCount, Environment.ProcessorCount);

        protected CVCentralIndexItemReq indexRequest;
        protected int subclientId;
        protected ulong JobId;
        protected int dcPlanId;
        protected int QueryBatchSize = 100;
        protected int BufferSize = 100;
        protected int CurrentBatchId;
        protected Dictionary<string, string> extraParams = new Dictionary<string, string>();
        protected CIConfiguration configuration = new CIConfiguration();

        /// <summary>
        /// Items written successfully; a field so that the insert tasks can use Interlocked.
        /// </summary>
        public int SuccessItemCount;

        public int DCPlanId
        {
            get { return dcPlanId; }
            set { dcPlanId = value; }
        }

        public int EntityExtractionPolicyId { get; set; }

        /// <summary>
        /// What to remove once an item is processed.
        /// </summary>
        public class CIConfiguration
        {
            public bool deleteSourceFilesAfterProcessing = true;
            public bool deleteSearchTextFileAfterProcessing = true;
        }

        /// <summary>
        /// Requests the pipeline failed to extract or to write, in the order they failed.
        /// </summary>
        protected ConcurrentQueue<SearchTextReq> FailedRequests = new ConcurrentQueue<SearchTextReq>();

        public abstract void Commit();
        public abstract RetrieveResp DownloadFile(GResultItem resultItem);
        protected abstract void setExactSearchEnabled();
        public abstract bool IsExactSearchEnabled();
        public abstract PreviewResponse CreateText(SearchTextReq req);
        public abstract CVSearchResp FindItemsForCI();
        public abstract bool Initialize(CVCentralIndexItemReq req);
        public abstract Tuple<List<Task>, BlockingCollection<SearchTextReq>> GetTaskDelegates(object input);
        public abstract GenericResp InsertText(SearchTextReq req);

        /// <summary>
        /// Takes each request from input, creates its text (CreateText) and passes it to output with
        /// ItemPath set to the text file; completes output when input is done. A
        /// ContentIndexingException from CreateText is fatal: the requests after it fail without
        /// extraction and the task ends with it, which aborts the job.
        /// </summary>
        protected virtual void TextGeneratorTask(BlockingCollection<SearchTextReq> output, BlockingCollection<SearchTextReq> input)
        {
            string methodName = "ContentIndexingBase:TextGeneratorTask";
            ContentIndexingException fatal = null;
            try
            {
                foreach (SearchTextReq req in input.GetConsumingEnumerable())
                {
                    PreviewResponse previewResponse = null;
                    try
                    {
                        previewResponse = fatal == null ? CreateText(req) : null;
                    }
                    catch (ContentIndexingException e)
                    {
                        fatal = e;
                        IndexLogger.Logger.DebugLvl(methodName, 1, JobId, "Fatal error creating the text for [{0}], error:{1}", req.ItemGuid, e.Message);
                    }
                    catch (Exception e)
                    {
                        IndexLogger.Logger.DebugLvl(methodName, 1, JobId, "Failed to create the text for [{0}], error:{1}", req.ItemGuid, e.Message);
                    }
                    if (previewResponse == null || !previewResponse.Success)
                    {
                        FailedRequests.Enqueue(req);
                        continue;
                    }
                    req.ItemPath = previewResponse.SearchTextPath;
                    req.PreviewPath = previewResponse.PreviewPath;
                    req.ErrNo = previewResponse.ErrNo;
                    req.GeoLocationTags = previewResponse.GeoLocationTags;
                    req.CustomProperties = previewResponse.CustomProperties;
                    output.Add(req);
                }
                if (fatal != null)
                {
                    throw fatal;
                }
            }
            finally
            {
                output.CompleteAdding();
            }
        }

        /// <summary>
        /// Takes each request from input and writes its text to the index (InsertText). A
        /// ContentIndexingException from InsertText is fatal, as in TextGeneratorTask.
        /// </summary>
        protected virtual void InsertTextTask(BlockingCollection<SearchTextReq> input)
        {
            string methodName = "ContentIndexingBase:InsertTextTask";
            ContentIndexingException fatal = null;
            foreach (SearchTextReq req in input.GetConsumingEnumerable())
            {
                // InsertText counts the items it wrote; one it marked failed instead is not counted.
                int written = SuccessItemCount;
                try
                {
                    GenericResp resp = fatal == null ? InsertText(req) : null;
                    if (resp?.errorCode == 0 && SuccessItemCount > written)
                    {
                        continue;
                    }
                }
                catch (ContentIndexingException e)
                {
                    fatal = e;
                    IndexLogger.Logger.DebugLvl(methodName, 1, JobId, "Fatal error inserting the text for [{0}], error:{1}", req.ItemGuid, e.Message);
                }
                catch (Exception e)
                {
                    IndexLogger.Logger.DebugLvl(methodName, 1, JobId, "Failed to insert the text for [{0}], error:{1}", req.ItemGuid, e.Message);
                }
                FailedRequests.Enqueue(req);
            }
            if (fatal != null)
            {
                throw fatal;
            }
        }

        /// <summary>
        /// The indexing options of the index writes for this request.
        /// </summary>
        protected virtual IndexingOptions GetIndexingOptions()
        {
            return indexRequest.indexingOptions;
        }

        /// <summary>
        /// True when the subclient is a data source whose properties go into each document: the
        /// SearchText requests, whose index server comes from the data source.
        /// </summary>
        protected virtual bool IsDataSource()
        {
            return indexRequest.opType == IndexOperationType.SearchText;
        }

        /// <summary>
        /// Drops from the extractor's response what must not be indexed (the status of the call);
        /// applying it twice gives the same result.
        /// </summary>
        protected virtual void FilterContentAnalyzerResponse(ref PreviewResponse previewResponse)
        {
            previewResponse?.CustomProperties?.nameValues?.RemoveAll(prop => prop.name == "status");
        }
    }
}
