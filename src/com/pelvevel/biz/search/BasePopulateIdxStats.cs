/*
 * Picks a statistics populator from the request's application type. Only the SharePoint type, 78,
 * has one, and any other type throws ArgumentException. A subclass implements populateIdxStats to
 * gather and store the statistics.
 */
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
            switch (idxDBStatsReq.appType)
            {
                case APPTYPECONSTANTS.CV_APPTYPE_SHAREPOINT:
                    return new SharePointPopulateIdxStats();
                default:
                    throw new ArgumentException(string.Format("Index statistics are not supported for app type [{0}]", idxDBStatsReq.appType));
            }
        }

        public abstract void populateIdxStats(IndexingMsg.PopulateIdxStatsReq idxDBStatsReq);
    }
}
