/*
 * Holds shared string constants: request header and session key names, and cache key templates
 * whose composite-format placeholders are filled with ids to make one cache entry per subclient,
 * user, cloud, plan or similar.
 */
namespace DM2DNXWebBusiness.com.common
{
    public class SessionConsts
    {
        public const string HEADER_COOKIE2 = "Cookie2";
        public const string IS_SESSION_VALID = "isSessionValid";

        public const string HEADER_AUTH_TOKEN = "Authtoken";
    }

    /// <summary>
    /// Cache key templates; each {0} or {1} placeholder is replaced by an id, so one template
    /// yields a separate key for every id.
    /// </summary>
    public class DNXCacheConst
    {
        public const string GET_INDEXING_CLIENT_TYPE_SUBCLIENT = "GET_INDEXING_CLIENT_TYPE_SUBCLIENT_{0}"; //p1:subclient_id
        public const string GET_DELIMITER_SUBCLIENT = "GET_DELIMITER_SUBCLIENT_{0}"; //p1:subclient_id

        public const string GET_VM_DETAILS_SUBCLIENT = "GET_VM_DETAILS_SUBCLIENT_{0}"; //p1:subclient_id
        public const string GET_BULK_DELETE_THREASHOLD_SUBCLIENT = "GET_BULK_DELETE_THREASHOLD_SUBCLIENT_{0}"; //p1:subclient_id

        public const string GET_EDGE_SUBCLIENT = "GET_EDGE_SUBCLIENT_{0}"; //p1:subclient_id
        public const string GET_CASE_SENSITIVITY_SUBCLIENT = "GET_CASE_SENSITIVITY_SUBCLIENT_{0}"; //p1:subclient_id
        public const string GET_ENABLE_PERMISSION_SUBCLIENT = "GET_ENABLE_PERMISSION_SUBCLIENT_{0}"; //p1:subclient_id

        /// <summary>
        /// Has no placeholder, so it names a single cache entry shared by all callers.
        /// </summary>
        public const string GET_PUBLIC_SHARING_USERID = "GET_PUBLIC_SHARING_USERID";
        public const string GET_GROUP_IDS_OF_USER = "GET_GROUP_IDS_OF_USER_{0}";
        public const string GET_LOGIN_USER_INFO = "GET_LOGIN_USER_INFO_{0}";

        public const string GET_DATASOURCE_BY_SUBCLIENT = "GET_DATASOURCE_BY_SUBCLIENT_{0}";

        public const string GET_ALL_CI_SERVERS = "GET_ALL_CI_SERVERS";
        public const string GET_SUBCLIENT_DETAILS = "GET_SUBCLIENT_DETAILS_{0}";

        public const string GET_ANALYTICS_ENGINES_INFO = "GET_ANALYTICS_ENGINES_INFO_{0}"; //p1:cloudid
        public const string GET_ANALYTICS_ROLES_INFO = "GET_ANALYTICS_ROLES_INFO";

        public const string GET_CLIENT_DETAILS = "GET_CLIENT_DETAILS_{0}";
        public const string GET_GLOBAL_PARAM = "GET_GLOBAL_PARAM_{0}";

        public const string GET_SMTP_GUID_MAPPING = "GET_SMTP_GUID_MAPPING_{0}"; //p1:subclientId
        /// <summary>
        /// Takes two values; formatting with 5 and 9 gives
        /// "GET_BKPJOB_STARTTIME_FOR_SUBCLIENT_5_9".
        /// </summary>
        public const string GET_BKPJOB_STARTTIME_FOR_SUBCLIENT = "GET_BKPJOB_STARTTIME_FOR_SUBCLIENT_{0}_{1}";
        /// <summary>
        /// No underscore comes before the placeholder, so cloud id 3 gives
        /// "GET_LANGUAGE_FOR_CLOUD_ID3".
        /// </summary>
        public const string GET_LANGUAGE_FOR_CLOUD_ID = "GET_LANGUAGE_FOR_CLOUD_ID{0}";

        public const string GET_PLAN_BASED_EE_INFO = "GET_PLAN_BASED_EE_INFO_{0}";

        public const string GET_PLAN_BASED_EXACT_SEARCH_INFO = "GET_PLAN_BASED_EXACT_SEARCH_INFO_{0}_{1}";
        /// <summary>
        /// The key text reads DC_POLICY even though the constant name has DCPOLICY, so format keys
        /// through the constant rather than retyping the text.
        /// </summary>
        public const string GET_DC_PLAN_FROM_DCPOLICY = "GET_DC_PLAN_FROM_DC_POLICY_{0}"; //P1: Dc policy
    }
}
