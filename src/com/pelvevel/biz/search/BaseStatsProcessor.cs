using System;
using System.Collections.Generic;
using DM2WebLib;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.search
{
    public abstract class BaseStatsProcessor
    {
        /// <summary>
        /// Message id of SetOffice365MailboxIdxStats at the web server's ExecuteAppMgrSP.
        /// </summary>
        protected const int SET_IDX_STATS_MESSAGE_ID = 821376578;

        protected EvDebugDM2Wrapper Logger
        {
            get { return GlobalInitializer.getLogger(); }
        }

        protected abstract string LogPrefix { get; }

        /// <summary>
        /// Returns false when there is nothing to save.
        /// </summary>
        protected abstract bool collectStats();

        protected abstract void updateDB();

        /// <summary>
        /// Collects the statistics and saves them only when collection produced any.
        /// </summary>
        public void process()
        {
            if (collectStats())
            {
                updateDB();
            }
        }

        /// <summary>
        /// Writes the stats of one subclient as one SetOffice365MailboxIdxStats message.
        /// </summary>
        protected static void SaveIdxStats(UInt64 subclientId, IEnumerable<IdxStats> idxStats)
        {
            IndexingMsg.SetOffice365MailboxIdxStats mailboxStats = new IndexingMsg.SetOffice365MailboxIdxStats()
            {
                subclientId = subclientId,
                collectionTime = (UInt64)(Pelvevel.Utils.Helpers.DateTimeToUnixTime(DateTime.UtcNow)),
                stats = new List<IndexingMsg.MailboxStats>()
            };

            foreach (IdxStats stat in idxStats)
            {
                mailboxStats.stats.Add(new IndexingMsg.MailboxStats()
                {
                    mbxGUID = stat.mailboxGUID,
                    size = stat.applicationSize,
                    itemsIndexed = stat.noOfItemsIndexed,
                    itemsContentIndexed = stat.noOfItemsContentIndexed
                });
            }

            AppMsg.GenericResp appresp = new AppMsg.GenericResp();
            DM2WebDB.DbHelper.ExecuteAppMgrSP(SET_IDX_STATS_MESSAGE_ID, mailboxStats, appresp);
        }
    }
}
