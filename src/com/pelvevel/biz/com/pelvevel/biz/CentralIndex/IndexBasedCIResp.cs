/*
 * Response of an index-based central index call: an error, plus the failed and successful items.
 */
using System.Collections.Generic;
using AppMsg;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public class IndexBasedCIResp
    {
        public GenericResp error;
        public List<CVCentralIndexItem> ciFailedItems;
        public List<CVCentralIndexItem> ciSuccessItems;
    }
}
