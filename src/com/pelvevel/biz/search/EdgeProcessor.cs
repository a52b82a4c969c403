using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using AppMsg;
using DM2WebDB;
using DM2WebLib;
using DM2ContentIndexingMsg;
using XmlManagedMsg;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// One collect transaction of a subclient: its folder
    /// (processing root\subclientId\tranClientId\transactionId), its output collect file and its
    /// status. Create gives the same processor for the same transaction.
    /// </summary>
    public class EdgeProcessor
    {
        private const string PROCESSING_FOLDER = "CollectBatches";
        private const string COLLECT_FILE = "collect.xml";
        private const string OUTPUT_FILE = "collect_out.xml";
        private const string STATUS_FILE = "status.xml";

        private static readonly ConcurrentDictionary<string, EdgeProcessor> s_processors =
            new ConcurrentDictionary<string, EdgeProcessor>(StringComparer.Ordinal);

        private readonly int subclientId;
        private readonly int tranClientId;
        private bool queued;

        public string TransactionID { get; private set; }
        public string TransactionPath { get; private set; }
        public ProgressStatus Status { get; private set; }

        /// <summary>
        /// The output collect file, once the batch has succeeded.
        /// </summary>
        public string OutputFilePath
        {
            get { return Status.status == ProcessingStatus.SUCCESS ? Path.Combine(TransactionPath, OUTPUT_FILE) : null; }
        }

        /// <summary>
        /// True for a batch left without a final status and not running, e.g. after a restart.
        /// </summary>
        public bool AllowProcessingPendingBatch
        {
            get { return Status.status == ProcessingStatus.RUNNING && queued == false; }
        }

        private EdgeProcessor(int tranClientId, int subclientId, string transactionId, string transactionPath)
        {
            this.tranClientId = tranClientId;
            this.subclientId = subclientId;
            TransactionID = transactionId;
            TransactionPath = transactionPath;
            // The status survives in the transaction folder; a folder without one holds no batch.
            string statusFile = Path.Combine(transactionPath, STATUS_FILE);
            Status = File.Exists(statusFile)
                ? XMLDecoder.ReadXml(File.ReadAllText(statusFile), new ProgressStatus())
                : new ProgressStatus { status = ProcessingStatus.FAILED };
        }

        public static EdgeProcessor Create(int tranClientId, int subclientId, string transactionId)
        {
            string path = Path.Combine(GetProcessingRoot(dmConf.getRestoreFolderPath()), subclientId.ToString(),
                tranClientId.ToString(), transactionId);
            return s_processors.GetOrAdd(path, p => new EdgeProcessor(tranClientId, subclientId, transactionId, p));
        }

        /// <summary>
        /// The folder under baseFolder that holds the collect transactions.
        /// </summary>
        public static string GetProcessingRoot(string baseFolder)
        {
            return Path.Combine(baseFolder, PROCESSING_FOLDER);
        }

        /// <summary>
        /// Deletes a file of the transaction. The processor is forgotten, so a later Create reads
        /// the folder again.
        /// </summary>
        public void Delete(string file, bool force)
        {
            File.Delete(file);
            s_processors.TryRemove(TransactionPath, out _);
        }

        /// <summary>
        /// Takes the collect file into the transaction folder, marks the batch RUNNING and queues
        /// it.
        /// </summary>
        internal void Start(CVCentralIndexItemReq collectReq)
        {
            Directory.CreateDirectory(TransactionPath);
            File.Copy(collectReq.collectPath, Path.Combine(TransactionPath, COLLECT_FILE), true);
            queued = true;
            SetStatus(ProcessingStatus.RUNNING);
            System.Threading.Tasks.Task.Run(() => Process(collectReq));
        }

        /// <summary>
        /// Parses the collect file with the subclient's parser and applies the requests to the
        /// index in order, under the subclient's lock; ends SUCCESS or FAILED.
        /// </summary>
        private void Process(CVCentralIndexItemReq collectReq)
        {
            string taskName = "EdgeProcessor:Process";
            GenericResp response = new GenericResp();
            ProcessingStatus result = ProcessingStatus.FAILED;
            try
            {
                using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(taskName, EdgeOperationType.Backup,
                    subclientId, collectReq, response, Constants.CentralIndexLockPrefix, ServerConstants.MutextTimeOut))
                {
                    string collectFile = Path.Combine(TransactionPath, COLLECT_FILE);
                    string outputFile = Path.Combine(TransactionPath, OUTPUT_FILE);
                    ActionLogFileParser parser = new dmClient().GetIndexingClientType(subclientId) == IndexingClientType.eD365
                        ? new Dynamic365ActionLogParser(subclientId, tranClientId, collectFile, outputFile)
                        : new ActionLogFileParser(subclientId, tranClientId, collectFile, outputFile);
                    List<CVCentralIndexItemReq> requests = parser.Parse();

                    CentralIndexSearchCriteria criteria = CentralIndexSearchCriteria.Create(subclientId, SearchImpl.GetIndexServer(collectReq));
                    foreach (CVCentralIndexItemReq req in requests)
                    {
                        req.appId = collectReq.appId;
                        req.indexingOptions = collectReq.indexingOptions;
                        req.jobId = collectReq.jobId;
                        switch (Enum.Parse<CollectOperation>(req.indexItems[0].processingInfo))
                        {
                            case CollectOperation.InsertNewItems:
                                criteria.InsertNewItems(req, false, true);
                                break;
                            case CollectOperation.DeleteItems:
                                criteria.DeleteItems(req);
                                break;
                            default:
                                criteria.UpdateIndex(req, false);
                                break;
                        }
                    }
                    IndexBatchLogger.Logger.DebugLvl(taskName, IndexingMsg.LogLevel.DETAIL, "Applied [{0}] requests of transaction [{1}] of subclient [{2}]",
                        requests.Count, TransactionID, subclientId);
                }
                result = ProcessingStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                IndexBatchLogger.Logger.Error(taskName, "Transaction [{0}] of subclient [{1}] failed", TransactionID, subclientId);
                IndexBatchLogger.Logger.logException(taskName, ex);
            }
            queued = false;
            SetStatus(result);
        }

        private void SetStatus(ProcessingStatus status)
        {
            // A new object, so that a status already handed out keeps what it said.
            Status = new ProgressStatus { status = status };
            File.WriteAllText(Path.Combine(TransactionPath, STATUS_FILE), XMLEncoder.encode(Status));
        }
    }
}
