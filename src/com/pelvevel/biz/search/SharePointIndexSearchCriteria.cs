using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Criteria over a SharePoint index: site list and per-site statistics.
    /// </summary>
    public class SharePointIndexSearchCriteria : CentralIndexSearchCriteria
    {
        public SharePointIndexSearchCriteria(int subclientId, List<CIServer> servers)
            : base(subclientId, servers)
        {
        }

        public IEnumerable<string> GetSiteGUIDs()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Fills the counts and size of each site in the map, keyed by site GUID.
        /// </summary>
        public void ProcessSiteIdxStatsReq(Dictionary<string, IdxStats> siteStats)
        {
            throw new NotImplementedException();
        }
    }
}
