/*
 * Collects the inputs for previewing one indexed item and resolves the security and recall details
 * needed to fetch it. getPreviewRequest reads each search filter and stores its first value in a
 * string-keyed property map. For recognised field names it also fills typed fields such as
 * security IDs, archive file location, path and document ID. It then calls
 * normalizePreviewInputsForRecall, which may look up a cloud ID, refills security IDs from a
 * database row for the subclient, and picks a recall application type. Readers then use the typed
 * properties, the map getters and evaluateContentImagesMode.
 */
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.dataService;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using System;
using System.Collections.Generic;
using System.Data;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Instances are normally built by getPreviewRequest; changing SubClientId afterwards re-runs
    /// normalization, and with it a database lookup.
    /// </summary>
    public class PreviewRequest
    {
        private string docId;
        private string attachmentId;
        private string parentId;
        private string url;
        private int cloudId;
        /// <summary>
        /// These start as empty strings, so a request that never received the matching filter
        /// yields "" here rather than null.
        /// </summary>
        private string subClientGuid = string.Empty, path = string.Empty, mimeType = string.Empty;
        private int userId, instanceId;
        /// <summary>
        /// Holds the app type, client, subclient, backup set and CommCell IDs; these are filled
        /// first from filters, then partly overwritten from the database by
        /// HasSufficientValuesForSecurity.
        /// </summary>
        private PreviewSecurityFields previewSecFields;
        private bool isRedactionEnabled;
        public string KeysToReact;
        private List<string> entityKeys;
        private List<string> customRedactKeys;
        // Preview Additional parameters
        private long itemSize, aFileOffset;
        /// <summary>
        /// recallAppType is written only by setRecallType and stays 0 when no application category
        /// matches; previewResponseType holds a PreviewResponse number.
        /// </summary>
        private int aFileId,recallAppType,previewResponseType;
        public int DatasourceId;
        private bool enableHighlighting = true;
        private int shareId;
        private string reviewSetID = string.Empty;
        private string resultItemID = string.Empty;
        private string legalHoldID = string.Empty;
        public List<CEOpTypeAttrMap> requestParamMap;
        /// <summary>
        /// foundReplaceImageParam records whether a replace-image value was supplied at all, so
        /// callers can tell an explicit false in imageToBeReplaced from an absent value.
        /// </summary>
        private bool foundReplaceImageParam;
        private bool imageToBeReplaced;
        private bool useBrowserBasedPreview;
        /// <summary>
        /// Null means the caller made no choice, and OnDemandProcessAttachments then falls back to
        /// the response type.
        /// </summary>
        private bool? ProcessAttachments;
        /// <summary>
        /// Raw filter values keyed by the field name exactly as sent; the default Dictionary
        /// comparer is case-sensitive, so lookups must use the same casing.
        /// </summary>
        private Dictionary<string, object> customProperties;

        public bool IsExtentBackupItem { get; set; }
        public long ItemSize
        {
            get { return itemSize; }
            set { itemSize = value; }
        }
        public bool IsRedactionEnabled
        {
            get { return isRedactionEnabled; }
            set { isRedactionEnabled = value; }
        }

        public List<string> EntityKeys
        {
            get { return entityKeys; }
            set { entityKeys = value; }
        }
        public List<string> CustomRedactKeys
        {
            get { return customRedactKeys; }
            set { customRedactKeys = value; }
        }
        public bool EnableHighlighting
        {
            get { return enableHighlighting; }
            set { enableHighlighting = value; }
        }

        public string Keyword { get; set; }
        public string ReviewSetID
        {
            get { return reviewSetID; }
        }
        public string LegalHoldID
        {
            get { return legalHoldID; }
        }

        public string ResultItemID
        {
            get { return resultItemID; }
        }

        /// <summary>
        /// Checks run in priority order: redaction first, then file system recall (Ignore), then
        /// the XML response type, else HTML. For example, redaction on with a file system recall
        /// gives REDACTION, and response type 0 with any other recall type gives HTML.
        /// </summary>
        public PreviewContentMode evaluateContentImagesMode()
        {
            PreviewContentMode mode = PreviewContentMode.Ignore;
            if (IsRedactionEnabled)
            {
                mode = PreviewContentMode.REDACTION;
            }
            else if (this.RecallAppType == APPTYPECONSTANTS.CV_APPTYPE_FILE_SYSTEM)
            {
                mode = PreviewContentMode.Ignore;
            }
            else if (previewResponseType == (int)PreviewResponse.XML)
            {
                mode = PreviewContentMode.XML;
            }
            else
            {
                mode = PreviewContentMode.HTML;
            }

            return mode;
        }

        public bool IsCompressPreviewSupported
        {
            // Needs both the common-preview setting and attachment processing, so an explicit
            // OnDemandProcessAttachments false turns this off even when the setting is on.
            get { return dmConf.isGenerateCommonPreviewEnabled() && OnDemandProcessAttachments; }
        }

        /// <summary>
        /// Gets or sets the extraction mode.
        /// </summary>
        /// <value>
        /// The extraction mode.
        /// </value>
        public CEOperationType ExtractionMode { get; set; }

        public string OutputDir { get; set; }

        /// <summary>
        /// Holds a PreviewResponse value as an int, 0 for HTML and 1 for XML; any other number
        /// makes evaluateContentImagesMode choose HTML and leaves default attachment processing
        /// off.
        /// </summary>
        public int PreviewResponseType
        {
            get
            {
                return previewResponseType;
            }
            set
            {
                previewResponseType = value;
            }
        }

        /// <summary>
        /// Read-only; it reflects the last setRecallType run, which happens during normalization.
        /// </summary>
        public int RecallAppType
        {
            get { return recallAppType; }

        }

        /// <summary>
        /// This and the ID getters below read previewSecFields, so after a successful normalization
        /// they return database values rather than the ones sent in filters.
        /// </summary>
        public int AppTypeId
        {
            get { return previewSecFields.AppTypeId; }

        }

        public int ClientId
        {
            get { return previewSecFields.ClientId; }

        }

        public int SubClientId
        {
            get { return previewSecFields.SubClientId; }
            // Normalization re-runs only when the value actually changes, because it queries the
            // database and can replace the cloud ID, security IDs, GUID and recall type; assigning
            // the same ID again does nothing.
            set
            {
                int origSubClientId = previewSecFields.SubClientId;
                previewSecFields.SubClientId = value;
                if (origSubClientId != previewSecFields.SubClientId)
                {
                    normalizePreviewInputsForRecall(this);
                }
            }
        }

        public int CommCellId
        {
            get { return previewSecFields.CommCellId; }
        }

        public int BackupSetId
        {
            get { return previewSecFields.BackupSetId; }

        }

        public int ArchiveFileId
        {
            get { return aFileId; }
            set { aFileId = value; }
        }

        public long ArchiveFileOffSet
        {
            get { return aFileOffset; }
            set { aFileOffset = value; }
        }

        public string itemPath
        {
            get { return path; }
            set { path = value; }
        }

        /// <summary>
        /// Set from the SUBCLIENT_GUID filter and then replaced by the database value when the
        /// security lookup finds a row.
        /// </summary>
        public string SubClientGuid
        {
            get { return subClientGuid; }
        }

        /// <summary>
        /// Comes from the INSTANCE_ID filter or, after a successful lookup, from the database row.
        /// </summary>
        public int InstanceId
        {
            get { return instanceId; }
        }

        public int UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        public int ShareId
        {
            get { return shareId; }
            set { shareId = value; }
        }

        /// <summary>
        ///  Gets or sets the document's unique ID.
        /// </summary>
        public string documentId
        {
            get { return docId; }
            set { docId = value; }
        }

        public int CloudId
        {
            get { return cloudId; }
            set { cloudId = value; }
        }


        /// <summary>
        ///  Gets or sets the document's attachment ID.
        /// </summary>

        public string attachment
        {
            get { return attachmentId; }
            set { attachmentId = value; }
        }

        /// <summary>
        /// Example: attachment "a12" gives "a12_orig.bin" when ReturnOriginalAttachment is set and
        /// "a12.html" otherwise; with no attachment ID the name is empty.
        /// </summary>
        public string attachmentFileName
        {
            get
            {
                string attachFileName = string.Empty;
                if (!string.IsNullOrEmpty(attachmentId))
                {
                    if (ReturnOriginalAttachment)
                    {
                        attachFileName = attachmentId + "_orig.bin";
                    }
                    else
                    {
                        attachFileName = attachmentId + ".html";
                    }
                }

                return attachFileName;
            }
        }

        /// <summary>
        /// Gets or sets the document's parent ID.
        /// </summary>

        public string parentID
        {
            get { return parentId; }
            set { parentId = value; }
        }

        /// <summary>
        /// Gets or sets the source ContentIndex's url.
        /// </summary>
        public string URL
        {
            get { return url; }
            set { url = value; }
        }

        public string MimeType
        {
            get { return mimeType; }
            set { mimeType = value; }
        }

        public int siteMode { get; set; }
        public string userName { get; set; }
        public string userGuid { get; set; }
        public string securityQuery { get; set; }
        public int dataType { get; set; }
        public bool isThumbNailReq { get; set; }
        public bool isFullImageReq { get; set; }
        public int commcellNumber { get; set; }
        public bool SecuredPreview { get; set; }
        public bool SecuredStrictly { get; set; }

        public string RestoredItemPath { get; set; }

        public bool HasReplaceImageParam
        {
            get { return foundReplaceImageParam; }
        }
        public bool IsImageToBeReplaced
        {
            get { return imageToBeReplaced; }
            // Setting any value, false included, marks the parameter as found.
            set
            {
                foundReplaceImageParam = true;
                imageToBeReplaced = value;
            }
        }
        public bool IsBrowserBasedPreview
        {
            get
            {
                return useBrowserBasedPreview;
            }
            set
            {
                useBrowserBasedPreview = value;
            }
        }

        /// <summary>
        /// An explicit value wins. Otherwise attachments are processed only when
        /// previewResponseType is 1 (XML), because the string forms of both numbers are compared; 0
        /// or any other number gives false.
        /// </summary>
        public bool OnDemandProcessAttachments
        {
            get
            {
                bool enableAttachment = false;
                // process attachments flag is set if value is passed from UI--------------
                if (ProcessAttachments.HasValue)
                {
                    enableAttachment = ProcessAttachments.Value;
                }
                // when no flag is passed from UI, enabled only for XML responses---
                else
                {
                    enableAttachment = previewResponseType.ToString() == ((int)PreviewResponse.XML).ToString();
                }
                return enableAttachment;
            }
            set
            {
                ProcessAttachments = value;
            }
        }

        public bool ReturnOriginalAttachment { get; set; }
        public bool CIPreviewOnly { get; set; }
        public string ContentId { get; set; }
        public string CVTurboGUID { get; set; }
        public bool IsJournal { get; set; }

        /// <summary>
        /// Creates the map and the security holder up front, so the indexer and ID getters work
        /// before any filter is read; previews default to secured and to the PREVIEW extraction
        /// mode.
        /// </summary>
        public PreviewRequest()
        {
            customProperties = new Dictionary<string, object>();
            previewSecFields = new PreviewSecurityFields();
            SecuredPreview = true;
            ExtractionMode = CEOperationType.PREVIEW;
        }

        /// <summary>
        /// Check if the input given is present in the input or not
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool hasParamInMap(string key)
        {
            // Only exact-case keys match, and a key stored with a null value still counts as
            // present.
            return (customProperties.ContainsKey(key));
        }


        /// <summary>
        /// Gets a int value for the input property
        /// </summary>
        /// <param name="propName"></param>
        /// <returns></returns>


        public int getIntProperty(string propName)
        {
            // Parses the stored value's text. A missing key, a null value or text such as "4.2" or
            // "abc" all give 0, so 0 cannot be told apart from absence; "42" gives 42.
            if (hasParamInMap(propName))
            {
                object t = this[propName];
                if (t != null)
                {
                    int result = 0;
                    if (Int32.TryParse(t.ToString(), out result))
                    {
                        return result;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Gets a long type value for the given input property
        /// </summary>
        /// <param name="propName"></param>
        /// <returns></returns>
        public long getLongProperty(string propName)
        {
            // Same rules as getIntProperty but for 64-bit values; "5000000000" parses here, yet it
            // gives 0 from getIntProperty.
            if (hasParamInMap(propName))
            {
                object t = this[propName];
                if (t != null)
                {
                    long result = 0;
                    if (long.TryParse(t.ToString(), out result))
                    {
                        return result;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Gets the value for a key in input if it is passed
        /// </summary>
        /// <param name="propName"></param>
        /// <returns></returns>
        public bool getBooleanProperty(string propName)
        {
            // Only text that bool.TryParse accepts, such as "true" or "FALSE", yields its value;
            // "1", "yes" or a missing key give false.
            if (hasParamInMap(propName))
            {
                object t = this[propName];
                bool result;
                if (t != null && bool.TryParse(t.ToString(), out result))
                {
                    return result;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the value for the given input key
        /// </summary>
        /// <param name="propName"></param>
        /// <returns></returns>
        public string getStringProperty(string propName)
        {
            // Returns the value's ToString text, so non-string values come back in their default
            // text form; a missing key gives an empty string.
            if (hasParamInMap(propName))
            {
                object val = this[propName];
                if (val != null)
                    return val.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets or sets the custom property.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public object this[string key]
        {
            // A null key gives an empty string. A key with no stored value, or a stored null,
            // gives the CUSTOM_PREVIEW_FIELDS entry when the key is exactly a PreviewFields member
            // name found there, and null otherwise.
            get
            {
                object value = string.Empty;
                if (key != null)
                {
                    value = customProperties.ContainsKey(key) ? customProperties[key] : null;
                    if (value == null)
                    {
                        if (System.Enum.IsDefined(typeof(PreviewFields), key) && ConstantStrings.CUSTOM_PREVIEW_FIELDS.ContainsKey(key))
                        {
                            value = ConstantStrings.CUSTOM_PREVIEW_FIELDS[key];
                        }
                    }
                }
                return value;
            }
            // Overwrites any earlier value under the same exact-case key, so a repeated filter
            // keeps its last value.
            set { customProperties[key] = value; }
        }

        /// <summary>
        /// Checks if any of the params needed for security are not passed
        /// then retrieves any missing params from the DB. At the end checks
        /// if any parameters are missing
        /// </summary>
        /// <returns></returns>
        public bool HasSufficientValuesForSecurity()
        {
            // Either a nonzero subclient ID or a non-empty subclient GUID is enough to query; with
            // neither, nothing is looked up and false is returned.
            if (previewSecFields.SubClientId != 0 || !string.IsNullOrEmpty(this.SubClientGuid))
            {
                dmClient client = new dmClient();
                DataRow row = client.GetPreviewSecFieldsForSubClient(previewSecFields.SubClientId, subClientGuid, cloudId);
                // A found row overwrites the backup set, app type, client and CommCell IDs plus
                // the GUID, CommCell number, data type and instance ID, so database values replace
                // any sent in filters; the unboxing casts need those columns to hold int values.
                if (row != null)
                {
                    previewSecFields.BackupSetId = (int)row[dmClient.Columns.r_bkpSetId.ToString()];
                    previewSecFields.AppTypeId = (int)row[dmClient.Columns.r_appTypeId.ToString()];
                    previewSecFields.ClientId = (int)row[dmClient.Columns.r_clientId.ToString()];
                    previewSecFields.CommCellId = (int)row[dmClient.Columns.r_commcellId.ToString()];
                    subClientGuid = Convert.ToString(row[dmClient.Columns.r_guid.ToString()]);
                    commcellNumber = Convert.ToInt32(row[dmClient.Columns.r_commCellNumber.ToString()]);
                    dataType = Convert.ToInt32(row[dmClient.Columns_CloudSubClients.DataType.ToString()]);
                    instanceId = (int)row[dmClient.Columns.r_instance.ToString()];

                    SearchProviderSubType searchProvider;
                    List<CIServer> cIServers = CIServerImpl.getCIServersByCloudId(cloudId);
                    // The supplied cloud ID is kept only when IsExchangeIndexServerCloud reports
                    // false and the cloud has at least one CI server. Otherwise the subclient's
                    // cloud ID from the row replaces it; for example, an input cloud with an empty
                    // CI server list is swapped for the row's value.
                    if (dmFastServer.IsExchangeIndexServerCloud(cloudId, out searchProvider) || (cIServers == null || cIServers.Count == 0))
                    {
                        int actualCloudId = Convert.ToInt32(row[dmClient.Columns_CloudSubClients.CloudId.ToString()]);
                        GlobalInitializer.getLogger().DebugLvl("SecurePreviewFields::HasSufficientValuesForSecurity", 5,
                            "Input cloud id [{0}] passed by client is either invalid or it is exchange cloud and hence cannot be used for preview. Instead using the cloudId [{1}] returned from DB for given subclient",
                            this.cloudId, actualCloudId);
                        this.cloudId = actualCloudId;
                    }
                    GlobalInitializer.getLogger().DebugLvl("SecurePreviewFields::HasSufficientValuesForSecurity", 5,
                        "Values evaluated from server: appTypeId=[{0}], commcellID=[{1}], clientid=[{2}], backupsetid=[{3}], subclientid=[{4}], subclientGuid=[{5}], commcellNumber=[{6}] cloudId[{7}] ", previewSecFields.AppTypeId, previewSecFields.CommCellId, previewSecFields.ClientId, previewSecFields.BackupSetId, previewSecFields.SubClientId, subClientGuid, commcellNumber, cloudId);
                    // True means a row was found, whether or not the cloud ID was replaced.
                    return true;
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("SecurePreviewFields::HasSufficientValuesForSecurity", 10,
                          "Could not retrieve security related fields of preview from db for input subclientId:[{0}]", previewSecFields.SubClientId);
                    return false;
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl("SecurePreviewFields::HasSufficientValuesForSecurity", 10,
                        "Insufficient fields to retrieve security related fields of preview.  subclientid=[{0} subclientGUID=[{1}]]", previewSecFields.SubClientId, subClientGuid);
                return false;
            }
        }

        /// <summary>
        /// Builds the PreviewRequest object
        /// </summary>
        /// <param name="searchFilter">The search filter.</param>
        /// <returns></returns>
        public static PreviewRequest getPreviewRequest(DM2ContentIndexingMsg.CVSearchFilter searchFilter)
        {
            EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
            PreviewRequest previewInputs = new PreviewRequest();
            string key = string.Empty;
            string value = string.Empty;
            // With a null or empty filter list the request keeps its constructor defaults, but the
            // IDOL check and normalization below still run.
            if (searchFilter != null && searchFilter.filters != null && searchFilter.filters.Count > 0)
            {
                int shareFolderId = 0;
                string path = "";
                logger.DebugLvl("ViewSourceWrapper::getPreviewRequest()", 4, "Building preview request object by processing [{0}] parameter(s)", searchFilter.filters.Count);

                if (searchFilter.shareFolder != null)
                {
                    shareFolderId = searchFilter.shareFolder.syncWebFolderId;
                    previewInputs.shareId = shareFolderId;
                }
                // The share folder's path is fetched only for a positive folder ID and is later
                // put in front of FILE_PATH.
                if (shareFolderId > 0)
                {
                    int cloud = 0, type = 0;
                    string name = string.Empty;
                    dmWebServer ws = new dmWebServer();


                    logger.DebugLvl("ViewSourceWrapper::getPreviewRequest()", 4, "Getting sharefolder infomation for shareId [{0}]", shareFolderId);

                    ws.GetShareFolderInfo(shareFolderId, ref path, ref cloud, ref type, ref name);

                }
                // Filters are applied in order, so a field given twice keeps its later value;
                // field names are matched ignoring case, while the raw map entry keeps the name as
                // sent.
                foreach (DM2ContentIndexingMsg.FieldValue eachInput in searchFilter.filters)
                {
                    if (eachInput != null && eachInput.field != null)
                    {
                        value = GetValueFromFieldValue(eachInput);
                        key = string.IsNullOrEmpty(eachInput.field) ? string.Empty : eachInput.field;
                        // Every filter is first stored under its own name before the typed
                        // handling, so unrecognised fields stay readable through the indexer.
                        previewInputs[key] = value;

                        // A failed parse leaves intValue at 0, so an unparsable security ID sets
                        // that field to 0.
                        int intValue = 0;
                        if (key.Equals(PreviewFields.COMMCELL_ID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            int.TryParse(value, out intValue);
                            previewInputs.previewSecFields.CommCellId = intValue;
                        }
                        else if (key.Equals(PreviewFields.CLIENT_ID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            int.TryParse(value, out intValue);
                            previewInputs.previewSecFields.ClientId = intValue;
                        }
                        else if (key.Equals(PreviewFields.APPTYPE_ID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            int.TryParse(value, out intValue);
                            previewInputs.previewSecFields.AppTypeId = intValue;
                        }
                        else if (key.Equals(PreviewFields.BACKUPSET_ID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            int.TryParse(value, out intValue); previewInputs.previewSecFields.BackupSetId = intValue;
                        }
                        else if (key.Equals(PreviewFields.SUBCLIENT_ID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            int.TryParse(value, out intValue);
                            // Writes the field directly rather than through SubClientId, which
                            // avoids a database lookup per filter; normalization runs once at the
                            // end.
                            previewInputs.previewSecFields.SubClientId = intValue;
                        }
                        else if (key.Equals(PreviewFields.SUBCLIENT_GUID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            previewInputs.subClientGuid = value;
                        else if (key.Equals(PreviewFields.INSTANCE_ID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            Int32.TryParse(value, out previewInputs.instanceId);
                        else if (eachInput.field.Equals(PreviewFields.ARCHIVE_FILE_OFFSET.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            Int64.TryParse(value, out previewInputs.aFileOffset);
                        else if (eachInput.field.Equals(PreviewFields.ARCHIVE_FILE_ID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            // TryParse writes straight into the field, so an unparsable archive
                            // file ID resets it to 0; the offset above behaves the same way.
                            Int32.TryParse(value, out previewInputs.aFileId);
                        }
                        else if (eachInput.field.Equals(PreviewFields.FILE_PATH.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The path is trimmed; with a share folder, the folder path is joined
                            // in front with no separator added, e.g. "A/" and "b.txt" give
                            // "A/b.txt".
                            previewInputs.path = value != null ? value.Trim() : string.Empty;
                            if (shareFolderId > 0 && !string.IsNullOrEmpty(path))
                            {
                                logger.DebugLvl("ViewSourceWrapper::getPreviewRequest()", 3, "Appending folder path [{0}] to request", path);
                                previewInputs.path = path + previewInputs.path;
                            }
                        }
                        else if (eachInput.field.Equals(PreviewFields.ENCODED_FILE_PATH.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            // An encoded path replaces any earlier FILE_PATH and gets no share
                            // folder prefix; a null decode result becomes empty.
                            previewInputs.path = dmConf.decodePass(value) ?? string.Empty;
                        }
                        else if (eachInput.field.Equals(PreviewFields.MIME_TYPE.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            previewInputs.mimeType = value ?? string.Empty;
                        }
                        else if (key.Equals(PreviewFields.CONTENT_ID.ToString(), StringComparison.CurrentCultureIgnoreCase) ||
                              key.Equals(PreviewFields.CVTURBO_GUID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            // CONTENT_ID and CVTURBO_GUID both set documentId, so whichever comes
                            // later in the list wins, while each also keeps its own property.
                            previewInputs.documentId = value;
                            if (key.Equals(PreviewFields.CONTENT_ID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            {
                                previewInputs.ContentId = value;
                            }
                            else if (key.Equals(PreviewFields.CVTURBO_GUID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            {
                                previewInputs.CVTurboGUID = value;
                            }
                        }
                        else if (key.Equals(PreviewFields.ATTACHMENT_ID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            previewInputs.attachment = value;
                        }
                        else if (key.Equals(PreviewFields.PARENT_ID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            previewInputs.parentID = value;
                        else if (key.Equals(PreviewFields.INDEXCLOUD_ID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            int cId = 0;
                            // The cloud ID changes only on a successful parse, unlike the security
                            // IDs, which drop to 0.
                            if (int.TryParse(value, out cId))
                            {
                                previewInputs.CloudId = cId;
                            }
                        }
                        else if (key.Equals("SEARCH_KEYWORD", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Also stored under lowercase "keyword", since map lookups are
                            // case-sensitive.
                            previewInputs["keyword"] = value;
                            previewInputs.Keyword = value;
                        }
                        else if (key.Equals(PreviewFields.PREVIEW_REPLACE_IMAGE.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Re-stored under the enum name so getBooleanProperty finds it
                            // whatever casing the caller used; a blank value counts as not
                            // supplied, and text other than true or false means no replacement.
                            previewInputs[PreviewFields.PREVIEW_REPLACE_IMAGE.ToString()] = value;
                            previewInputs.foundReplaceImageParam = !String.IsNullOrWhiteSpace(value);
                            previewInputs.imageToBeReplaced = previewInputs.getBooleanProperty(PreviewFields.PREVIEW_REPLACE_IMAGE.ToString());
                        }
                        else if (key.Equals(PreviewFields.PREVIEW_RESPONSE_TYPE.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            previewInputs[PreviewFields.PREVIEW_RESPONSE_TYPE.ToString()] = value;
                            int intVal = 0;
                            Int32.TryParse(value, out intVal);
                            // Non-numeric text gives 0, the HTML response type.
                            previewInputs.previewResponseType = intVal;

                        }
                        else if (key.Equals(PreviewFields.EXTRACTION_MODE.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Stored under the enum name only; the ExtractionMode property keeps
                            // its value.
                            previewInputs[PreviewFields.EXTRACTION_MODE.ToString()] = value;
                        }
                        else if (key.Equals(PreviewFields.SITE_MODE.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            previewInputs[PreviewFields.SITE_MODE.ToString()] = value;
                            int mode = 0;
                            Int32.TryParse(value, out mode);
                            // Non-numeric text gives site mode 0.
                            previewInputs.siteMode = mode;
                        }
                        else if (key.Equals(PreviewFields.DATASOURCE_ID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            int intValue2 = 0;
                            if (int.TryParse(value, out intValue2))
                            {
                                // An unparsable value leaves DatasourceId unchanged.
                                previewInputs.DatasourceId = intValue2;
                            }
                        }
                        else if (key.Equals(PreviewFields.REVIEW_SET_ID.ToString(),
                            StringComparison.CurrentCultureIgnoreCase))
                        {
                            previewInputs.reviewSetID = value;
                        }
                        else if (key.Equals(PreviewFields.LEGAL_HOLD_ID.ToString(),
                            StringComparison.CurrentCultureIgnoreCase))
                        {
                            previewInputs.legalHoldID = value;
                        }
                        else if (key.Equals(PreviewFields.RESULT_ITEM_ID.ToString(),
                            StringComparison.CurrentCultureIgnoreCase))
                        {
                            previewInputs.resultItemID = value;
                        }
                        else if (key.Equals(PreviewFields.ITEM_SIZE.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Writes straight into itemSize, so unparsable text resets it to 0.
                            Int64.TryParse(value, out previewInputs.itemSize);
                        }
                        else if (key.Equals("OriginalAttachment", StringComparison.CurrentCultureIgnoreCase))
                        {
                            previewInputs["OriginalAttachment"] = value;
                            // Parsed back from the map, so ReturnOriginalAttachment then selects
                            // the "_orig.bin" attachment name; only true or false text counts.
                            previewInputs.ReturnOriginalAttachment = previewInputs.getBooleanProperty("OriginalAttachment");
                        }
                        else if (key.Equals("CIPreviewOnly", StringComparison.CurrentCultureIgnoreCase))
                        {
                            previewInputs["CIPreviewOnly"] = value;
                            previewInputs.CIPreviewOnly = previewInputs.getBooleanProperty("CIPreviewOnly");
                        }
                        else if (key.Equals("ENABLE_REDACTION", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Text other than true or false leaves redaction off, because TryParse
                            // writes false on failure.
                            bool.TryParse(value, out previewInputs.isRedactionEnabled);
                        }
                        else if (key.Equals("ENTITY_KEYS", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Unlike other fields, all values of the filter are kept as a list,
                            // not just the first; the list may be null.
                            previewInputs.EntityKeys = eachInput?.fieldValues?.values;
                        }
                        else if (key.Equals("CUSTOM_REDACT_VALUES", StringComparison.CurrentCultureIgnoreCase))
                        {
                            previewInputs.CustomRedactKeys = eachInput?.fieldValues?.values;
                        }
                        else if (key.Equals(PreviewFields.PREVIEW_FILE_VERSION.ToString(), StringComparison.CurrentCultureIgnoreCase) ||
                            key.Equals(PreviewFields.PREVIEW_FILE_NAME.ToString(), StringComparison.CurrentCultureIgnoreCase) ||
                            key.Equals(PreviewFields.PREVIEW_FILE_CREATION_TIME.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            previewInputs[key] = value;
                        }
                        else if (key.Equals("PREVIEW_PDF_FORMAT", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Text other than true or false leaves browser-based preview off.
                            bool.TryParse(value, out previewInputs.useBrowserBasedPreview);
                        }
                    }
                }
            }

            // special case for IDOL 
            if (previewInputs.AppTypeId == 137)
            {
                // The app type here comes from the filters, since the database lookup has not run
                // yet. Because this runs after all filters, it overrides a CVTURBO_GUID document
                // ID; without CONTENT_ID, documentId becomes null and the check below logs it.
                previewInputs.documentId = previewInputs.ContentId;
            }


            // check preview inputs are correctly parsed
            if (string.IsNullOrWhiteSpace(previewInputs.documentId))
            {
                // A missing document ID is only logged; the request is still normalized and
                // returned.
                logger.DebugLvl("ViewSourceWrapper::getPreviewRequest()", 1, "At-least documentId or object GUID must be supplied.");
            }

            // A failed normalization is only logged, so callers may receive a request whose
            // security IDs are incomplete.
            bool isNormalized = normalizePreviewInputsForRecall(previewInputs);
            if (!isNormalized)
            {
                logger.DebugLvl("ViewSourceWrapper::getPreviewRequest()", 1, "Normalization of request failed");
            }
            return previewInputs;
        }

        /// <summary>
        /// HTML is 0 and XML is 1; previewResponseType stores these numbers.
        /// </summary>
        public enum PreviewResponse
        {
            HTML,
            XML
        }


        public static string GetValueFromFieldValue(DM2ContentIndexingMsg.FieldValue eachInput)
        {
            // Only the first value of a multi-valued field is used; a null or empty value list
            // gives an empty string.
            if (eachInput.fieldValues == null || eachInput.fieldValues.values == null || eachInput.fieldValues.values.Count <= 0)
            {
                return string.Empty;
            }
            return eachInput.fieldValues.values[0];
        }

        public static bool normalizePreviewInputsForRecall(PreviewRequest previewInputs)
        {
            bool result = false;
            // A known archive file without a positive cloud ID gets its cloud ID from the archive
            // file first, so the security lookup and its CI server check use it.
            if (previewInputs.aFileId > 0 && previewInputs.cloudId <= 0)
            {
                previewInputs.cloudId = dmSecurity.GetCloudIdForArchFile(previewInputs.aFileId);
            }
            if (previewInputs.HasSufficientValuesForSecurity())
            {
                result = true;
            }
            // Runs even when the lookup fails, in which case it classifies using the app type ID
            // from the filters.
            setRecallType(previewInputs);
            return result;
        }

        private static void setRecallType(PreviewRequest previewInputs)
        {
            // Categories are checked in order: email types rejected by isLotusNotesTypeIDA, then
            // cloud apps, then isSharePointTypeIDA, then file system. If none matches,
            // recallAppType keeps its earlier value, 0 for a new request.
            if (Utilities.isEmailTypeIDA(previewInputs.previewSecFields.AppTypeId, previewInputs.dataType)
                && (!Utilities.isLotusNotesTypeIDA(previewInputs.previewSecFields.AppTypeId)))
            {
                previewInputs.recallAppType = APPTYPECONSTANTS.CV_APPTYPE_EXCHANGE_MAILBOX;
            }
            else if (Utilities.isCloudTypeIDA(previewInputs.previewSecFields.AppTypeId))
            {
                previewInputs.recallAppType = APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS;
            }
            else if (Utilities.isSharePointTypeIDA(previewInputs.previewSecFields.AppTypeId))
            {
                previewInputs.recallAppType = APPTYPECONSTANTS.CV_APPTYPE_SHAREPOINT;
            }
            else if (Utilities.isFileSystemTypeIDA(previewInputs.previewSecFields.AppTypeId))
            {
                previewInputs.recallAppType = APPTYPECONSTANTS.CV_APPTYPE_FILE_SYSTEM;
            }
        }


    }
}
