using System;

namespace com.pelvevel.biz.search
{
    public abstract class BasePopulateIdxStats
    {
        /// <summary>
        /// Picks the statistics populator for the request's application type.
        /// </summary>
        public static BasePopulateIdxStats Create(IndexingMsg.PopulateIdxStatsReq idxDBStatsReq)
        {
            throw new NotImplementedException();
        }

        public abstract void populateIdxStats(IndexingMsg.PopulateIdxStatsReq idxDBStatsReq);
    }
}
