/*
 * Gathers per-mailbox index statistics for one Exchange subclient and saves them. Create rejects a
 * zero subclient id. processIdxStats starts the base processor's process(), and the collectStats
 * and updateDB overrides used in that run are defined here. collectStats asks the subclient's
 * index server for its mailbox GUIDs and makes one stats entry per GUID. It passes the entries to
 * the index query, then logs each one and appends it to the list. updateDB writes the appended
 * entries in batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IndexingMsg;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.IndexStats
{
    /// <summary>
    /// Collects the index statistics of Exchange mailboxes and saves them: per mailbox (OWNER) the
    /// mail count, content-indexed mail count and size, written as the SharePoint site statistics are.
    /// </summary>
    public class ExchangeIndexStats : BaseStatsProcessor
    {
        private UInt64 subclient;
        /// <summary>
        /// Shared state: collectStats appends to this list and updateDB saves it.
        /// </summary>
        private List<IdxStats> idxStatsList = new List<IdxStats>();

        protected ExchangeIndexStats(UInt64 subclient)
        {
            this.subclient = subclient;
        }

        protected override string LogPrefix => "ExchangeIndexStats";

        /// <summary>
        /// The constructor is protected, so outside subclasses this check guards every instance.
        /// </summary>
        public static ExchangeIndexStats Create(ExchangeIdxStatsReq req)
        {
            if (req.subclientId == 0)
            {
                throw new ArgumentException("Subclient ID is not set.");
            }
            return new ExchangeIndexStats(req.subclientId);
        }

        public virtual void processIdxStats(ExchangeIdxStatsReq req)
        {
            process();
        }

        protected override bool collectStats()
        {
            String MethodName = LogPrefix + "::CollectStats";

            ExchangeIdxSearchCriteria idxSearchCriteria = new ExchangeIdxSearchCriteria((int)subclient, SearchImpl.GetIndexServer((int)subclient), false);
            // ToDictionary throws if the mailbox GUID list repeats a value.
            Dictionary<String, IdxStats> idxStats = idxSearchCriteria.GetMailboxGUIDs().ToDictionary(key => key, key => new IdxStats()
            {
                subclientId = this.subclient,
                mailboxGUID = key
            });
            idxSearchCriteria.ProcessMailboxIdxStatsReq(idxStats);

            foreach (IdxStats idx in idxStats.Values)
            {
                this.Logger.DebugLvl(MethodName, 2, "MailboxGUID : [{0}] , Subclient : [{1}] , no of items : [{2}] and size of mailbox : [{3}] ",
                   idx.mailboxGUID, idx.subclientId, idx.noOfItemsIndexed, idx.applicationSize);
                idxStatsList.Add(idx);
            }
            // False when no entries were gathered.
            return idxStatsList.Count > 0;
        }

        /// <summary>
        /// Writes the stats in batches of 1000 mailboxes.
        /// </summary>
        protected override void updateDB()
        {
            // For example, 2500 entries become batches of 1000, 1000 and 500.
            foreach (IdxStats[] batch in idxStatsList.Chunk(1000))
            {
                SaveIdxStats(subclient, batch);
            }
        }
    }
}
