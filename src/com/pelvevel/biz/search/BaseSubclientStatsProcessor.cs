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

        protected BaseSubclientStatsProcessor(UInt64 subclientId)
        {
            this.subclientId = subclientId;
        }

        protected abstract CentralIndexSearchCriteria GetCriteria(int apid, List<DM2ContentIndexingMsg.CIServer> servers);

        protected override bool collectStats()
        {
            throw new NotImplementedException();
        }

        protected override void updateDB()
        {
            throw new NotImplementedException();
        }
    }
}
