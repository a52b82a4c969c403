/*
 * Fetches Exchange retention tag information for a container from the gateway and decodes the XML
 * reply into a NameValueMaps. An empty reply and any exception both yield null, and the exception
 * is logged under the method's reflected class and name.
 */
using System;
using System.Reflection;
using com.pelvevel.biz.legacy;

namespace DM2WebDB
{
    public class dmTagging
    {
        private const string GET_EXCHANGE_RETENTION_TAG_INFO = "dblayer/GetExchangeRetentionTagsInfo?containerId={0}";

        public AppMsg.NameValueMaps getExchangeRetentionTagsInfo(String containerId)
        {
            // Built through reflection, this gives dmTagging::getExchangeRetentionTagsInfo as the
            // logging label.
            string callingFunctionName = MethodBase.GetCurrentMethod().DeclaringType.Name + "::" + MethodBase.GetCurrentMethod().Name;

            AppMsg.NameValueMaps response = null;
            try
            {
                // containerId is placed into the query string exactly as given.
                string responseString = CVCoreHttpClient.CvHttpClient.Get(string.Format(GET_EXCHANGE_RETENTION_TAG_INFO, containerId), true);
                if (!string.IsNullOrEmpty(responseString))
                {
                    response = new AppMsg.NameValueMaps();
                    XmlManagedMsg.XMLDecoder.ReadXml(responseString, response);
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(callingFunctionName, e);
            }

            return response;
        }
    }
}
