using System;
using IndexingMsg;

namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.IndexStats
{
    /// <summary>
    /// Collects the index statistics of Exchange mailboxes and saves them.
    /// </summary>
    public abstract class ExchangeIndexStats
    {
        public static ExchangeIndexStats Create(ExchangeIdxStatsReq req)
        {
            throw new NotImplementedException();
        }

        public virtual void processIdxStats(ExchangeIdxStatsReq req)
        {
            throw new NotImplementedException();
        }
    }
}
