using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Reads a subclient's action log (collect) file and writes the index requests it describes to
    /// the destination file; subclasses map the agent-specific item attributes.
    /// </summary>
    public class ActionLogFileParser
    {
        protected Int32 apid;
        protected Int32 clientId;
        protected String filepath;
        protected String destinationPath;

        public ActionLogFileParser(Int32 apid, Int32 clientId, String filepath, String destinationPath)
        {
            this.apid = apid;
            this.clientId = clientId;
            this.filepath = filepath;
            this.destinationPath = destinationPath;
        }

        protected virtual Boolean IsValidItem(IndexingMsg.IdxItem idxItem) { throw new NotImplementedException(); }
        public virtual void SetAttributesForAddItem(IndexingMsg.IdxItem idxitem, ref List<AppMsg.NameValueMap> nameValueMaps, ref int datatype) { throw new NotImplementedException(); }
        protected virtual bool ProcessAfileInfoCmd { get { throw new NotImplementedException(); } }
        protected virtual bool NoCommitOnOperationChange { get { throw new NotImplementedException(); } }
        protected virtual Int64 SetAttributesForAddAfileInfo(IndexingMsg.IdxAfileInfo afileInfo, ref AppMsg.CVCentralIndexItem cvCentralIdxItem) { throw new NotImplementedException(); }
        protected virtual Int64 SetAttributesForUpdateAfileInfo(IndexingMsg.IdxAfileInfo afileInfo, ref AppMsg.CVCentralIndexItem cvCentralIdxItem) { throw new NotImplementedException(); }
        protected virtual Int64 SetAttributesForUpdateSysStateAfileInfo(IndexingMsg.IdxAfileInfo afileInfo, ref AppMsg.CVCentralIndexItem cvCentralIdxItem) { throw new NotImplementedException(); }
        protected virtual Int64 SetAttributesForDelItem(IndexingMsg.IdxItem item, ref AppMsg.CVCentralIndexItem cvCentralIdxItem) { throw new NotImplementedException(); }

        /// <summary>
        /// True when the item's archive file id and offset point at backed-up data.
        /// </summary>
        protected virtual Boolean IsValidAFileOffset(IndexingMsg.FSItem fsItem) { throw new NotImplementedException(); }

        /// <summary>
        /// Adds the properties common to every agent for a new item.
        /// </summary>
        protected virtual void SetCaltanoPropsForAddItem(IndexingMsg.IdxItem idxitem, ref List<AppMsg.NameValueMap> nameValueMaps) { throw new NotImplementedException(); }

        /// <summary>
        /// Appends name=value to the list, creating the list when needed. A null value is not
        /// added.
        /// </summary>
        protected void AddNameValue(ref List<AppMsg.NameValueMap> nameValueMaps, String name, String value)
        {
            if (value == null)
            {
                return;
            }
            if (nameValueMaps == null)
            {
                nameValueMaps = new List<AppMsg.NameValueMap>();
            }
            nameValueMaps.Add(new AppMsg.NameValueMap { name = name, value = value });
        }
    }
}
