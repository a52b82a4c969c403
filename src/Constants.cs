/// <summary>
/// Holds application-wide values: search and date modes, capability codes, setting names, format
/// templates, cache key prefixes and index field names. Members are either const, which the
/// compiler copies into each calling assembly at build time, or static fields read from this class
/// at run time. Several groups reuse the same small numbers, so a value means something only next
/// to the group it is compared against. Templates with {0} and {1} placeholders are meant for
/// string.Format.
/// </summary>
public class Constants
{
    /// <summary>
    /// Text-matching modes 0 to 2; ALL_WORDS, CONTAINS_ALL_WORDS and the RCPNT_ and COMP_ variants
    /// all equal 0, so they compare equal to one another.
    /// </summary>
    public const int ALL_WORDS = 0;
    public const int ANY_WORD = 1;
    public const int EXACT_PHRASE = 2;

    /// <summary>
    /// Single-element char arrays in the form String.Split takes, e.g.
    /// "a;b".Split(SEMICOLONSPLITTER) yields "a" and "b"; the backslash is written escaped as '\\'
    /// but is one character.
    /// </summary>
    public static char[] SEMICOLONSPLITTER = { ';' };
    public static char[] BACKSLASHSPLITTER = { '\\' };

    /// <summary>
    /// Scope selector in which BOTH is 0 and the online and offline choices are 1 and 2.
    /// </summary>
    public const int BOTH = 0;
    public const int SEARCH_ONLINE_DATA = 1;
    public const int SEARCH_OFFLINE_DATA = 2;

    /// <summary>
    /// Fixed identifiers held as GUID-format strings; as text they match others only with the same
    /// letter case and hyphen layout under ordinal comparison.
    /// </summary>
    public const string DOMAIN_USERS_FIELD_ID = "CF3CDDFB-8574-4144-A0A2-10E3380E336B";
    public const string DOMAIN_GROUPS_FIELD_ID = "27F813D3-BCBC-4291-ADA7-197AA4F901BD";

    /// <summary>
    /// HTML-entity-escaped tag fragments: "&amp;lt;b&amp;gt;" is the escaped form of a bold open
    /// tag, so these match text that has already been HTML-encoded, not live markup.
    /// </summary>
    public readonly static string boldOpenTag = "&lt;b&gt;";
    public readonly static string boldCloseTag = "&lt;/b&gt;";
    /// <summary>
    /// anchorOpenTag stops before the attributes and the closing "&amp;gt;", so a full escaped
    /// anchor is anchorOpenTag, its attributes, then HTMLCloseBraces.
    /// </summary>
    public readonly static string anchorOpenTag = "&lt;a";
    public readonly static string HTMLCloseBraces = "&gt;";
    public readonly static string anchorCloseTag = "&lt;/a&gt;";
    /// <summary>
    /// Ends at "num=", leaving the attribute value and the closing "&amp;gt;" to follow;
    /// HTMLCloseBraces and closeAngularBrack hold that same text.
    /// </summary>
    public readonly static string boldCloseTagWithAttr = "&lt;/b num=";
    public readonly static string closeAngularBrack = "&gt;";

    /// <summary>
    /// Two-value selector starting at 0.
    /// </summary>
    public const int ANY = 0;
    public const int MODIFIED_DATE_TIME = 1;
    //Modified from DM2WebLib.Constants
    public const int ANY_DATE = 0;
    /// <summary>
    /// ANY_DATE and ANY_DATE_EMAIL share 0, and TODAY through BETWEEN run 1 to 9 without gaps, so
    /// any value from 0 to 9 picks exactly one named range.
    /// </summary>
    public const int ANY_DATE_EMAIL = 0;
    public const int TODAY = 1;
    public const int YESTERDAY = 2;
    public const int THIS_WEEK = 3;
    public const int THIS_MONTH = 4;
    public const int THIS_YEAR = 5;
    public const int SPECIFIC_DATE = 6;
    public const int AFTER = 7;
    public const int BEFORE = 8;
    public const int BETWEEN = 9;


    /// <summary>
    /// Each matching group restarts at 0, so RCPNT_DOES_NOT_CONTAIN is 2 while DOES_NOT_CONTAIN is
    /// 3, and a value must be read against the group it came from.
    /// </summary>
    public const int RCPNT_CONTAINS_ALL_WORDS = 0;
    public const int RCPNT_CONTAINS_ANY_WORDS = 1;
    public const int RCPNT_DOES_NOT_CONTAIN = 2;

    public const int CONTAINS_ALL_WORDS = 0;
    public const int CONTAINS_ANY_WORDS = 1;
    public const int CONTAINS_EXACT_PHRASE = 2;
    public const int DOES_NOT_CONTAIN = 3;

    public const int COMP_CONTAINS_ALL_WORDS = 0;
    public const int COMP_CONTAINS_ANY_WORDS = 1;
    public const int COMP_DOES_NOT_CONTAIN = 2;
    //Till here

    public const string CULTURE_INFO = "en-US";

    /// <summary>
    /// These are static, not const, so their values are read at run time, any code can reassign
    /// them, and they cannot be switch case labels, which require constants; EXISTING_LH and NEW_LH
    /// are 1 and 2, while LH_NAME through LH_DELETE run 0 to 5.
    /// </summary>
    public static int EXISTING_LH = 1;
    public static int NEW_LH = 2;
    public static int LH_NAME = 0;
    public static int LH_RETENTION = 1;
    public static int LH_CREATED = 2;
    public static int LH_REST = 3;
    public static int LH_EDIT = 4;
    public static int LH_DELETE = 5;
    /// <summary>
    /// Retention values kept as text, so they compare against strings; int.Parse turns "-1" and "0"
    /// into -1 and 0.
    /// </summary>
    public static string INFINITE_RETENTION = "-1";
    public static string NO_RETENTION = "0";

    /// <summary>
    /// Starts and ends with a slash, so base + PUBLIC_SHARE_URI_PART + token needs no extra
    /// separators.
    /// </summary>
    public const string PUBLIC_SHARE_URI_PART = "/publicshare/";
    public static string IMAGE_FILE_PATH = "ImageFilePath";
    // LAGACY VALUES
    public static string DOMAIN_INFO = "DOMAIN_INFO";
    /// <summary>
    /// Both keys hold their own name as their value.
    /// </summary>
    public static string MAIL_DOMAIN_INFO = "MAIL_DOMAIN_INFO";

    /// <summary>
    /// Single-character separators kept as strings rather than chars, so they fit concatenation and
    /// the string overloads of Split and Join; HTML_QUOTE is the escaped form of a double quote.
    /// </summary>
    public static string QUESTION_SEPARATOR = "?";
    public static string COMMA_SEPARATOR = ",";
    public static string SEMICOLON_SEPARATOR = ";";
    public static string HTML_QUOTE = "&quot;";

    public static string COLON_SEPARATOR = ":";
    /// <summary>
    /// COLUMN_SEPERATOR is a caret, distinct from the pipe held by SEPARATOR.
    /// </summary>
    public static string COLUMN_SEPERATOR = "^";
    public static string AT_SEPERATOR = "@";
    public static string BACKSLASH_SEPERATOR = "\\";
    public static string CV_BROWSE_CLIENTS = "CV_BROWSE_CLIENTS";

    /// <summary>
    /// Navigator labels are display text and may contain spaces, as "Modified Time" does, so they
    /// must be matched exactly.
    /// </summary>
    public const string SIZE_NAV = "Size";
    public const string TIME_NAV = "Modified Time";
    public const string MAILBOX_NAV = "Mailbox";
    public const string MIME_NAV = "MIME";
    public const string TAG_NAV = "Tags";
    public const string TAG_KEYWORD = "KeyWords";
    public const string SEPARATOR = "|";

    /// <summary>
    /// Role selectors 0 to 2, with NONE at -1, outside the range of the other three.
    /// </summary>
    public const int COMPLIANCE = 0;
    public const int ENDUSER = 1;
    public const int SEARCHADMIN = 2;
    public const int NONE = -1;

    /// <summary>
    /// Numeric capability codes, no two of which share a value; as consts they are compiled into
    /// each caller, so a changed number only reaches assemblies rebuilt against this class.
    /// </summary>
    public const int FAST_ENDUSER_SEARCH_CAPABILITY = 24;
    public const int FAST_COMPLIANCE_SEARCH_CAPABILITY = 25;
    public const int EV_SCHEDULE_ADMIN = 1; 
    public const int EV_ANY_CAPABILITY = 0;
    public const int BROWSE_OUT_OF_PLACE_RECOVER = 22;
    public const int BROWSE_IN_PLACE_RECOVER = 20;
    public const int EV_BROWSE = 13;
    public const int EV_UPLOAD = 5;
    public const int EV_DOWNLOAD = 6;
    public const int EV_VISIBILITY = 31;
    public const int EV_EDIT = 34;
    public const int EV_DELETE = 35;
    public const int EV_LIVEBROWSE = 38;
    public const int EV_SHARE = 40;
    public const int EV_MANAGE_DOWNLOADCENTER = 41;
    public const int EV_CLIENT_DELETE_DATA = 219;
    // Search Cnstants
    public const string COMMCELL = "(CommCell)";
    /// <summary>
    /// Login kinds start at 1, so 0 matches neither.
    /// </summary>
    public const int DOMAIN_LOGIN = 1;
    public const int COMMCELL_LOGIN = 2;

    /// <summary>
    /// Bundle name kept as a plain string key.
    /// </summary>
    public const string ERROR_BUNDLE = "ErrorMessages";

    /// <summary>
    /// 512000 * 1024 is evaluated as int at compile time, giving 524,288,000 bytes, which is
    /// 512,000 KB or 500 MB; it fits under int's 2,147,483,647 limit, but a factor that pushed it
    /// past that would be a compile-time overflow error unless one operand were made ulong.
    /// </summary>
    public const ulong DEFAULT_DISK_SPACE_QUOTA_PER_USER = 512000 * 1024; // in bytes
    /// <summary>
    /// These limits are ulong while the per-page, retention and maximum-results values below are
    /// long, and C# rejects arithmetic that mixes ulong with long unless one side is cast.
    /// </summary>
    public const ulong DEFAULT_MAX_NUM_QUERIES_PER_USER = 100;
    public const ulong DEFAULT_MAX_NUM_RESULT_SETS_PER_USER = 500;
    public const long DEFAULT_NUM_RESULTS_PER_PAGE_IN_RESULT_SET = 10;
    public const long DEFAULT_NUM_RESULTS_PER_PAGE_IN_SEARCH_RESULTS = 10;
    public const long DEFAULT_RESULT_SET_RETENTION_PER_USER = 90; // in days
    public const long DEFAULT_MAX_NUM_RESULTS_PER_SEARCH = 1000;
    public const long DEFAULT_QUERIES_RETENTION_PER_USER = 90; // in days
    public const long DEFAULT_RESULTS_RETENTION_PER_USER = 90; // in days
    /// <summary>
    /// Option defaults stored as text in two vocabularies, "True"/"False" for some and "On"/"Off"
    /// for others, so each must be compared with its own words.
    /// </summary>
    public const string DEFAULT_END_USER_BASED_SECURITY = "Based on recipients";
    public const string DEFAULT_SHOW_EMAIL_ADVANCED_SEARCH_TABS = "True";
    public const string DEFAULT_SHOW_FILE_ADVANCED_SEARCH_TABS = "True";
    public const string DEFAULT_DEFAULT_SEARCH_TAB_TO_SHOW = "All";
    public const string DEFAULT_SWITCH_TO_REVIEW_SET_UPON_ITEM_ADD = "On";
    public const string DEFAULT_ALLOW_EMAILS_EXPORT_TO_PST = "Off";
    public const string DEFAULT_ENABLE_DOCUMENT_HIGHLIGHTING = "On";
    public const string DEFAULT_ENABLE_SEARCH_OPTION = "True";
    public const string DEFAULT_ENABLE_BROWSE_OPTION = "True";
    public const string DEFAULT_ENABLE_MYCONTENTS_OPTION = "False";
    // Search All Versions for SIDB index
    public const bool SearchAllVerRB = true;

    /// <summary>
    /// A single language entry written as code and name joined by a hyphen.
    /// </summary>
    public const string QueryLangList = "en-english";

    // Delete Query
    public const int REMOVE_QUERY = 1;

    // Used as an argument in the GetSearchNavigatorRefiner grpcservice impl.
    public const int SHOW_ITEMS = 1;
    // pin/unpin media
    public const int PIN_MEDIA = 2;
    /// <summary>
    /// Media and jobs both use 2 and 3, so PIN_MEDIA equals PIN_JOB and UNPIN_MEDIA equals
    /// UNPIN_JOB; only the calling context tells them apart.
    /// </summary>
    public const int UNPIN_MEDIA = 3;
    // pin/unpin job
    public const int PIN_JOB = 2;
    public const int UNPIN_JOB = 3;

    //pin/unpin persmission
    public const bool PIN = true;
    /// <summary>
    /// The permission flags are booleans, unlike the numeric pin and unpin codes above.
    /// </summary>
    public const bool UNPIN = false;
    // save end user queries value retrieved from config server
    public const string SAVE_END_USER_QUERIES = "SAVE_END_USER_QUERIES";

    //Tag Search
    public const string WEB_SERVER_CLIENT_NAME = "CommClientName";

    // MOSS
    public const string DESTINATION_CLIENT_ID = "DestinationClientIDFor{0}";

    // document caching
    public const string DISABLE_CACHING_DOCUMENTS = "DISBLE_CACH";

    // Preview Search Highlighting
    public const string ENABLE_HIGHLIGHTING_PREVIEW = "PREV_HGHLT";

    // AJAX Status Request States
    public const string AJAX_STATUS_REQUEST_INTERVAL = "POLL_INTVL";
    /// <summary>
    /// Setting names for polling intervals; the values are short keys, not the intervals
    /// themselves.
    /// </summary>
    public const string QUICKVIEW_AJAX_STATUS_REQUEST_INTERVAL = "QUICK_POLL_INTVL";
    // Use Online Document url flag
    public const string USE_ONLINE_DOC_URL = "USE_ONLINE_DOC_URL";

    // Document/Link URLs
    public const string DOC_ONLINE_URL = "DOC_ONLINE_URL";

    // EXCHANGE (Restore HatLimit)
    public const string RESTORE_ADDITEM_LIMIT = "RESTORE ADDITEM LIMIT";
    /// <summary>
    /// RESTORE_ADDITEM_LIMIT and POWER_RESTORE_ITEM_LIMIT contain spaces while this key uses
    /// underscores, so each must be looked up by its exact text.
    /// </summary>
    public const string CONTAINER_ADDITEM_LIMIT = "CONTAINER_ADDITEM_LIMIT";

    // File System Power Restore
    public const string POWER_RESTORE_ITEM_LIMIT = "POWER RESTORE ITEM LIMIT";

    // Solr Search
    public const string BATCH_ITEMS_LIMIT = "BATCH_ITEMS_LIMIT";

    // Solr Commit Strategy
    public const string RSOLR_COMMIT_STRATEGY = "RSOLR_COMMIT_STRATEGY";
    /// <summary>
    /// Strategy codes 0 and 1; any other number matches neither.
    /// </summary>
    public const int RSOLR_COMMIT_AT_END = 0;
    public const int RSOLR_COMMIT_EVERY_BATCH = 1;

    // return all legalhold
    public const string RETURN_ALL_LEGALHOLD = "RETURN_ALL_LEGALHOLD";

    // Share by CIs
    public const string BULK_OPER_AS_JOB_OPTION = "BULK_JOB_OPTION";

    //BUG #557406
    public const string RETURN_ERROR_IF_DOWNLOAD_NAME_EXISTS = "RETURN_ERROR_IF_DOWNLOAD_NAME_EXISTS";

    //86391
    public const string FORCE_AD_LOOKUP_TO_EXPAND_GROUP = "FORCE_AD_LOOKUP_TO_EXPAND_GROUP";

    //Job status page size used to override the number of jobs display in agetn job UI
    public const string JOB_STATUS_PAGE_SIZE = "JOB_STATUS_PAGE_SIZE";

    /// <summary>
    /// Application type numbers kept as fixed codes; the three are not consecutive.
    /// </summary>
    public const int FSiDA_AppType = 42;
    public const int Email_AppType = 54;
    public const int APPTYPE_NOTES_DOC_DATA_MIGRATOR = 90;

    /// <summary>
    /// Values run 1, 2, then 4 through 17, so no constant in this group is 3.
    /// </summary>
    public const int SIM_CSL_OI_PELVEVEL = 1;
    public const int SIM_CSL_OI_COMPAQ = 2;
    public const int SIM_CSL_OI_HP = 4;
    public const int SIM_CSL_OI_SUN = 5;
    public const int SIM_CSL_OI_DELL_LOW = 6;
    public const int SIM_CSL_OI_DELL_MED = 7;
    public const int SIM_CSL_OI_DELL_HIGH = 8;
    public const int SIM_CSL_OI_STORAGETEK = 9;
    public const int SIM_CSL_OI_STONEFLY = 10;
    public const int SIM_CSL_OI_NEI = 11;
    public const int SIM_CSL_OI_HP_EXCH_NAS = 12;
    public const int SIM_CSL_OI_DELL_COWBOY = 13;
    public const int SIM_CSL_OI_HDS_HITACHI = 14;
    public const int SIM_CSL_OI_NETAPP_EXPRESS = 15;
    public const int SIM_CSL_OI_CV_EXPRESS = 16;
    public const int SIM_CSL_OI_BULL = 17;

    /// <summary>
    /// Values are mixed-case names, and default string equality is case-sensitive, so DEFAULT_OEM's
    /// "Default" does not equal DEFAULT's "default".
    /// </summary>
    public const string DEFAULT_OEM = "Default";
    public const string BULL_OEM = "Bull";
    public const string CVEXPRESS_OEM = "CVExpress";
    public const string DELL_GALAXY_ENT_OEM = "DellClassic";
    public const string DELL_EXPRESS_OEM = "DellExpress";
    public const string HDS_OEM = "HDS";
    public const string NET_APP_OEM = "NetApp";
    public const string STONEFLY_OEM = "Stonefly";

    /// <summary>
    /// The value is camelCase, unlike most setting names here.
    /// </summary>
    public const string EXLUDE_WELL_KNOWN_SIDS = "excludeWellKnownSids";

    /// <summary>
    /// Typed double, so fractional limits are possible; if a megabyte is taken as 1,048,576 bytes,
    /// 200 is 209,715,200 bytes.
    /// </summary>
    public const double MAX_FILE_SIZE_FOR_DOWNLOAD_MB = 200;
    /// <summary>
    /// Short uppercase codes, all distinct; the last is the only one with four letters.
    /// </summary>
    public const string ARCHIVED_FILES = "AF";
    public const string BACKUP_FILES = "BF";
    public const string ARCHIVED_DOCUMENTS = "AD";
    public const string BACKUP_DOCUMENTS = "BD";
    public const string ARCHIVED_EMAILS = "AE";
    public const string BACKUP_EMAILS = "BE";
    public const string JOURNALED_EMAILS = "JE";
    public const string ARCHIVED_LOTUS_NOTES_EMAILS = "ALNE";

    /// <summary>
    /// Action codes 1 and 2.
    /// </summary>
    public const int REFRESH = 1;
    public const int DELETE_ALL = 2;

    // SearchDelegateMethods Constants
    public const string SCRIPTLET = "<script language='javascript' type='text/javascript'>";
    /// <summary>
    /// Script markup goes between SCRIPTLET and CLOSE_SCRIPTLET; unlike the escaped tags near the
    /// top, these are literal HTML.
    /// </summary>
    public const string CLOSE_SCRIPTLET = "</script>";

    //15th Sept 2010
    public const string MOSS_PROPS = "MOSS_PROPS";
    /// <summary>
    /// DELEGATES holds "DELEGATE_INFO", so its value differs from its name, unlike the MOSS_PROPS
    /// keys.
    /// </summary>
    public const string DELEGATES = "DELEGATE_INFO";
    public const string MOSS_PROPS_NEW = "MOSS_PROPS_NEW";
    public const string MOSS_PROPS_ERM = "MOSS_PROPS_ERM";

    public const string DEFAULT = "default";

    /// <summary>
    /// Display text containing spaces.
    /// </summary>
    public const string EXCHANGE_DELEGATE = "Exchange Delegate Search";

    // Tag Search
    public const string TAG_LIC = "Tag_LIC";
    /// <summary>
    /// Both license keys end in _LIC.
    /// </summary>
    public const string RC_LIC = "RC_LIC";
    //Tag Search
    public const string CACHE_ITEM_CVTAG = "CVTAG_";

    /// <summary>
    /// Cache key prefixes end in an underscore so an appended id stays separate, e.g.
    /// CACHE_ITEM_ERM + "42" gives "CVERM_42".
    /// </summary>
    public const string CACHE_ITEM_ERM = "CVERM_";
    public const string CACHE_ITEM_DOCUMENT = "CVCACHEDOC_";
    // Authentication level from instance
    public const string INSTANCE_NAME = "INSTANCE_NAME";
    //common values from web server
    public const string AUTHENTICATED = "CV_AUTH";

    //Grouping values
    public const string EMAIL_GROUP_CRITERIA = "EMAIL";
    /// <summary>
    /// Grouping criteria keys, each a single uppercase word.
    /// </summary>
    public const string FILE_GROUP_CRITERIA = "FILE";
    public const string COMMON_GROUP_CRITERIA = "COMMON";
    public const string SECURITY_GROUP_CRITERIA = "SECURITY";
    /// <summary>
    /// {0} appears twice, so string.Format(ENTITY_SEARCH_TEMPLATE, "x", "y") gives "cvroot x y x
    /// cvroot".
    /// </summary>
    public const string ENTITY_SEARCH_TEMPLATE = "cvroot {0} {1} {0} cvroot";
    /// <summary>
    /// Setting name written in camel case.
    /// </summary>
    public const string GROUP_MAILBOX_DELEGATION_SETTING = "EnableADGroupLevelDelegation";

    //Post Restore Launch Retrieving Ids
    public const string EDGE_SUBCLIENT_ID = "EdgeSubclientId_{0}";
    /// <summary>
    /// Each template takes one argument, e.g. string.Format(EDGE_CLIENT_ID, 7) gives
    /// "EdgeClientId_7"; calling string.Format with no argument for {0} throws FormatException.
    /// </summary>
    public const string EDGE_CLIENT_ID = "EdgeClientId_{0}";
    public const string EDGE_USER_INFO = "EdgeUserInfo_{0}";
    public const string EDGE_INDEXERVER_ID = "EdgeIndexServerId_{0}";
    public const string EDGE_INDEXERVER_URL = "EdgeIndexServerURL_{0}";
    public const string EDGE_CONTENT_STORE_INFO_SUBCLIENT = "EdgeContentStoreInfo_SubClient_{0}";
    public const string EDGE_CONTENT_STORE_INFO_SYNCWEBFOLDER = "EdgeContentStoreInfo_SyncWebFolder_{0}";
    public const string EDGE_CONTENT_STORE_INFO_USER = "EdgeContentStoreInfo_User_{0}";
    /// <summary>
    /// These three are plain names with no placeholder and need no formatting.
    /// </summary>
    public const string DEFAULT_WEB_CONSOLE_URL = "DefaultWebConsoleURL";
    public const string UPLOADEXCLUSIONLIST = "ExclusionsForUpload";
    public const string EDGEDRIVEUPLOADEXCLUSIONLIST = "EdgeDriveExclusionsForUpload";

    // Object Store
    public const string OBJECTSTORE_OWNER_SUBCLIENT_ID = "ObjectStoreOwnerSubclient_{0}_{1}";
    /// <summary>
    /// Two-argument templates: string.Format(OBJECTSTORE_OWNER_SUBCLIENT_ID, 3, 9) gives
    /// "ObjectStoreOwnerSubclient_3_9", so argument order decides which id fills which slot.
    /// </summary>
    public const string OBJECTSTORE_BKUP_ACTIVITY_CLIENT_SUBCLIENT_ID = "ObjectStoreBackupActivityClientSubclient_{0}_{1}";
    public const string OBJECTSTORE_QUOTA_OWNER_SUBCLIENT_ID = "ObjectStoreQuotaOwnerSubclient_{0}_{1}";
    public const string EDGE_DRIVE_ROOT_GUID = "EdgeDriveRootGuid_{0}";

    //SMTP sender configured at Instance level
    public const string CV_SMTP_SENDER = "EVSMTPSender";

    //Enable or disable custodian notification email from the Instance/Case properties
    public const string CV_CASE_MGR_CUSTODIAN_ALERT_ENABLE = "DisableCustodianAlert";

    //Custodian notification email text from the Instance/Case properties
    public const string CV_CASE_MGR_CUSTODIAN_ALERT_CONTENT = "CustodianAlertContent";

    /// <summary>
    /// A literal string of three question marks.
    /// </summary>
    public const string Unknown = "???";

    // Mulitnode Exchange Licensing Stats
    public const string EXCHANGE_IDX_DAYS_FOR_LICENSING_STATS = "NoOfDaysToQueryForLicensingStats";

    //code to remove unknown user and added as enity to promote solr only
    public static string SYNC_ROOT_GUID = "5";
    /// <summary>
    /// Identifier values kept as strings, so they compare as text and "05" would not equal
    /// SYNC_ROOT_GUID's "5".
    /// </summary>
    public static string INVALID_GUID = "-1";
    /// <summary>
    /// Each suffix starts with a dot, so appending one to "a.txt" adds a further dot-separated
    /// extension after ".txt".
    /// </summary>
    public static string TEMP_FOLDER_SUFFIX = ".2638FA381709485DA12991F295DF97C4";
    public static string TEMP_FILE_SUFFIX = ".33CD88FB9C6C4E43BA32A3671638C7DC";
    public static string DOWNLOAD_CENTER_PACKAGE_README_LOCATION = "DOWNLOAD_CENTER_README_LOCATION";
    /// <summary>
    /// static readonly rather than const, so the value is read from this class at run time instead
    /// of being copied into callers.
    /// </summary>
    public static readonly string SEARCH_RCLIST_AND_MAILBOXGUID = "SEARCH_RCLIST_AND_MAILBOXGUID";
    public static readonly string COMPLIANCEARCHIVER_ROOTFOLDERS_XML = "COMPLIANCEARCHIVER_ROOTFOLDERS_XML";

    //ContentSearchWSWSCertified
    public static readonly string ADMIN_DELETE_ALLOWABLE_APPTYPES = DM2WebLib.Constants.ADMIN_DELETE_ALLOWABLE_APPTYPES;

    public static readonly string SearchAllCIStatesData = "SearchAllCIStatesData";//this is one is for request purpouse

    //GDPR/End User Erase migratrion from DM2DNXWebLib Env params
    public static string ENABLE_EMAIL_END_USER_ERASE = "EnableEndUserErase";
    public static string ENABLE_FILE_END_USER_ERASE = "EnableFSEndUserErase";
    public static string GDPR_INCLUDE_FILTERS = "GDPR Include Filters";
    public static string GDPR_MIN_DOC_SIZE = "GDPR Mininum Document Size";
    public static string GDPR_MAX_DOC_SIZE = "GDPR Maximun Document Size";
    public static string EMAIL_END_USER_ERASE_TYPE = "EmailEndUserEraseType";
    /// <summary>
    /// Erase modes 0 and 1 as static readonly ints, so they cannot be switch case labels.
    /// </summary>
    public static readonly int END_USER_ERASE_SOFT_DELETE = 0;
    public static readonly int END_USER_ERASE_HARD_DELETE = 1;


    public static string Status_Filter = "Status";
    public static string KNOWN_JOB_LIST_IDENTIFIER = "KNOWN_JOB_LIST";

    //Fro Restore 
    public static string For_Restore_Flag = "FOR_RESTORE";
    //Supported CI states for database
    public static string CI_STATE_FAILED = "CI_STATE_FAILED";
    /// <summary>
    /// The first three hold their own names as text and the rest are numeric strings;
    /// CI_STATE_DELETED and CI_STATE_EXCHANGE_TRUEUP_DELETE are both "3333" and both SUCCESS
    /// variants are "1", so a comparison cannot tell either pair apart.
    /// </summary>
    public static string CI_STATE_SUCCESS = "CI_STATE_SUCCESS";
    public static string CI_STATE_SKIPPED = "CI_STATE_SKIPPED";
    public static string CI_STATE_DELETED = "3333";
    public static string CI_STATE_EXCHANGE_TRUEUP_DELETE = "3333";
    public static string CI_STATE_SOFT_DELETED = "3334";
    public static string CI_STATE_RECURSIVE_SOFT_DELETED = "3335";
    public static string CI_STATE_SUCCESS_EDGE = "1";
    public static string CI_STATE_SUCCESS_EXCHANGE = "1";
    public static string CI_STATE_SKIPPED_FS = "17";

    //Central index: lock name prefix of the per-subclient operations and index field names
    public const string CentralIndexLockPrefix = "Mutex_Central_Index_";
    /// <summary>
    /// Key strings for index fields, mostly uppercase; SIZE_KEY's value names the KB unit.
    /// </summary>
    public const string INHERIT_FROM_PARENT = "INHERIT_FROM_PARENT";
    public const string CONTENT_ID_KEY = "CONTENTID";
    public const string CV_TURBO_GUID_KEY = "CV_TURBO_GUID";
    public const string PARENT_GUID_KEY = "PARENT_GUID";
    public const string CV_OBJECTGUID_KEY = "CV_OBJECT_GUID";
    public const string SIZE_KEY = "SIZEINKB";
    public const string DATA_TYPE_KEY = "DATA_TYPE";
    public const string MODIFIED_TIME_KEY = "MODIFIEDTIME";
    public const string BACKUP_TIME_KEY = "BACKUPTIME";
    public const string CI_STATUS_KEY = "CI_STATUS";
    public const string DATE_DELETED_KEY = "DATE_DELETED";
    public const string CISTATE_KEY = "CISTATE";

    // End User Download Readme Content Search Setting for SearchLogic QL
    public static string DOWNLOAD_CENTER_PACKAGE_README_SEARCH_SETTING = "DisableDownloadCenterReadmeContentSearch";

    /// <summary>
    /// Version number as a static readonly int, read at run time rather than compiled into callers.
    /// </summary>
    public static readonly int GALAXY_STUB_CURR_VERSION = 1;
}
