using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IndexingMsg
{
    public class PopulateIdxStatsReq
    {
        public int appType;
        public List<SharePointIdxStatsReq> sharePointIdxStatsReq;
        [XmlIgnore]
        public bool isappTypeSet;
        [XmlIgnore]
        public bool appTypeSpecified { get { return isappTypeSet; } set { isappTypeSet = value; } }
    }

    public class SharePointIdxStatsReq
    {
        public ulong subclientId;
        public PopulateIdxStatsType type;
    }

    public enum PopulateIdxStatsType
    {
        SUBCLIENT_STATS = 0,
        SITE_STATS = 1
    }

    /// <summary>
    /// Index statistics of one subclient's mailboxes (or sites), saved by the web server.
    /// </summary>
    public class SetOffice365MailboxIdxStats
    {
        public ulong subclientId;
        public ulong collectionTime;
        public List<MailboxStats> stats;
    }

    public class MailboxStats
    {
        public string mbxGUID;
        public long size;
        public long itemsIndexed;
        public long itemsContentIndexed;
    }

    /// <summary>
    /// Asks for the index statistics of every mailbox of the subclient.
    /// </summary>
    public class ExchangeIdxStatsReq
    {
        public ulong subclientId;
    }

    /// <summary>
    /// One item entry of an action log.
    /// </summary>
    public class IdxItem
    {
        public FSItem fsItem;
        public IdxMetadataMsg.IdxMetadata metaData;
    }

    public class FSItem
    {
        public string objectGuid;
        public string versionGuid;
        public string parentGuid;
        public uint flags;
        public ulong size;
        public long modifiedtime;
        public long backupTime;
        public string path;
        public long afileId;
        public long afileOffset;
    }

    /// <summary>
    /// One archive file entry of an action log.
    /// </summary>
    public class IdxAfileInfo
    {
        public long afileId;
        public ulong jobId;
    }

    /// <summary>
    /// An action log (collect file): the commands of a backup in the order they were logged.
    /// </summary>
    public class IdxActionLog
    {
        public List<IdxActionLogCmd> cmds;
    }

    /// <summary>
    /// One command of an action log: an item command carries item, an archive file command
    /// afileInfo.
    /// </summary>
    public class IdxActionLogCmd
    {
        public IdxCmdType cmdType;
        public IdxItem item;
        public IdxAfileInfo afileInfo;
    }

    public enum IdxCmdType
    {
        ADD_ITEM = 0,
        DEL_ITEM = 1,
        ADD_AFILE_INFO = 2,
        UPDATE_AFILE_INFO = 3,
        UPDATE_SYS_STATE_AFILE_INFO = 4
    }

    [Flags]
    public enum ItemFlagsRet : uint
    {
        FLAG_IS_DIR = 0x1
    }
}
