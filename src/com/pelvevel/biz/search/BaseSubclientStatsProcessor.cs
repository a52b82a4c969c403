using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Statistics of one whole subclient, read through the criteria GetCriteria gives.
    /// </summary>
    public abstract class BaseSubclientStatsProcessor : BaseStatsProcessor
    {
        protected UInt64 subclientId;
        private IdxStats idxStats;

        protected BaseSubclientStatsProcessor(UInt64 subclientId)
        {
            this.subclientId = subclientId;
        }

        protected abstract CentralIndexSearchCriteria GetCriteria(int apid, List<DM2ContentIndexingMsg.CIServer> servers);

        /// <summary>
        /// Reads the subclient's counts and size from the index; a subclient ID of 0 yields no
        /// stats and returns false. The row has no mailbox GUID: it stands for the whole subclient.
        /// </summary>
        protected override bool collectStats()
        {
            String MethodName = LogPrefix + "::CollectStats";

            if (subclientId < 1)
            {
                return false;
            }

            idxStats = new IdxStats() { subclientId = subclientId };
            GetCriteria((int)subclientId, SearchImpl.GetIndexServer((int)subclientId)).ProcessSubclientIdxStatsReq(idxStats);

            this.Logger.DebugLvl(MethodName, 2, "Subclient : [{0}] , no of items : [{1}] , content indexed items : [{2}] and size of subclient : [{3}] ",
                idxStats.subclientId, idxStats.noOfItemsIndexed, idxStats.noOfItemsContentIndexed, idxStats.applicationSize);
            return true;
        }

        protected override void updateDB()
        {
            SaveIdxStats(subclientId, new List<IdxStats> { idxStats });
        }
    }
}
