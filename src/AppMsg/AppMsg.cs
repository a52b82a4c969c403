using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace AppMsg
{
    /// <summary>
    /// A central index request: the subclient, the items and how to index them. Flags of the
    /// form is&lt;Field&gt;Set are true when the field was given in the XML.
    /// </summary>
    public class CVCentralIndexItemReq
    {
        public CvEntitiesMsg.GenericEntity appId;
        public List<CVCentralIndexItem> indexItems;
        public IndexingOptions indexingOptions;
        public IndexOperationType opType;
        public AnalyticsEngineType roleType;
        public ulong jobId;
        public int cloudId;
        public int tranClientId;
        public int entityExtractionPolicyId;
        public bool noCommit;
        public bool includeAllParents;
        public string transactionID;
        public string collectPath;
        public RecoveryPointInfo recoveryPoint;
        [XmlIgnore]
        public bool isrecoveryPointSet;
        [XmlIgnore]
        public bool recoveryPointSpecified { get { return isrecoveryPointSet; } set { isrecoveryPointSet = value; } }
    }

    public class RecoveryPointInfo
    {
        public int recoveryPointId;
        public long recoveryPointTime;
        [XmlIgnore]
        public bool isrecoveryPointIdSet;
        [XmlIgnore]
        public bool recoveryPointIdSpecified { get { return isrecoveryPointIdSet; } set { isrecoveryPointIdSet = value; } }
    }

    public class CVCentralIndexItemResp
    {
        public List<CVCentralIndexItem> indexItems;
        public GenericResp error;
        public string transactionID;
        public ProgressStatus progressStatus;
        public string modifiedCollectPath;
    }

    /// <summary>
    /// One item of the central index. Field ids (getNameToFieldId) are positions in the list of
    /// the serialized members; getFieldValue is false for a member the request did not give.
    /// </summary>
    public class CVCentralIndexItem
    {
        private static readonly MemberInfo[] s_members = typeof(CVCentralIndexItem)
            .GetMembers(BindingFlags.Public | BindingFlags.Instance)
            .Where(m => (m is FieldInfo || m is PropertyInfo) && !m.IsDefined(typeof(XmlIgnoreAttribute)))
            .ToArray();

        private int m_indexingFlag;

        public string itemPath;
        public string guid;
        public string parentGuid;
        public string externalGuid;
        public string versionGuid;
        public string cvflags;
        public int datatype;
        public string processingInfo;
        public NameValueMaps customProperties;
        public NameValueMaps oldProperties;
        [XmlIgnore]
        public bool isindexingFlagSet;

        public int indexingFlag
        {
            get { return m_indexingFlag; }
            set { m_indexingFlag = value; isindexingFlagSet = true; }
        }

        [XmlIgnore]
        public bool indexingFlagSpecified { get { return isindexingFlagSet; } set { isindexingFlagSet = value; } }

        public int getNameToFieldId(string name)
        {
            return Array.FindIndex(s_members, m => m.Name == name);
        }

        public bool getFieldValue(int fieldId, ref object value)
        {
            if (fieldId < 0 || fieldId >= s_members.Length)
            {
                return false;
            }
            MemberInfo member = s_members[fieldId];
            object current = member is FieldInfo field ? field.GetValue(this) : ((PropertyInfo)member).GetValue(this);
            FieldInfo isSet = typeof(CVCentralIndexItem).GetField("is" + member.Name + "Set");
            if (current == null || (isSet != null && !(bool)isSet.GetValue(this)))
            {
                return false;
            }
            value = current;
            return true;
        }
    }

    public class GenericResp
    {
        public int errorCode;
        public string errorMessage;
    }

    /// <summary>
    /// Status of an operation that runs on after the call returned, polled by its token.
    /// </summary>
    public class GenericAsyncResp
    {
        public ProcessingStatus status;
        public string token;
        public int errorCode;
        public string errorMessage;
    }

    public class ProgressStatus
    {
        public ProcessingStatus status;
    }

    public class CITaskMsgReq
    {
        public string referenceKey;
        public CVCentralIndexItemReq centralIndex;
        public int ciOptions;
        public int entityExtractionPolicyId;
        public string restorePath;
    }

    public class CITaskMsgResp
    {
        public string referenceKey;
        public GenericResp status;
        public List<CVCentralIndexItem> ciFailedItems;
        public List<CVCentralIndexItem> ciSuccessItems;
    }

    /// <summary>
    /// A list of name/value pairs; a name may repeat (see NameValueMapsExtensions).
    /// </summary>
    public class NameValueMaps
    {
        public List<NameValueMap> nameValues;
    }

    public class NameValueMap
    {
        public string name;
        public string value;
        public List<string> values;
    }

    public class NameValueMapsList
    {
        public List<NameValueMaps> nameValueMaps;
    }

    public class IndexingOptions
    {
        public VersionFlags versionFlag;
        public IndexCoreType coreType;
        public bool increaseTicks;
        public IndexUpdateType updateType;
    }

    public class CVExchangeIndexItemReq
    {
        public CvEntitiesMsg.GenericEntity appId;
        public CvEntitiesMsg.UserEntity user;
        public RecoveryPointInfo recoveryPoint;
        /// <summary>
        /// Mails older than this many days (by MODIFIEDTIME, counted back from now or from the
        /// recovery point's time) are aged.
        /// </summary>
        public int retentionDays;
        [XmlIgnore]
        public bool isrecoveryPointSet;
        [XmlIgnore]
        public bool recoveryPointSpecified { get { return isrecoveryPointSet; } set { isrecoveryPointSet = value; } }
    }

    public class ExchangeIdxReparationReq
    {
        public List<ExchangeIdxSubclientInfo> scInfo;
        public int reparationType;
        public long jobId;
        public RecoveryPointInfo recoveryPoint;
        [XmlIgnore]
        public bool isjobIdSet;
        [XmlIgnore]
        public bool jobIdSpecified { get { return isjobIdSet; } set { isjobIdSet = value; } }
        [XmlIgnore]
        public bool isrecoveryPointSet;
        [XmlIgnore]
        public bool recoveryPointSpecified { get { return isrecoveryPointSet; } set { isrecoveryPointSet = value; } }
    }

    /// <summary>
    /// One subclient of an Exchange index reparation request, with the users to repair.
    /// </summary>
    public class ExchangeIdxSubclientInfo
    {
        public int subclientId;
        public List<CvEntitiesMsg.UserEntity> users;
        public DM2ContentIndexingMsg.ExchangeOnePassBackupsetType backupSetType;
        [XmlIgnore]
        public bool isbackupSetTypeSet;
        [XmlIgnore]
        public bool backupSetTypeSpecified { get { return isbackupSetTypeSet; } set { isbackupSetTypeSet = value; } }
    }

    public class SubClientIdxServerInfo
    {
        public CvEntitiesMsg.GenericEntity appId;
        public DM2ContentIndexingMsg.CIServers indexServers;
    }

    public class CVImportIndexReq
    {
        public long jobId;
        public int destinationAppId;
        public ImportIndexOpType importOpType;
        public DM2ContentIndexingMsg.CVSearchReq searchReq;
    }

    public class CVImportIndexResp
    {
        public DM2ContentIndexingMsg.Error error;
    }

    // Imported with `using static` by CIPreviewRetention; no member is used from them.
    public static class GenericMsg
    {
    }

    public static class CentralIndexingMsg
    {
    }

    public static class RetentionMsg
    {
    }

    /// <summary>
    /// Sent to the web server by name (ToString), so every member has its own value.
    /// </summary>
    public enum IndexCoreType
    {
        Default = 0,
        Latest3DFS = 1,
        Extent3DFS = 2,
        Version3DFS = 3,
        MetaInfo = 4,
        Strecth = 5,
        CI_READ_WRITE_CORE = 6,
        CI_READ_WRITE_CACHING_CORE = 7
    }

    public enum IndexServerLanguage
    {
        LanguageNone = 0
    }

    /// <summary>
    /// Unknown and UNKNOWN_ENGINE_TYPE are the same "not given" value.
    /// </summary>
    public enum AnalyticsEngineType
    {
        UNKNOWN_ENGINE_TYPE = 0,
        [XmlIgnore]
        Unknown = 0,
        EdgeSearch = 1,
        NasFileSearch = 2,
        Exchange = 3,
        FileSearch = 4
    }

    public enum VersionFlags
    {
        DefaultFlag = 0,
        NONE = 1,
        ADD = 2,
        HIDE = 3
    }

    public enum IndexOperationType
    {
        DEFAULT = 0,
        ADHOC_RESTORE = 1,
        LIVE_REDIRECT_RESTORE = 2,
        BFSDIAG_APPLY_IDX_COMPACTION = 3,
        IDEXDIAG_APPLY_RETENTION = 4,
        SearchText = 5,
        Update = 6
    }

    public enum IndexUpdateType
    {
        DEFAULT = 0,
        METADATA_ONLY = 1
    }

    /// <summary>
    /// RUNNING is the default, so a status nobody set never reads as FAILED.
    /// </summary>
    public enum ProcessingStatus
    {
        RUNNING = 0,
        SUCCESS = 1,
        FAILED = 2
    }

    public enum DataType
    {
        FILE = 1,
        FOLDER = 4
    }

    /// <summary>
    /// IMPORT only imports what an earlier CAPTURE staged; the capture phases read the source.
    /// </summary>
    public enum ImportIndexOpType
    {
        IMPORT = 0,
        CAPTURE = 1,
        CAPTURE_N_IMPORT = 2
    }
}
