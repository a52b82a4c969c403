using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AppMsg;
using DM2ContentIndexingMsg;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    /// <summary>
    /// Content indexing of one request: finds the items to index, downloads them, extracts their
    /// text through the content extractor and writes it to the index, as a pipeline of tasks
    /// joined by bounded queues.
    /// </summary>
    public class ContentIndexingBase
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

        public virtual void Commit() { throw new NotImplementedException(); }
        public virtual RetrieveResp DownloadFile(GResultItem resultItem) { throw new NotImplementedException(); }
        protected virtual void setExactSearchEnabled() { throw new NotImplementedException(); }
        public virtual bool IsExactSearchEnabled() { throw new NotImplementedException(); }
        public virtual PreviewResponse CreateText(SearchTextReq req) { throw new NotImplementedException(); }
        public virtual CVSearchResp FindItemsForCI() { throw new NotImplementedException(); }
        public virtual bool Initialize(CVCentralIndexItemReq req) { throw new NotImplementedException(); }
        public virtual Tuple<List<Task>, BlockingCollection<SearchTextReq>> GetTaskDelegates(object input) { throw new NotImplementedException(); }
        public virtual GenericResp InsertText(SearchTextReq req) { throw new NotImplementedException(); }

        /// <summary>
        /// Takes each request from input, creates its text (CreateText) and passes it to output;
        /// completes output when input is done.
        /// </summary>
        protected virtual void TextGeneratorTask(BlockingCollection<SearchTextReq> output, BlockingCollection<SearchTextReq> input)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Takes each request from input and writes its text to the index (InsertText).
        /// </summary>
        protected virtual void InsertTextTask(BlockingCollection<SearchTextReq> input)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The indexing options of the index writes for this request.
        /// </summary>
        protected virtual IndexingOptions GetIndexingOptions()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// True when the subclient is a data source whose properties go into each document.
        /// </summary>
        protected virtual bool IsDataSource()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Drops from the extractor's response what must not be indexed; applying it twice gives
        /// the same result.
        /// </summary>
        protected virtual void FilterContentAnalyzerResponse(ref PreviewResponse previewResponse)
        {
            throw new NotImplementedException();
        }
    }
}
