using System;
using System.Collections.Generic;
using AppMsg;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
    public partial class CentralIndexSearchCriteria
    {
        /// <summary>
        /// The criteria for searches of the given role (CIEngineRole).
        /// </summary>
        public static CentralIndexSearchCriteria Create(string role)
        {
            throw new NotImplementedException();
        }

        public void HideItemsByQuery(CVSearchReq req)
        {
            throw new NotImplementedException();
        }

        public CVImportIndexResp ImportIndex(CVImportIndexReq req, SolrBaseSearchCriteria sourceCriteria)
        {
            throw new NotImplementedException();
        }
    }
}
