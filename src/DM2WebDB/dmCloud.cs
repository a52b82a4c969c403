/*
 * Wraps indexing-gateway calls that fetch analytics plan settings, analytics engine and role
 * details, subclient operation types and index server stats. The cached lookups share one pattern:
 * they build a cache key from the arguments and read DM2Cache under ANALYSISPLANINFO. Only on a
 * miss or an unusable cached value do they call the gateway, parse the reply, and cache it if
 * parsing succeeds. A failed parse is logged but not cached, so the next call asks the gateway
 * again. GetAnalyticsEngineFlatNodeInfos, SyncIndexServerStats and
 * GetDataSourceDetailsBySubclientId skip the cache and send a request on every call.
 */
using System;
using System.Collections.Generic;
using DM2WebLib;
using DM2Cache = DM2WebLib.DM2Cache;
using com.pelvevel.biz.legacy;

namespace DM2WebDB
{
    public class dmCloud
    {
        private const string GET_ANALYTICS_ENGINES_INFO = "IndexingGateway/GetAnalyticsEnginesInfo?status={0}";
        private const string GET_ANALYTICS_ROLES_INFO = "IndexingGateway/GetAnalyticsRolesInfo";        
        private const string GET_PLAN_BASED_EE_INFO = "IndexingGateway/GetPlanBasedEntityExtraction?planId={0}";
        private const string GET_PLAN_BASED_EXACT_SEARCH_INFO = "IndexingGateway/GetPlanBasedEnableExactSearch?planId={0}&subclientId={1}";
        private const string GET_DC_PLAN_FROM_ATTRIBUTE = "IndexingGateway/GetDcPlanFromDCPolicy?DCpolicyID={0}";
        /// <summary>
        /// The placeholders are the subclient id, then the operation type; the only caller here
        /// fills them with 0 and 3.
        /// </summary>
        private const string GET_OPERATION_TYPE_FOR_SUBCLIENT = "IndexingGateway/SubClient/{0}/OperationType/{1}";
        public enum EAppGetDataDataClassificationPlanDetails { PlanId, Type, SubType, Pclass, Description, DcPolicyId, AnalyticsEngineClientId, AnalyticsEngineClientName, ContentAnalyzerCloudId, ContentAnalyzerCloudName };

        /// <summary>
        /// Gets the value of Analysis Plan Entity Extraction based on Plan Id.
        /// </summary>
        /// <param name="dcPlanId">The dc plan id.</param>
        /// <returns></returns>
        public int GetDataDataClassificationPlanEntityExtractionPolicy(int dcPlanId)
        {
            int retVal = 0;
            GlobalInitializer.getLogger().DebugLvl("dmClient::GetDataDataClassificationPlanEntityExtractionPolicy", 3, String.Format("Request to get data classification plan details with plan ID [{0}]", dcPlanId));

            //Use cache here
            string cacheKey = String.Format("GET_PLAN_BASED_EE_INFO_{0}", dcPlanId);
            object cacheObj = DM2Cache.CacheImpl.Get(cacheKey, DM2Cache.CacheImpl.CacheEntity.ANALYSISPLANINFO);
            // A cached value is re-parsed from its string form. If that parse fails, TryParse
            // leaves retVal at 0 and the gateway is queried again; for example, a cached 1 returns
            // 1 with no request.
            if (cacheObj == null || !int.TryParse(cacheObj.ToString(), out retVal))
            {
                string reponse = CVCoreHttpClient.CvHttpClient.Get(string.Format(GET_PLAN_BASED_EE_INFO, dcPlanId), true);
                // If the reply is empty or not an integer, retVal ends as 0 and nothing is cached,
                // so a later call retries.
                if (!string.IsNullOrEmpty(reponse) && int.TryParse(reponse, out retVal))
                {
                    DM2Cache.CacheImpl.Add(cacheKey, retVal, DM2Cache.CacheImpl.CacheEntity.ANALYSISPLANINFO);
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("dmClient::GetDataDataClassificationPlanEntityExtractionPolicy", 3, "Failed to get the policy ID from the results [" + reponse + "]");
                }
            }
            return retVal;
        }


        public int getDcPlanIdFromDCPolicy(string DCpolicyID)
        {
            int dcPlanId = 0;
            GlobalInitializer.getLogger().DebugLvl("dmClient::getDcPlanIdFromAttribute", 3, String.Format("Request to get DC Plan from DC Policy = [{0}]", DCpolicyID));
            string cacheKey = String.Format("GET_DC_PLAN_FROM_DC_POLICY_{0}", DCpolicyID);
            object cacheObj = DM2Cache.CacheImpl.Get(cacheKey, DM2Cache.CacheImpl.CacheEntity.ANALYSISPLANINFO);
            // Here a cached 0 counts as a miss, because the assignment inside the condition sets
            // dcPlanId and a zero sends control to the gateway. Convert.ToInt32 throws if the
            // cached object cannot be converted, and nothing in this method catches that.
            if (cacheObj == null || ((dcPlanId = Convert.ToInt32(cacheObj)) == 0))
            {
                string reponse = CVCoreHttpClient.CvHttpClient.Get(string.Format(GET_DC_PLAN_FROM_ATTRIBUTE, DCpolicyID), true);
                // A reply of "0" parses and is cached, but the check above still treats it as a
                // miss, so every later call for that policy asks the gateway again.
                if (!string.IsNullOrEmpty(reponse) && int.TryParse(reponse, out dcPlanId))
                {
                    DM2Cache.CacheImpl.Add(cacheKey, dcPlanId, DM2Cache.CacheImpl.CacheEntity.ANALYSISPLANINFO);
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("dmClient::getDcPlanIdFromAttribute", 3, "Failed to get the dc plan ID from the results [" + reponse + "]");
                }
            }
            return dcPlanId;
        }

        /// <summary>
        /// Gets the exact search flag from DC plan id.
        /// If 1 then exact search is enabled for the plan and if 0 exact search is disabled.
        /// If there is some error then -1 is returned.
        /// </summary>
        /// <param name="dcPlanId">The dc plan id.</param>
        /// <returns></returns>
        public int GetExactSearchFlagFromDCPlanId(int dcPlanId, int subclientId)
        {
            int retVal = -1;

            try
            {
                GlobalInitializer.getLogger().DebugLvl("dmClient::GetExactSearchFlagFromDCPlanId", 3, String.Format("Request to get exact search flag from plan ID [{0}]", dcPlanId));



                //Use cache here
                string cacheKey = String.Format("GET_PLAN_BASED_EXACT_SEARCH_INFO_{0}_{1}", dcPlanId, subclientId);
                // Both ids are part of the key, so plan 7 with subclient 12 gives
                // GET_PLAN_BASED_EXACT_SEARCH_INFO_7_12, and each plan and subclient pair is
                // cached separately.
                object cacheObj = DM2Cache.CacheImpl.Get(cacheKey, DM2Cache.CacheImpl.CacheEntity.ANALYSISPLANINFO);

                // A failed TryParse writes 0 into retVal, so a reply that is not a number sets -1
                // back.
                if (cacheObj == null || !int.TryParse(cacheObj.ToString(), out retVal))
                {
                    string reponse = CVCoreHttpClient.CvHttpClient.Get(string.Format(GET_PLAN_BASED_EXACT_SEARCH_INFO, dcPlanId, subclientId), true);
                    if (!string.IsNullOrEmpty(reponse) && int.TryParse(reponse, out retVal))
                    {
                        DM2Cache.CacheImpl.Add(cacheKey, retVal, DM2Cache.CacheImpl.CacheEntity.ANALYSISPLANINFO);
                    }
                    else
                    {
                        retVal = -1;
                        GlobalInitializer.getLogger().DebugLvl("dmClient::GetExactSearchFlagFromDCPlanId", 3, "Failed to get the policy ID from the results [" + reponse + "]");
                    }
                }
            }
            catch (System.Exception e)
            {
                // retVal keeps whatever value it held when the exception was thrown.
                GlobalInitializer.getLogger().logException("dmClient::GetExactSearchFlagFromDCPlanId", e);
            }

            return retVal;
        }

        /// <summary>
        /// Gets the analytics engine nodes info.
        /// </summary>
        /// <param name="status"> 0 if all the nodes are required else the status of the nodes that are required </param> 
        /// <returns> List of nodes with given status </returns>
        public DM2ContentIndexingMsg.AnalyticsNodesInfo GetAnalyticsEngineFlatNodeInfos(int status)
        {
            DM2ContentIndexingMsg.AnalyticsNodesInfo analyticsNodesInfo = null;
            GlobalInitializer.getLogger().DebugLvl("dmClient::GetAnalyticsEngineFlatNodeInfos", 3, String.Format("Request to get analytics engine info with status [{0}]", status));
            // This call is not cached, so each call queries the gateway with the given status; an
            // empty reply returns null.
            string response = CVCoreHttpClient.CvHttpClient.Get(string.Format(GET_ANALYTICS_ENGINES_INFO, status), true);
            if (!string.IsNullOrEmpty(response))
            {
                // The decoder's return value is assigned here, because the target passed in is
                // still null.
                analyticsNodesInfo = XmlManagedMsg.XMLDecoder.ReadXml(response, analyticsNodesInfo);
            }
            return analyticsNodesInfo;
        }

        public DM2ContentIndexingMsg.AnalyticsRolesInfo GetRoleMasterInfo()
        {
            DM2ContentIndexingMsg.AnalyticsRolesInfo rolesInfo = null;
            string cacheKey = "GET_ANALYTICS_ROLES_INFO";
            object cacheObj = DM2Cache.CacheImpl.Get(cacheKey, DM2Cache.CacheImpl.CacheEntity.ANALYSISPLANINFO);
            // The as-cast also treats a cached object of some other type as a miss, which leads to
            // a refetch.
            if (cacheObj == null || (rolesInfo = (cacheObj as DM2ContentIndexingMsg.AnalyticsRolesInfo)) == null) //Check if required object found in cache else fetch it
            {
                GlobalInitializer.getLogger().DebugLvl("dmClient::GetRoleMasterInfo", 3, "Request to get analytics roles info ");

                string response = CVCoreHttpClient.CvHttpClient.Get(GET_ANALYTICS_ROLES_INFO, true);
                if (!string.IsNullOrEmpty(response))
                {
                    rolesInfo = XmlManagedMsg.XMLDecoder.ReadXml(response, rolesInfo);
                    // Only a decoded, non-null object is cached, so an undecodable reply leads to
                    // a fresh request on the next call.
                    if (rolesInfo != null)
                    {
                        GlobalInitializer.getLogger().DebugLvl("dmClient::GetRoleMasterInfo", 4, "Adding to cache: {0}", response);
                        DM2Cache.CacheImpl.Add(cacheKey, rolesInfo, DM2Cache.CacheImpl.CacheEntity.ANALYSISPLANINFO);
                    }
                }
            }
            return rolesInfo;
        }

        public DM2ContentIndexingMsg.Error SyncIndexServerStats(int indexServerClientId)
        {
            // Starts as an empty Error and is returned unchanged when indexServerClientId is 0 or
            // negative, in which case no request is made.
            DM2ContentIndexingMsg.Error retVal = new DM2ContentIndexingMsg.Error();

            try
            {
                if (indexServerClientId > 0)
                {
                    // The body is empty; the server to sync is named only by the client id in the
                    // path.
                    string response = CVCoreHttpClient.CvHttpClient.Post(string.Format("dcube/SyncIndexServerStats/{0}", indexServerClientId), string.Empty, true);
                    XmlManagedMsg.XMLDecoder.ReadXml(response, retVal);
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("dmCloud:SyncIndexServerStats", e);
                // Any failure in the post or the decode replaces the result with error code 15810
                // and a fixed message.
                retVal.errorCode = 15810;
                retVal.errLogMessage = "Failed to sync stats of the index server";
            }
            return retVal;
        }

        /// <summary>
        /// Gets the Operation Type Details of a subclient
        /// </summary>
        /// <returns>DataSourceDetailsInfoList Details operation type of a subclient</returns>
        public DM2ContentIndexingMsg.DataSourceDetailsInfoList GetDataSourceDetailsBySubclientId()
        {
            DM2ContentIndexingMsg.DataSourceDetailsInfoList dataSourceDetails = null;
            // The subclient id 0 and operation type 3 are fixed values, so every call sends the
            // same request; the reply is decoded into a new list, and null is returned when the
            // reply is empty.
            string response = CVCoreHttpClient.CvHttpClient.Get(string.Format(GET_OPERATION_TYPE_FOR_SUBCLIENT, 0, 3), true);
            if (!string.IsNullOrEmpty(response))
            {
                dataSourceDetails = new DM2ContentIndexingMsg.DataSourceDetailsInfoList();
                XmlManagedMsg.XMLDecoder.ReadXml(response, dataSourceDetails);
            }
            return dataSourceDetails;
        }
    }
}
