using System;
using AppMsg;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    /// <summary>
    /// Content indexing of the files of a request already restored to disk, for the given role
    /// (CIEngineRole).
    /// </summary>
    public class IndexBasedCI : ContentIndexingEdge
    {
        protected string role;

        public IndexBasedCI(string role)
        {
            this.role = role;
        }

        /// <summary>
        /// Extracts and indexes the text of each item's file and reports the failed and the
        /// successful items.
        /// </summary>
        public IndexBasedCIResp IndexContentFromFile(CVCentralIndexItemReq req)
        {
            throw new NotImplementedException();
        }
    }
}
