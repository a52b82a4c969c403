/*
 * Sends stored-procedure and database-handler requests to the indexing gateway over HTTP, with the
 * message id carried in the URL query string. The object overload of ExecuteAppMgrSP encodes its
 * request to XML, passes it to the string overload, and decodes the reply into the caller's
 * response object. Both string-level calls log and swallow any exception from the post and return
 * an empty string, so their callers see a failure only as an empty reply. DbInOutParam holds the
 * name strings used for inputs and outputs, and DbMessageId holds the ids for the stored
 * procedures.
 */
using System;
using com.pelvevel.biz.legacy;

namespace DM2WebDB
{
    public class DbHelper
    {
        /// <summary>
        /// Formatted with the message id to build the relative path that is posted to CvHttpClient.
        /// </summary>
        private const string EXECUTE_APP_MGR_SP = "IndexingGateway/ExecuteAppMgrSP?messageId={0}";
        private const string EXECUTE_DB_HANDLER = "IndexingGateway/ExecuteDBHandler?messageId={0}";

        public static class DbInOutParam
        {
            public static readonly string SubclientId = "SubclientId";
            public static readonly string MailboxGuids = "MailboxGuids";
            public static readonly string PreviewPath = "previewPath";
            public static readonly string PreviewStatus = "PreviewStatus";
            /// <summary>
            /// Unlike its neighbours, this key is taken from the enum member's text rather than a
            /// literal, so renaming that member changes the key.
            /// </summary>
            public static readonly string UserGuid = DM2WebLib.EAPPEmailConfigPolicyAssoc.USER_GUID.ToString();
            public static readonly string SMTP = "SMTP";
            public static readonly string SMTPs = "SMTPs";
            public static readonly string DataSourceId = "DataSourceId";
            public static readonly string DataSourcePropertiesName = "DataSourcePropertiesName";
            public static readonly string DataSourcePropertyName = "DataSourcePropertyName";
            public static readonly string DataSourcePropertyValue = "DataSourcePropertyValue";
            public static readonly string CoreNames = "CoreNames";
            public static readonly string CoresInfo = "CoresInfo";
            public static readonly string CloudId = "CloudId";
            public static readonly string IndexScalingJobResult = "IndexScalingJobResult";
            public static readonly string IndexScalingJobUpdateOutput = "IndexScalingJobUpdateOutput";
        }

        /// <summary>
        /// Encoding and decoding sit outside any try block, so an error in either step reaches the
        /// caller, while a failed post only leaves the reply empty.
        /// </summary>
        public static void ExecuteAppMgrSP(int messageId, object reqXml, object respXml)
        {
            string callingFunction = "DbHelper:ExecuteAppMgrSP";

            string reqXmlString = XmlManagedMsg.XMLEncoder.encode(reqXml);
            GlobalInitializer.getLogger().DebugLvl(callingFunction, 4, "Input XMl " + reqXmlString);
            string respXmlString = ExecuteAppMgrSP(messageId, reqXmlString);
            // The decoded reply is written into respXml itself; the return value of ReadXml is
            // ignored here.
            XmlManagedMsg.XMLDecoder.ReadXml(respXmlString, respXml);
            GlobalInitializer.getLogger().DebugLvl(callingFunction, 4, "Output XMl " + respXmlString);
        }

        public static string ExecuteAppMgrSP(int messageId, string reqXml)
        {
            string callingFunction = "DbHelper:ExecuteAppMgrSP";
            string requestUrl = string.Format(EXECUTE_APP_MGR_SP, messageId);
            string response = "";
            try
            {
                response = CVCoreHttpClient.CvHttpClient.Post(requestUrl, reqXml, true);

            }
            catch (Exception e)
            {
                // After the exception is logged, response keeps the empty string set above, and
                // that empty string is what the caller receives.
                GlobalInitializer.getLogger().logException(callingFunction, e);
            }
            return response;
        }

        public static string ExecuteDBHandler(int messageId, AppMsg.NameValueMaps input)
        {
            string callingFunction = "DbHelper:ExecuteDBHandler";
            string requestUrl = string.Format(EXECUTE_DB_HANDLER, messageId);
            string response = "";
            try
            {
                //////// Prepare Input ////////

                string inputXml = XmlManagedMsg.XMLEncoder.encode(input);
                // Encoding sits inside the try block, so an encoding error is logged and returns
                // an empty string, just as a failed post does.
                response = CVCoreHttpClient.CvHttpClient.Post(requestUrl, inputXml, true);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(callingFunction, e);
            }
            return response;
        }

        /// <summary>
        /// Message IDs for SP calling
        /// </summary>
        public enum DbMessageId
        {
            LastActivePreviewPath = 1,
            MailboxesByPreviewStatus = 2,
            DataSourceProperty = 3,
            CoresInfo = 4,
            IndexScalingJobResult = 5,
            DownloadStatus = 6,
        }
    }
}
