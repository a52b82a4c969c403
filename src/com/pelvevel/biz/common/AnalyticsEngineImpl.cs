using System;
using System.Collections.Generic;
using System.Linq;
using com.pelvevel.biz.dataService;
using DM2ContentIndexingMsg;
using DM2WebLib.DM2Cache;

namespace com.pelvevel.biz.common
{
    /// <summary>
    /// Index server clouds (analytics engines) and their nodes, from the web server's index server list
    /// (IndexingGateway/GetAllCIServers through CIServerImpl, cached until RefreshEngineInfo).
    /// </summary>
    public class AnalyticsEngineImpl
    {
        /// <summary>
        /// Who asks for the engine information to be dropped and read again.
        /// </summary>
        public enum EAnalyticsRemoveCaller
        {
            REVIEWSET
        }

        /// <summary>
        /// The cloud of the index server client's nodes, or 0 when no node belongs to that client.
        /// </summary>
        public static int GetCloudIdByIndexServerClientId(int indexServerClientId)
        {
            CIServer server = CIServerImpl.GetAllCIServers()?.FirstOrDefault(s => s.indexServerClientId == indexServerClientId);
            return server?.cloudID ?? 0;
        }

        /// <summary>
        /// The nodes of the cloud; null when the server list could not be read.
        /// </summary>
        public static List<CIServer> GetServers(int cloudId)
        {
            return CIServerImpl.getCIServersByCloudId(cloudId);
        }

        /// <summary>
        /// True when the cloud has index server nodes.
        /// </summary>
        public static bool IsValidCloud(int cloudId)
        {
            return GetServers(cloudId)?.Count > 0;
        }

        /// <summary>
        /// True when the cloud's nodes form one named index cloud (internalCloudName), false for nodes
        /// that each hold their own cores.
        /// </summary>
        public static bool IsCloudMode(int cloudId)
        {
            return GetServers(cloudId)?.Any(s => !string.IsNullOrEmpty(s.internalCloudName)) == true;
        }

        /// <summary>
        /// Drops the cached server list so that the next lookup reads it again from the web server.
        /// </summary>
        public static void RefreshEngineInfo(EAnalyticsRemoveCaller caller, string reason)
        {
            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("AnalyticsEngineImpl:RefreshEngineInfo", 3, "Refreshing engine information for [{0}]: {1}", caller, reason);
            CacheImpl.Remove("GET_ALL_CI_SERVERS", CacheImpl.CacheEntity.CIServers);
        }
    }
}
