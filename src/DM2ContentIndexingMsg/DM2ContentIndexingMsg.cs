/*
 * Declares the request and reply messages of content indexing: searches and their results, share
 * permissions of result items, index servers and data sources, pass-through bodies, content
 * extraction and preview, asynchronous search-and-update tasks and credential checks. The classes
 * are public fields shaped for XmlSerializer. That serializer names each element after its field
 * and writes enum values by member name, so renaming a field or a member changes the XML accepted
 * and written. Messages nest into one another, and CVSearchReq is reused by PITCompareSearchReq,
 * SearchAndUpdateReq and the AppMsg import request. CIServerListExtensions holds the file's only
 * logic.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace DM2ContentIndexingMsg
{
    public class Error
    {
        /// <summary>
        /// errorCode and errLogMessage come with customMap, a single NameValueMap whose name
        /// carries one value or, through its values list, several.
        /// </summary>
        public int errorCode;
        public string errLogMessage;
        public AppMsg.NameValueMap customMap;
    }

    #region Search

    /// <summary>
    /// Gathers what one search needs: the login mode, the keyword and security groups, the index
    /// servers to ask, paging and query parameters, facet requests and a user name.
    /// </summary>
    public class CVSearchReq
    {
        public SiteMode mode;
        public CVAdvSearchGroup advSearchGrp;
        public List<CIServer> listOfCIServer;
        public CVSearchProcessingInfo searchProcessingInfo;
        public CVFacetRequests facetRequests;
        public CVUserInformation userInformation;
    }

    public class CVAdvSearchGroup
    {
        public CVSearchKeyword cvSearchKeyword;
        /// <summary>
        /// A list, so one search can carry several security groups, each with its own application
        /// ids and clients.
        /// </summary>
        public List<CVGalaxySecurityGroup> galaxyFilter;
    }

    public class CVSearchKeyword
    {
        public string keyword;
    }

    public class CVGalaxySecurityGroup
    {
        public List<int> appIdList;
        public List<CVGalaxySecurityClient> clients;
        /// <summary>
        /// Unlike the is...Set flags in AppMsg, this bool has no XmlIgnore, so it travels as an
        /// element of its own. applicationType has no Specified partner, so it is written whatever
        /// this flag holds.
        /// </summary>
        public bool isapplicationTypeSet;
        public CVSearchType applicationType;
    }

    public class CVGalaxySecurityClient
    {
        public int clientId;
        public string clientName;
    }

    public enum CVSearchType
    {
        /// <summary>
        /// eFileSearch is 0, so an applicationType that was never given reads as a file search.
        /// </summary>
        eFileSearch = 0,
        eEmailSearch = 1
    }

    public class CVSearchProcessingInfo
    {
        /// <summary>
        /// Together with resultOffset this selects one page: at a pageSize of 50 the third page
        /// starts at resultOffset 100 (2 × 50).
        /// </summary>
        public int pageSize;
        /// <summary>
        /// Position of the first result of the page (0 for the first page).
        /// </summary>
        public int resultOffset;
        /// <summary>
        /// A list rather than a map, so the same param name may appear more than once.
        /// </summary>
        public List<SearchParameters> queryParams;
    }

    public class SearchParameters
    {
        public string param;
        public string value;
    }

    public class CVFacetRequests
    {
        /// <summary>
        /// CVStatsRequest declares no members, so each entry serializes as an empty element.
        /// </summary>
        public List<CVStatsRequest> statsRequest;
    }

    public class CVStatsRequest
    {
    }

    public class CVUserInformation
    {
        public string userName;
    }

    public class CVSearchResp
    {
        /// <summary>
        /// Id of the cached result stream that GetNextSearchResults reads from.
        /// </summary>
        [XmlAttribute]
        public string streamResultId;
        /// <summary>
        /// A list, so one reply can report several errors, each with its own code, message and
        /// custom map.
        /// </summary>
        public List<Error> errList;
        public CVSearchResult searchResult;
        public CVProcessingInfo proccessingInfo;
    }

    public class CVSearchResult
    {
        public List<GResultItem> resultItem;
    }

    public class CVProcessingInfo
    {
        /// <summary>
        /// A long, so a hit count above int's limit of 2,147,483,647 still fits.
        /// </summary>
        public long totalHits;
    }

    public class GResultItem
    {
        public string documentId;
        public string turboGuid;
        public string fileName;
        public string folderPath;
        public int appId;
        public int commcellNo;
        public long aFileId;
        public long aFileOffset;
        public ShareDetails shareDetails;
        /// <summary>
        /// A name may repeat here; NameValueMapsExtensions.GetValue returns the first entry whose
        /// name matches, ignoring case.
        /// </summary>
        public AppMsg.NameValueMaps customProperties;
    }

    /// <summary>
    /// Carries one search and two time ranges, so the same query is given for both ranges in one
    /// message.
    /// </summary>
    public class PITCompareSearchReq
    {
        public CVSearchReq searchReq;
        public CVSearchTimeRange timeRange1;
        public CVSearchTimeRange timeRange2;
    }

    /// <summary>
    /// Times are Unix seconds.
    /// </summary>
    public class CVSearchTimeRange
    {
        /// <summary>
        /// Signed 32-bit seconds since the Unix epoch, so the latest time this can hold is
        /// 2,147,483,647 seconds after it.
        /// </summary>
        public int fromTime;
        public int toTime;
    }

    public class CVSearchFilter
    {
        public CVShareFolder shareFolder;
        /// <summary>
        /// Each FieldValue pairs one field name with a list of values; shareFolder names a folder
        /// by its id.
        /// </summary>
        public List<FieldValue> filters;
    }

    public class CVShareFolder
    {
        public int syncWebFolderId;
    }

    public class FieldValue
    {
        public string field;
        public CVFieldValues fieldValues;
    }

    public class CVFieldValues
    {
        public List<string> values;
    }

    public enum CIResultType
    {
        /// <summary>
        /// All is 0, so a result type that was never set reads as All.
        /// </summary>
        All = 0,
        SUCCESS = 1,
        FAILURE = 2,
        SKIPPED = 3,
        TO_BE_CIED = 4
    }

    /// <summary>
    /// Imported with using static by the query builders.
    /// </summary>
    public static class CVSearchConstants
    {
        public enum QueryOperator
        {
            /// <summary>
            /// AND is 0, so an operator that was never set reads as AND.
            /// </summary>
            AND = 0,
            OR = 1
        }

        public enum SearchType
        {
            FACET_RESULT = 0
        }

        public class StringParameter
        {
            public int count;
            public int minCount;
        }
    }

    public static class Constants
    {
        /// <summary>
        /// Query string parameters of the incoming request (QueryParams keys).
        /// </summary>
        public static class QueryParameter
        {
            /// <summary>
            /// Each constant's text equals its own name, so a QueryParams key is spelled exactly as
            /// the constant.
            /// </summary>
            public const string INCLUDE_DELETED_ITEMS = "INCLUDE_DELETED_ITEMS";
            public const string INCLUDE_CURRENT_ITEM = "INCLUDE_CURRENT_ITEM";
            public const string RETURN_FROM_TOP_TO_BOTTOM = "RETURN_FROM_TOP_TO_BOTTOM";
        }
    }

    #endregion

    #region Permissions

    public class ShareDetails
    {
        /// <summary>
        /// Has no XmlIgnore, so this flag travels as an element beside permissions.
        /// </summary>
        public bool isPermissionSet;
        public SharePermissions permissions;
    }

    public class SharePermissions
    {
        /// <summary>
        /// allow and deny each split into view and edit, so a rule is found by side first and then
        /// by right.
        /// </summary>
        public ShareControl allow;
        public ShareControl deny;
    }

    public class ShareControl
    {
        public ShareEntity view;
        public ShareEntity edit;
    }

    /// <summary>
    /// users and groups hold the stored index field values.
    /// </summary>
    public class ShareEntity
    {
        public string users;
        public string groups;
    }

    #endregion

    #region Index servers and data sources

    public enum SearchProvider
    {
        /// <summary>
        /// SOLR is 0, so a CIServer whose type was not given reads as SOLR.
        /// </summary>
        SOLR = 0,
        DNXSEARCH = 1
    }

    /// <summary>
    /// Declares no members; a field of this type still defaults to 0 and can hold any int by cast.
    /// </summary>
    public enum SearchProviderSubType
    {
    }

    public enum CloudServerType
    {
        /// <summary>
        /// ClServerDefault is 0, the value of a serverType that was never given.
        /// </summary>
        ClServerDefault = 0,
        ClServerAzureBlob = 1
    }

    public class CIServer
    {
        public SearchProvider type;
        public CloudServerType serverType;
        public int cloudID;
        public int clientId;
        public string clientName;
        public string hostName;
        public int basePort;
        public string cIServerURL;
        /// <summary>
        /// Name of the collection that holds the documents of the requested subclient and role.
        /// </summary>
        public string collectionName;
        public string version;
        public string engineName;
        public int indexServerClientId;
        public string internalCloudName;
        public int dataSourceId;
        /// <summary>
        /// Reads as EntityType.NONE (0) when it is not given.
        /// </summary>
        public CvEntitiesMsg.EntityType entityType;
        public string entityGUID;
        public int recoveryPointId;
    }

    public class CIServers
    {
        public List<CIServer> listOfCIServer;
    }

    public static class CIServerListExtensions
    {
        /// <summary>
        /// True when the list names index servers and each of them names its collection.
        /// </summary>
        public static bool HasCollectionName(this List<CIServer> servers)
        {
            // TrueForAll returns true on an empty list, so the Count check is what makes an empty
            // list false. Examples: null or an empty list gives false, collections "c1" and ""
            // give false, and "c1" and "c2" give true.
            return servers != null && servers.Count > 0 && servers.TrueForAll(s => !string.IsNullOrEmpty(s.collectionName));
        }
    }

    public class CIServerReq
    {
        public int subclientId;
        public int cloudId;
        public string coreType;
        public string role;
        public CIServers ciServers;
        public int includeSearchEngine;
    }

    public class DataSourceDetailsInfo
    {
        public int AppId;
        public int dataSourceId;
        public string datasourceName;
        public int cloudID;
        public string cIServerURL;
        public int clientId;
        public string clientName;
        public string hostName;
        public int basePort;
        public string engineName;
        public CloudServerType serverType;
        public int indexServerClientId;
        public string internalCloudName;
        public string LiteralProperties;
        public string CaConfig;
        public bool PushOnlyMetadata;
        public int DCPlanId;
    }

    public class DataSourceDetailsInfoList
    {
        /// <summary>
        /// Has no XmlIgnore, so this flag is written and read as an element just like the list it
        /// describes.
        /// </summary>
        public bool islistofDataSourceDetailsInfoSet;
        public List<DataSourceDetailsInfo> listofDataSourceDetailsInfo;
    }

    /// <summary>
    /// The web server answers with the member name.
    /// </summary>
    public enum IndexingClientType
    {
        /// <summary>
        /// NotFound is 0, so a client type that was never set reads as NotFound.
        /// </summary>
        NotFound = 0,
        eSearch = 1,
        eNDMP = 2,
        eExchangeMailbox = 3,
        eFileSystem = 4,
        eVirtualMachine = 5,
        eCloudApps = 6,
        eSharePointSite = 7,
        eActiveDirectory = 8,
        eOneDriveSite = 9,
        eD365 = 10,
        eTeams = 11
    }

    public class SubClientDetails
    {
        public int clientId;
        public int cloudId;
        public bool isJournal;
        public int backupsetType;
        public bool isCaseMgrSubclient;
    }

    /// <summary>
    /// Declares no members, so it serializes as an empty element.
    /// </summary>
    public class VMDetails
    {
    }

    public enum MailboxType
    {
    }

    public enum ExchangeOnePassBackupsetType
    {
        /// <summary>
        /// The only member has value 0, so any backupSetType that was never given reads as
        /// MailboxLevel.
        /// </summary>
        MailboxLevel = 0
    }

    public class AnalyticsNodesInfo
    {
    }

    public class AnalyticsRolesInfo
    {
    }

    #endregion

    #region Pass-through messages (the XML the caller sent reaches the web server unchanged)

    public class CloudCollectionReq
    {
        /// <summary>
        /// XmlAnyElement collects every child element that matches no named member. With no other
        /// members here that is the whole body, and serializing writes those elements back out.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] anyElements;
        /// <summary>
        /// XmlAnyAttribute keeps every attribute of the message's own element in the same way.
        /// </summary>
        [XmlAnyAttribute]
        public XmlAttribute[] anyAttributes;
    }

    public class CloudCollectionResp
    {
        /// <summary>
        /// An error child element binds to this member, and every other child falls into
        /// anyElements.
        /// </summary>
        public Error error;
        [XmlAnyElement]
        public XmlElement[] anyElements;
        [XmlAnyAttribute]
        public XmlAttribute[] anyAttributes;
    }

    public class CloudCollectionBulkReq
    {
        [XmlAnyElement]
        public XmlElement[] anyElements;
        [XmlAnyAttribute]
        public XmlAttribute[] anyAttributes;
    }

    public class CloudCollectionBulkResp
    {
        public Error error;
        [XmlAnyElement]
        public XmlElement[] anyElements;
        [XmlAnyAttribute]
        public XmlAttribute[] anyAttributes;
    }

    public class EntityDetailsReq
    {
        [XmlAnyElement]
        public XmlElement[] anyElements;
        [XmlAnyAttribute]
        public XmlAttribute[] anyAttributes;
    }

    public class EntityDetailsResp
    {
        [XmlAnyElement]
        public XmlElement[] anyElements;
        [XmlAnyAttribute]
        public XmlAttribute[] anyAttributes;
    }

    #endregion

    #region Content extraction and preview

    /// <summary>
    /// Operation bits sent to the content extractor (previewGenType). ExtractText and
    /// GeneratePreview are the same bits as eCEOP_TEXT_EXTRACTION and eCEOP_CONTENT_PREVIEW.
    /// </summary>
    [Flags]
    public enum CEOperationType
    {
        /// <summary>
        /// Flag bits combine, so text extraction together with a preview is 1 | 2 = 3.
        /// </summary>
        eCEOP_TEXT_EXTRACTION = 1,
        eCEOP_CONTENT_PREVIEW = 2,
        ExtractText = eCEOP_TEXT_EXTRACTION,
        GeneratePreview = eCEOP_CONTENT_PREVIEW,
        /// <summary>
        /// PREVIEW, GeneratePreview and eCEOP_CONTENT_PREVIEW all equal 2, so they compare equal
        /// and any of the three names selects the same bit.
        /// </summary>
        PREVIEW = eCEOP_CONTENT_PREVIEW
    }

    public class CEOpTypeAttrMap
    {
        public string attrKey;
        public string attrValue;
    }

    /// <summary>
    /// Sent as JSON in the CEConfigParams query parameter of DoAnalysis.
    /// </summary>
    public class CEConfigParam
    {
        public string localFilePath;
        public string outputFilePath;
        public bool isjournal;
        /// <summary>
        /// Holds CEOperationType bits widened to ulong; asking for both text extraction and a
        /// preview gives 3.
        /// </summary>
        public ulong previewGenType;
        public bool processAttachment;
        public bool replaceImg;
        /// <summary>
        /// A list of key/value pairs, so the same attrKey may appear more than once.
        /// </summary>
        public List<CEOpTypeAttrMap> reqParamMap;
    }

    public class SearchTextReq
    {
        public string ItemPath;
        public string ItemGuid;
        public string VersionGuid;
        public string PreviewPath;
        /// <summary>
        /// Typed as the flags enum, so this can hold both bits at once (3).
        /// </summary>
        public CEOperationType ExtractionType;
        public bool IsJournal;
        public int SpecialFlags;
        public int ErrNo;
        public string FaceDetectionResponse;
        public string GeoLocationTags;
        public AppMsg.NameValueMaps CustomProperties;
    }

    public class PreviewResponse
    {
        public bool Success;
        public string SearchTextPath;
        public string PreviewPath;
        public int ErrNo;
        public string GeoLocationTags;
        public AppMsg.NameValueMaps CustomProperties;
    }

    public class PreviewSecurityFields
    {
        /// <summary>
        /// The first five PreviewFields, COMMCELL_ID through SUBCLIENT_ID, as typed ints.
        /// </summary>
        public int CommCellId;
        public int ClientId;
        public int AppTypeId;
        public int BackupSetId;
        public int SubClientId;
    }

    /// <summary>
    /// Names of the search filter fields a preview request reads.
    /// </summary>
    public enum PreviewFields
    {
        /// <summary>
        /// No values are given, so the members count up from 0 in order: COMMCELL_ID is 0,
        /// SUBCLIENT_ID is 4 and PREVIEW_FILE_CREATION_TIME is 28. Inserting a member in the middle
        /// shifts every later number.
        /// </summary>
        COMMCELL_ID,
        CLIENT_ID,
        APPTYPE_ID,
        BACKUPSET_ID,
        SUBCLIENT_ID,
        SUBCLIENT_GUID,
        INSTANCE_ID,
        ARCHIVE_FILE_ID,
        ARCHIVE_FILE_OFFSET,
        FILE_PATH,
        ENCODED_FILE_PATH,
        MIME_TYPE,
        CONTENT_ID,
        CVTURBO_GUID,
        ATTACHMENT_ID,
        PARENT_ID,
        INDEXCLOUD_ID,
        PREVIEW_REPLACE_IMAGE,
        PREVIEW_RESPONSE_TYPE,
        EXTRACTION_MODE,
        SITE_MODE,
        DATASOURCE_ID,
        REVIEW_SET_ID,
        LEGAL_HOLD_ID,
        RESULT_ITEM_ID,
        ITEM_SIZE,
        PREVIEW_FILE_VERSION,
        PREVIEW_FILE_NAME,
        PREVIEW_FILE_CREATION_TIME
    }

    #endregion

    #region Asynchronous tasks

    public enum AsyncTaskType
    {
        /// <summary>
        /// The only task type, with value 0, so a task whose type was not given is a search and
        /// update.
        /// </summary>
        SEARCH_AND_UPDATE = 0
    }

    /// <summary>
    /// FAILED is 0, so a reply whose state was never set does not read as still running.
    /// </summary>
    public enum AsyncTaskState
    {
        FAILED = 0,
        INITIATED = 1,
        IN_PROCESS = 2,
        COMPLETED = 3
    }

    public class AsyncTaskReq
    {
        /// <summary>
        /// taskType picks the payload; searchAndUpdateReq is the payload for SEARCH_AND_UPDATE.
        /// </summary>
        public string taskId;
        public AsyncTaskType taskType;
        public SearchAndUpdateReq searchAndUpdateReq;
    }

    public class AsyncTaskResp
    {
        public string taskId;
        public AsyncTaskState state;
        public int errorCode;
        public string error;
        public SearchAndUpdateResp searchAndUpdateResp;
    }

    /// <summary>
    /// The documents the search finds get each of updateFields set (name to value; an empty value
    /// removes the field).
    /// </summary>
    public class SearchAndUpdateReq
    {
        public CVSearchReq searchReq;
        /// <summary>
        /// Entries are keyed by field name; NameValueMapsExtensions.AddValue fills them and writes
        /// each value in the invariant culture.
        /// </summary>
        public AppMsg.NameValueMaps updateFields;
    }

    public class SearchAndUpdateResp
    {
        public long numFound;
        public long numUpdated;
    }

    #endregion

    #region Login

    public enum SiteMode
    {
        /// <summary>
        /// CvOAuth is 0, so a mode that was never given reads as CvOAuth.
        /// </summary>
        CvOAuth = 0
    }

    public class CheckCredentialReq
    {
        public string username;
        public string password;
        public SiteMode mode;
    }

    public class CheckCredentialResp
    {
        public string token;
    }

    #endregion
}
