/*
 * Maps Dynamics 365 action-log items onto central-index name/value attributes for the
 * ActionLogFileParser base. AFILE commands are switched off and the three AFILE hooks add nothing,
 * so the work sits in the item hooks. SetAttributesForAddItem checks the item through IsValidItem,
 * requires D365 metadata with a non-DEFAULT type, and fills the caller's list with file, state and
 * D365 fields. SetAttributesForDelItem writes the identifying pair into oldProperties and the
 * deletion time and deleted state into customProperties. Each hook that returns Int64 returns 0 or
 * throws.
 */
using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.search
{
    public class Dynamic365ActionLogParser : ActionLogFileParser
    {
        #region Properties

        protected override bool ProcessAfileInfoCmd
        {
            get
            {
                // No processing needed for AFILE cmd in Dynamic365 action logs
                return false;
            }
        }

        protected override bool NoCommitOnOperationChange
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Constructor

        public Dynamic365ActionLogParser(Int32 apid, Int32 clientId, String filepath, String destinationPath) :
            base(apid, clientId, filepath, destinationPath)
        { }

        #endregion

        #region Protected Methods

        protected override Int64 SetAttributesForAddAfileInfo(IndexingMsg.IdxAfileInfo afileInfo, ref AppMsg.CVCentralIndexItem cvCentralIdxItem)
        {
            // No attributes are updated in SP_ADD_AFILE_INFO
            return 0;
        }

        protected override Int64 SetAttributesForUpdateAfileInfo(IndexingMsg.IdxAfileInfo afileInfo, ref AppMsg.CVCentralIndexItem cvCentralIdxItem)
        {
            // No attributes are updated in SP_UPDATE_AFILE_INFO
            return 0;
        }

        protected override Int64 SetAttributesForUpdateSysStateAfileInfo(IndexingMsg.IdxAfileInfo afileInfo, ref AppMsg.CVCentralIndexItem cvCentralIdxItem)
        {
            // No attributes are updated in SP_UPDATE_AFILE_INFO
            return 0;
        }

        /// <summary>
        /// Builds the delete update. oldProperties names the document by its object GUID, under a
        /// key chosen from the D365 type, and sets CISTATE to the success-edge state.
        /// customProperties carries the deletion time and the deleted state. Returns 0 or throws.
        /// </summary>
        protected override Int64 SetAttributesForDelItem(IndexingMsg.IdxItem item, ref AppMsg.CVCentralIndexItem cvCentralIdxItem)
        {
            // The null-conditional chain makes a missing item, a missing fsItem, and a null or
            // empty objectGuid all fail the same way, with custom error code 1001, before anything
            // is written to cvCentralIdxItem.
            if (String.IsNullOrEmpty(item?.fsItem?.objectGuid))
            {
                throw new DM2WebLib.CustomException(1001, "Invalid input for delete Item in action log: ObjectGUID is null or empty");
            }

            IndexingMsg.FSItem fsItem = item.fsItem;

            List<AppMsg.NameValueMap> oldNameValues = new List<AppMsg.NameValueMap>();
            String objectGuidKey = "CV_OBJECT_GUID";

            // A null metadata, d365Data or type falls to default, so such items are keyed by
            // CV_OBJECT_GUID like attachments; for example an INSTANCE item with objectGuid G is
            // sent as D365_INSTANCE_ID=G.
            switch (item.metaData?.d365Data?.type)
            {
                case IdxMetadataMsg.D365ObjectType.INSTANCE:
                    objectGuidKey = "D365_INSTANCE_ID";
                    break;
                case IdxMetadataMsg.D365ObjectType.ENTITY:
                    objectGuidKey = "D365_ENTITY_ID";
                    break;
                case IdxMetadataMsg.D365ObjectType.ATTACHMENT:
                case IdxMetadataMsg.D365ObjectType.RICHTEXT_IMAGE_ATTACHMENT:
                default:
                    objectGuidKey = "CV_OBJECT_GUID";
                    break;
            }

            AddNameValue(ref oldNameValues, objectGuidKey, fsItem.objectGuid);
            AddNameValue(ref oldNameValues, "CISTATE", Constants.CI_STATE_SUCCESS_EDGE);
            cvCentralIdxItem.oldProperties = new AppMsg.NameValueMaps { nameValues = oldNameValues };
            // customProperties is replaced with a fresh container here, and its list is attached
            // only after both pairs below have been added.
            cvCentralIdxItem.customProperties = new AppMsg.NameValueMaps();

            List<AppMsg.NameValueMap> nameValues = new List<AppMsg.NameValueMap>();
            // A missing deletedTime, or any value of zero or less, falls back to the current local
            // time converted by the helper to Unix time, so DATE_DELETED is always set.
            int deletedTime = item?.metaData?.d365Data?.deletedTime ?? 0;
            if (deletedTime <= 0)
            {
                deletedTime = Pelvevel.Utils.Helpers.DateTimeToUnixTime(DateTime.Now);
            }

            AddNameValue(ref nameValues, "DATE_DELETED", deletedTime.ToString());
            AddNameValue(ref nameValues, "CISTATE", Constants.CI_STATE_DELETED);

            cvCentralIdxItem.customProperties.nameValues = nameValues;
            return 0;
        }

        /// <summary>
        /// An item is valid exactly when its fsItem passes the base class's AFILE offset check; a
        /// null item or fsItem passes null to that check.
        /// </summary>
        protected override Boolean IsValidItem(IndexingMsg.IdxItem idxItem)
        {
            return IsValidAFileOffset(idxItem?.fsItem);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Appends the add-item attributes to nameValueMaps in a fixed order and may overwrite
        /// datatype, which the caller also sees through ref. Invalid items are logged and leave
        /// both arguments untouched, while missing D365 metadata or a DEFAULT type throws custom
        /// error 1001.
        /// </summary>
        public override void SetAttributesForAddItem(IndexingMsg.IdxItem idxitem, ref List<AppMsg.NameValueMap> nameValueMaps, ref int datatype)
        {
            if (!IsValidItem(idxitem))
            {
                IndexBatchLogger.Logger.DebugLvl(nameof(Dynamic365ActionLogParser) + ":" + nameof(SetAttributesForAddItem), IndexingMsg.LogLevel.Level1,
                    $"Item with versionGuid: [{idxitem.fsItem.versionGuid}] is not valid. Hence not adding the item to solr. Check previous logs for exact validation failure");
                return;
            }

            if (idxitem.metaData?.d365Data is null)
            {
                throw new DM2WebLib.CustomException(1001, $"Dynamic365 metadata object is null");
            }

            IdxMetadataMsg.D365Data d365Data = idxitem.metaData?.d365Data;
            // After the null check above d365Data is non-null, so any item past this point has one
            // of the non-DEFAULT types.
            if (d365Data is not null && d365Data.type == IdxMetadataMsg.D365ObjectType.DEFAULT)
            {
                throw new DM2WebLib.CustomException(1001, $"Invalid dynamic365 type in metadata [{d365Data.type}]");
            }

            IndexingMsg.FSItem fsItem = idxitem.fsItem;

            String groupId = null;

            // groupId feeds FormatGuid for the content id. Attachments group under their
            // lower-cased parent GUID and entities under their own lower-cased object GUID.
            // Instances use Guid.Empty with dashes swapped for 'x', giving
            // 00000000x0000x0000x0000x000000000000. Any type not listed leaves groupId null.
            switch (d365Data.type)
            {
                case IdxMetadataMsg.D365ObjectType.RICHTEXT_IMAGE_ATTACHMENT:
                case IdxMetadataMsg.D365ObjectType.ATTACHMENT:
                    groupId = fsItem.parentGuid.ToLower();
                    break;
                case IdxMetadataMsg.D365ObjectType.ENTITY:
                    groupId = fsItem.objectGuid.ToLower();
                    break;
                case IdxMetadataMsg.D365ObjectType.DEFAULT:
                case IdxMetadataMsg.D365ObjectType.INSTANCE:
                    Guid emptyUuid = Guid.Empty;
                    groupId = emptyUuid.ToString().Replace('-', 'x');
                    break;
            }

            AddNameValue(ref nameValueMaps, Constants.CONTENT_ID_KEY, fsItem.versionGuid.ToLower().FormatGuid(true, groupId));
            AddNameValue(ref nameValueMaps, Constants.CV_TURBO_GUID_KEY, fsItem.versionGuid);
            AddNameValue(ref nameValueMaps, Constants.PARENT_GUID_KEY, fsItem.parentGuid.ToLower());
            AddNameValue(ref nameValueMaps, Constants.CV_OBJECTGUID_KEY, fsItem.objectGuid);
            // Size is recorded only for files; an item with FLAG_IS_DIR set gets no size entry.
            if ((fsItem.flags & (uint)IndexingMsg.ItemFlagsRet.FLAG_IS_DIR) == 0)
            {
                AddNameValue(ref nameValueMaps, Constants.SIZE_KEY, fsItem.size.ToString());
            }
            if ((fsItem.flags & (uint)IndexingMsg.ItemFlagsRet.FLAG_IS_DIR) > 0)
            {
                // all folders except entity are of default type, so an explicit check for dir flag is needed
                datatype = (int)PMMsg.EntityType.DIRECTORY;
            }

            // DATA_TYPE_KEY is written after the directory override, so a directory always reports
            // DIRECTORY whatever datatype the caller passed in.
            AddNameValue(ref nameValueMaps, Constants.DATA_TYPE_KEY, datatype.ToString());
            // A modified time of zero or less is left out rather than stored.
            if (fsItem.modifiedtime > 0)
            {
                AddNameValue(ref nameValueMaps, Constants.MODIFIED_TIME_KEY, fsItem.modifiedtime.ToString());
            }
            AddNameValue(ref nameValueMaps, Constants.BACKUP_TIME_KEY, fsItem.backupTime.ToString());
            SetCaltanoPropsForAddItem(idxitem, ref nameValueMaps);

            // Directories are marked ITEM_INDEXED at once; every other item starts as NOT_INDEXED.
            int ciStatus = (int)PMMsg.CIStatus.NOT_INDEXED;
            if (datatype == (int)PMMsg.EntityType.DIRECTORY)
            {
                ciStatus = (int)PMMsg.CIStatus.ITEM_INDEXED;
            }
            AddNameValue(ref nameValueMaps, Constants.CI_STATUS_KEY, ciStatus.ToString());

            // Starts as the success-edge state and changes to deleted only for recycle-bin items
            // below. CISTATE itself is written last, so it carries the final value.
            String contentIndexingState = Constants.CI_STATE_SUCCESS_EDGE;

            // Adding D365 specific fields here - START

            AddNameValue(ref nameValueMaps, IndexConstants.D365Field.ObjectKey, ((int)d365Data.type).ToString());

            AddNameValue(ref nameValueMaps, IndexConstants.D365Field.IdKey, d365Data.id);
            AddNameValue(ref nameValueMaps, IndexConstants.D365Field.NameKey, d365Data.name);
            AddNameValue(ref nameValueMaps, IndexConstants.D365Field.DisplayNameKey, d365Data.displayName);

            // When the metadata has no entityId, an ENTITY item takes fsItem.parentGuid and other
            // types pass null. For example, an ENTITY with entityId null and parentGuid P stores
            // EntityId=P, while an ATTACHMENT with entityId null passes null.
            String entityId = d365Data.entityId ?? (d365Data.type == IdxMetadataMsg.D365ObjectType.ENTITY ? fsItem.parentGuid : null);
            AddNameValue(ref nameValueMaps, IndexConstants.D365Field.EntityId, entityId);
            AddNameValue(ref nameValueMaps, IndexConstants.D365Field.EntityName, d365Data.entityName);

            // Same fallback for instances: only an INSTANCE item without instanceId takes
            // fsItem.parentGuid.
            String instanceId = d365Data.instanceId ?? (d365Data.type == IdxMetadataMsg.D365ObjectType.INSTANCE ? fsItem.parentGuid : null);
            AddNameValue(ref nameValueMaps, IndexConstants.D365Field.InstanceId, instanceId);
            AddNameValue(ref nameValueMaps, IndexConstants.D365Field.InstanceName, d365Data.instanceName);

            AddNameValue(ref nameValueMaps, IndexConstants.D365Field.CreatedById, d365Data.createdByGuid);
            AddNameValue(ref nameValueMaps, IndexConstants.D365Field.CreatedByName, d365Data.createdByName);
            AddNameValue(ref nameValueMaps, IndexConstants.D365Field.ModifiedById, d365Data.modifiedByGuid);
            AddNameValue(ref nameValueMaps, IndexConstants.D365Field.ModifiedByName, d365Data.modifiedByName);
            AddNameValue(ref nameValueMaps, IndexConstants.D365Field.OwnerById, d365Data.ownerGuid);
            AddNameValue(ref nameValueMaps, IndexConstants.D365Field.OwnerByName, d365Data.ownerName);

            AddNameValue(ref nameValueMaps, IndexConstants.D365Field.ContentHash, d365Data.contenthash);
            AddNameValue(ref nameValueMaps, IndexConstants.D365Field.InternalDetails, d365Data.internalDetails);
            // Attributes is added only when the flags, read as an int, are positive; zero leaves
            // the field out.
            if ((int)d365Data.flags > 0)
            {
                AddNameValue(ref nameValueMaps, IndexConstants.D365Field.Attributes, ((int)d365Data.flags).ToString());
            }

            AddNameValue(ref nameValueMaps, IndexConstants.D365Field.FileCreatedTimeKey, d365Data.createdTime.ToString());
            // A positive deletedTime marks a recycle-bin item: the state turns to deleted and
            // DATE_DELETED is stored. Zero or a missing value keeps the success-edge state.
            if (d365Data?.deletedTime > 0)
            {
                IndexBatchLogger.Logger.DebugLvl(nameof(Dynamic365ActionLogParser) + ":" + nameof(SetAttributesForAddItem), IndexingMsg.LogLevel.Level3,
                    $"Setting itemState as source deleted as this document [{idxitem.fsItem.versionGuid}] is a recycle bin item");
                contentIndexingState = Constants.CI_STATE_DELETED;
                AddNameValue(ref nameValueMaps, Constants.DATE_DELETED_KEY, d365Data.deletedTime.ToString());
            }

            AddNameValue(ref nameValueMaps, Constants.CISTATE_KEY, contentIndexingState);
        }

        #endregion
    }
}
