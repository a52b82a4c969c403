using System;
using AppMsg;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// One collect transaction of a subclient: its folder
    /// (processing root\subclientId\tranClientId\transactionId), its output collect file and its
    /// status. Create gives the same processor for the same transaction.
    /// </summary>
    public class EdgeProcessor
    {
        public string TransactionID { get; set; }
        public string TransactionPath { get; set; }
        public string OutputFilePath { get; set; }
        public ProgressStatus Status { get; set; }

        /// <summary>
        /// True for a batch left without a final status and not running, e.g. after a restart.
        /// </summary>
        public bool AllowProcessingPendingBatch { get; set; }

        public static EdgeProcessor Create(int tranClientId, int subclientId, string transactionId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The folder under baseFolder that holds the collect transactions.
        /// </summary>
        public static string GetProcessingRoot(string baseFolder)
        {
            throw new NotImplementedException();
        }

        public void Delete(string file, bool force)
        {
            throw new NotImplementedException();
        }
    }
}
