using System;
using System.Collections.Generic;
using System.IO;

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

        /// <summary>
        /// Reads the action log (the XML of an IdxActionLog) and turns its commands into index
        /// requests, in log order: one request per run of commands of one operation (add item ->
        /// InsertNewItems; delete item -> DeleteItems by guid, or UpdateMetadata when the delete
        /// matches on old properties; archive file info -> UpdateMetadata), each item naming its
        /// operation in processingInfo. All the items are written to the destination file as one
        /// CVCentralIndexItemReq.
        /// </summary>
        public List<AppMsg.CVCentralIndexItemReq> Parse()
        {
            string method = "ActionLogFileParser:Parse";
            IndexingMsg.IdxActionLog actionLog = XmlManagedMsg.XMLDecoder.ReadXml(File.ReadAllText(filepath), new IndexingMsg.IdxActionLog());
            List<AppMsg.CVCentralIndexItem> items = new List<AppMsg.CVCentralIndexItem>();
            List<AppMsg.CVCentralIndexItemReq> requests = new List<AppMsg.CVCentralIndexItemReq>();
            foreach (IndexingMsg.IdxActionLogCmd cmd in actionLog.cmds ?? new List<IndexingMsg.IdxActionLogCmd>())
            {
                AppMsg.CVCentralIndexItem cvCentralIdxItem = new AppMsg.CVCentralIndexItem();
                CollectOperation operation = CollectOperation.UpdateMetadata;
                switch (cmd.cmdType)
                {
                    case IndexingMsg.IdxCmdType.ADD_ITEM:
                        List<AppMsg.NameValueMap> nameValues = null;
                        int datatype = (int)AppMsg.DataType.FILE;
                        SetAttributesForAddItem(cmd.item, ref nameValues, ref datatype);
                        // An item the parser skipped leaves no attributes.
                        if (nameValues == null)
                        {
                            continue;
                        }
                        cvCentralIdxItem.customProperties = new AppMsg.NameValueMaps { nameValues = nameValues };
                        cvCentralIdxItem.guid = DM2WebLib.CentralIndexHelper.getProp(cvCentralIdxItem, Constants.CONTENT_ID_KEY, null);
                        cvCentralIdxItem.parentGuid = DM2WebLib.CentralIndexHelper.getProp(cvCentralIdxItem, Constants.PARENT_GUID_KEY, null);
                        cvCentralIdxItem.itemPath = cmd.item.fsItem.path;
                        cvCentralIdxItem.datatype = datatype;
                        operation = CollectOperation.InsertNewItems;
                        break;
                    case IndexingMsg.IdxCmdType.DEL_ITEM:
                        SetAttributesForDelItem(cmd.item, ref cvCentralIdxItem);
                        operation = cvCentralIdxItem.oldProperties == null ? CollectOperation.DeleteItems : CollectOperation.UpdateMetadata;
                        break;
                    default:
                        if (ProcessAfileInfoCmd == false)
                        {
                            continue;
                        }
                        if (cmd.cmdType == IndexingMsg.IdxCmdType.ADD_AFILE_INFO)
                        {
                            SetAttributesForAddAfileInfo(cmd.afileInfo, ref cvCentralIdxItem);
                        }
                        else if (cmd.cmdType == IndexingMsg.IdxCmdType.UPDATE_AFILE_INFO)
                        {
                            SetAttributesForUpdateAfileInfo(cmd.afileInfo, ref cvCentralIdxItem);
                        }
                        else
                        {
                            SetAttributesForUpdateSysStateAfileInfo(cmd.afileInfo, ref cvCentralIdxItem);
                        }
                        break;
                }
                cvCentralIdxItem.processingInfo = operation.ToString();
                // A change of operation starts a new request; the one before it commits unless
                // the parser says otherwise.
                if (requests.Count == 0 || requests[requests.Count - 1].indexItems[0].processingInfo != cvCentralIdxItem.processingInfo)
                {
                    if (requests.Count > 0)
                    {
                        requests[requests.Count - 1].noCommit = NoCommitOnOperationChange;
                    }
                    requests.Add(NewRequest(new List<AppMsg.CVCentralIndexItem>()));
                }
                requests[requests.Count - 1].indexItems.Add(cvCentralIdxItem);
                items.Add(cvCentralIdxItem);
            }
            File.WriteAllText(destinationPath, new XmlManagedMsg.XMLEncoder().encodeObject(NewRequest(items)));
            IndexBatchLogger.Logger.DebugLvl(method, IndexingMsg.LogLevel.DETAIL, "Parsed [{0}] commands of [{1}] into [{2}] items in [{3}] requests, written to [{4}]",
                actionLog.cmds?.Count ?? 0, filepath, items.Count, requests.Count, destinationPath);
            return requests;
        }

        private AppMsg.CVCentralIndexItemReq NewRequest(List<AppMsg.CVCentralIndexItem> items)
        {
            return new AppMsg.CVCentralIndexItemReq
            {
                appId = new CvEntitiesMsg.GenericEntity { subclientId = apid },
                tranClientId = clientId,
                indexItems = items
            };
        }

        /// <summary>
        /// An item needs its path and a valid archive file location.
        /// </summary>
        protected virtual Boolean IsValidItem(IndexingMsg.IdxItem idxItem)
        {
            return String.IsNullOrEmpty(idxItem?.fsItem?.path) == false && IsValidAFileOffset(idxItem.fsItem);
        }

        /// <summary>
        /// Adds the index fields for a new item, keyed by its object GUID; invalid items are
        /// logged and skipped.
        /// </summary>
        public virtual void SetAttributesForAddItem(IndexingMsg.IdxItem idxitem, ref List<AppMsg.NameValueMap> nameValueMaps, ref int datatype)
        {
            if (!IsValidItem(idxitem))
            {
                IndexBatchLogger.Logger.DebugLvl(nameof(ActionLogFileParser) + ":" + nameof(SetAttributesForAddItem), IndexingMsg.LogLevel.Level1,
                    $"Item with versionGuid: [{idxitem?.fsItem?.versionGuid}] is not valid. Hence not adding the item to solr");
                return;
            }

            IndexingMsg.FSItem fsItem = idxitem.fsItem;
            if ((fsItem.flags & (uint)IndexingMsg.ItemFlagsRet.FLAG_IS_DIR) > 0)
            {
                datatype = (int)PMMsg.EntityType.DIRECTORY;
            }
            AddNameValue(ref nameValueMaps, Constants.CONTENT_ID_KEY, fsItem.objectGuid);
            AddNameValue(ref nameValueMaps, Constants.CV_TURBO_GUID_KEY, fsItem.versionGuid);
            AddNameValue(ref nameValueMaps, Constants.PARENT_GUID_KEY, fsItem.parentGuid);
            AddNameValue(ref nameValueMaps, Constants.CV_OBJECTGUID_KEY, fsItem.objectGuid);
            if (datatype != (int)PMMsg.EntityType.DIRECTORY)
            {
                AddNameValue(ref nameValueMaps, Constants.SIZE_KEY, fsItem.size.ToString());
            }
            AddNameValue(ref nameValueMaps, Constants.DATA_TYPE_KEY, datatype.ToString());
            if (fsItem.modifiedtime > 0)
            {
                AddNameValue(ref nameValueMaps, Constants.MODIFIED_TIME_KEY, fsItem.modifiedtime.ToString());
            }
            AddNameValue(ref nameValueMaps, Constants.BACKUP_TIME_KEY, fsItem.backupTime.ToString());
            SetCaltanoPropsForAddItem(idxitem, ref nameValueMaps);

            // Folders have no content to index.
            int ciStatus = datatype == (int)PMMsg.EntityType.DIRECTORY ? (int)PMMsg.CIStatus.ITEM_INDEXED : (int)PMMsg.CIStatus.NOT_INDEXED;
            AddNameValue(ref nameValueMaps, Constants.CI_STATUS_KEY, ciStatus.ToString());
            AddNameValue(ref nameValueMaps, Constants.CISTATE_KEY, Constants.CI_STATE_SUCCESS_EDGE);
        }

        /// <summary>
        /// Archive file commands set the job of the archive file on the items it holds.
        /// </summary>
        protected virtual bool ProcessAfileInfoCmd { get { return true; } }

        /// <summary>
        /// False: the request before a change of operation is committed, so that a later command
        /// sees what an earlier one did.
        /// </summary>
        protected virtual bool NoCommitOnOperationChange { get { return false; } }

        /// <summary>
        /// Matches the items of the archive file (ARCHIVE_FILE_ID) and sets the job that wrote it.
        /// </summary>
        protected virtual Int64 SetAttributesForAddAfileInfo(IndexingMsg.IdxAfileInfo afileInfo, ref AppMsg.CVCentralIndexItem cvCentralIdxItem)
        {
            List<AppMsg.NameValueMap> oldNameValues = null;
            AddNameValue(ref oldNameValues, IndexConstants.ArchiveFileIdKey, afileInfo.afileId.ToString());
            List<AppMsg.NameValueMap> nameValues = null;
            AddNameValue(ref nameValues, IndexConstants.JobIdKey, afileInfo.jobId.ToString());
            cvCentralIdxItem.oldProperties = new AppMsg.NameValueMaps { nameValues = oldNameValues };
            cvCentralIdxItem.customProperties = new AppMsg.NameValueMaps { nameValues = nameValues };
            return 0;
        }

        protected virtual Int64 SetAttributesForUpdateAfileInfo(IndexingMsg.IdxAfileInfo afileInfo, ref AppMsg.CVCentralIndexItem cvCentralIdxItem)
        {
            return SetAttributesForAddAfileInfo(afileInfo, ref cvCentralIdxItem);
        }

        protected virtual Int64 SetAttributesForUpdateSysStateAfileInfo(IndexingMsg.IdxAfileInfo afileInfo, ref AppMsg.CVCentralIndexItem cvCentralIdxItem)
        {
            return SetAttributesForAddAfileInfo(afileInfo, ref cvCentralIdxItem);
        }

        /// <summary>
        /// Deletes the item by its object GUID (the guid it was added with).
        /// </summary>
        protected virtual Int64 SetAttributesForDelItem(IndexingMsg.IdxItem item, ref AppMsg.CVCentralIndexItem cvCentralIdxItem)
        {
            if (String.IsNullOrEmpty(item?.fsItem?.objectGuid))
            {
                throw new DM2WebLib.CustomException(1001, "Invalid input for delete Item in action log: ObjectGUID is null or empty");
            }
            cvCentralIdxItem.guid = item.fsItem.objectGuid;
            cvCentralIdxItem.itemPath = item.fsItem.path;
            return 0;
        }

        /// <summary>
        /// True when the item's archive file id and offset point at backed-up data.
        /// </summary>
        protected virtual Boolean IsValidAFileOffset(IndexingMsg.FSItem fsItem)
        {
            if (fsItem == null || fsItem.afileId <= 0 || fsItem.afileOffset < 0)
            {
                IndexBatchLogger.Logger.DebugLvl(nameof(ActionLogFileParser) + ":" + nameof(IsValidAFileOffset), IndexingMsg.LogLevel.Level1,
                    $"Invalid archive file [{fsItem?.afileId}] offset [{fsItem?.afileOffset}] for item [{fsItem?.versionGuid}]");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the properties common to every agent for a new item: the backup client and where
        /// the item's data lies.
        /// </summary>
        protected virtual void SetCaltanoPropsForAddItem(IndexingMsg.IdxItem idxitem, ref List<AppMsg.NameValueMap> nameValueMaps)
        {
            AddNameValue(ref nameValueMaps, Pelvevel.InfoRetrieval.Constants.SolrMetaField.CLIENT_ID, clientId.ToString());
            AddNameValue(ref nameValueMaps, IndexConstants.ArchiveFileIdKey, idxitem.fsItem.afileId.ToString());
            AddNameValue(ref nameValueMaps, IndexConstants.ArchiveFileOffsetKey, idxitem.fsItem.afileOffset.ToString());
        }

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
