/*
 * Exposes one static entry point, Retrieve, that takes a RetrieveReq and returns a RetrieveResp.
 */
using CvEntitiesMsg;
using DM2WebDB;
using com.pelvevel.biz.export;
using com.pelvevel.biz.legacy;
using DM2WebLib.Defines;
using XmlManagedMsg;

using com.pelvevel.biz.search;

namespace com.pelvevel.biz.restore
{
    public class RetrieveItemThroughAPI
    {
        public static RetrieveResp Retrieve(RetrieveReq req) { throw new System.NotImplementedException(); }
    }
}
