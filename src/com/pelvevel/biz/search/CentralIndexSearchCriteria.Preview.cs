using System;
using System.Collections.Generic;
using AppMsg;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
    public partial class CentralIndexSearchCriteria
    {
        public GenericAsyncResp ProcessCIPreviewRetention(CVCentralIndexItemReq req)
        {
            throw new NotImplementedException();
        }
    }
}
