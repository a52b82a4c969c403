/*
 * Computes SharePoint index statistics on request, one processor per request entry.
 * populateIdxStats picks a subclient-level or site-level processor from the request type and runs
 * its process method. The subclient processor only supplies SharePoint search criteria to its
 * base. The site processor pages through the subclient's site GUIDs, queries stats per batch and
 * buffers the results, saving them every 1000 entries and once more when updateDB flushes the
 * rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz.search
{
    public class SharePointPopulateIdxStats : BasePopulateIdxStats
    {
        public override void populateIdxStats(IndexingMsg.PopulateIdxStatsReq idxDBStatsReq)
        {
            String MethodName = "SharePointPopulateIdxStats::populateIdxStats";

            // Requests are handled in order; an unsupported type throws, and the remaining entries
            // are not processed.
            foreach (IndexingMsg.SharePointIdxStatsReq item in idxDBStatsReq.sharePointIdxStatsReq)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(MethodName, 2, "Got request to compute statistics for subclient [{0}] with request type [{1}]", item.subclientId, item.type);

                BaseStatsProcessor? processor;

                switch(item.type)
                {
                    case IndexingMsg.PopulateIdxStatsType.SUBCLIENT_STATS:
                        processor = new SharePointSubclientIdxStatsProcessor(item.subclientId);
                        break;
                    case IndexingMsg.PopulateIdxStatsType.SITE_STATS:
                        processor = new SharePointSiteStatsProcessor(item.subclientId);
                        break;
                    default:
                        throw new Exception(string.Format("Unsupported entity type [{0}] passed for SharePoint Index Stats requset.", item.type.ToString()));
                }

                processor.process();
            }
        }
    }

    public class SharePointSubclientIdxStatsProcessor : BaseSubclientStatsProcessor
    {
        public SharePointSubclientIdxStatsProcessor(UInt64 subclientId)
            : base(subclientId)
        {
        }

        protected override string LogPrefix => "SharePointSubclientIdxStatsProcessor";

        protected override CentralIndexSearchCriteria GetCriteria(int apid, List<DM2ContentIndexingMsg.CIServer> servers)
        {
            return new SharePointIndexSearchCriteria(apid, servers);
        }
    }

    public class SharePointSiteStatsProcessor : BaseStatsProcessor
    {
        private UInt64 subclient;
        /// <summary>
        /// Buffer of stats awaiting SaveIdxStats, shared between collectStats, which fills it, and
        /// updateDB, which flushes the remainder.
        /// </summary>
        private List<IdxStats> idxStatsList = new();
        public SharePointSiteStatsProcessor(UInt64 subclient)
        {
            this.subclient = subclient;
        }

        protected override string LogPrefix => "SharePointSiteStatsProcessor";

        protected override bool collectStats()
        {
            String MethodName = "SharePointSiteStatsProcessor::CollectStats";

            // A subclient id of 0 yields false without querying anything.
            if (subclient < 1)
            {
                return false;
            }

            SharePointIndexSearchCriteria idxSearchCriteria = new SharePointIndexSearchCriteria((int)subclient, SearchImpl.GetCIServer((int)subclient, 0));
            var siteGUIDs = idxSearchCriteria.GetSiteGUIDs();

            // Pages through the site GUIDs 100 at a time, with i counting those already handled.
            // With 250 GUIDs the batches are 100, 100 and 50, then the fourth pass finds none and
            // the loop ends.
            for (int i = 0; ;)
            {
                // Each batch becomes a dictionary keyed by site GUID, so a batch holding the same
                // GUID twice makes ToDictionary throw. The site GUID is stored in the mailboxGUID
                // field.
                Dictionary<String, IdxStats> idxStats = siteGUIDs.Skip(i).Take(100).ToList().ToDictionary(key => key, key => new IdxStats()
                {
                    subclientId = this.subclient,
                    mailboxGUID = key
                });

                if (idxStats.Count == 0)
                {
                    break;
                }
                i += idxStats.Count;
                // The entries are read back right after this call, so the logged and saved counts
                // and sizes come from it.
                idxSearchCriteria.ProcessSiteIdxStatsReq(idxStats);

                foreach (var idx in idxStats)
                {
                    this.Logger.DebugLvl(MethodName, 2, "SiteGUID : [{0}] , Subclient : [{1}] , no of items : [{2}] and size of subclient : [{3}] ",
                       idx.Value.mailboxGUID, idx.Value.subclientId, idx.Value.noOfItemsIndexed, idx.Value.applicationSize);
                    UpdateIndexStatsIntoDB(idx.Value);
                }

            }
            return true;
        }

        /// <summary>
        /// Appends one stats entry and saves the buffer once it reaches 1000 entries, or on a flush
        /// when it is not empty; a null entry with toFlush false does nothing. The whole buffer is
        /// saved under the subclient id of its first entry, then cleared.
        /// </summary>
        private void UpdateIndexStatsIntoDB(IdxStats indexStats, bool toFlush = false)
        {
            if (indexStats != null)
            {
                idxStatsList.Add(indexStats);
            }

            if ((idxStatsList.Count >= 1000) || (toFlush && idxStatsList.Count > 0))
            {

                SaveIdxStats(idxStatsList[0].subclientId, idxStatsList);
                idxStatsList.Clear();
            }
        }

        /// <summary>
        /// Flushes any entries still buffered after collectStats, such as the last 350 when 1350
        /// sites were processed.
        /// </summary>
        protected override void updateDB()
        {
            UpdateIndexStatsIntoDB(null, toFlush: true);
        }
    }
}
