using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.common
{
    /// <summary>
    /// Index server clouds (analytics engines) and their nodes.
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

        public static int GetCloudIdByIndexServerClientId(int indexServerClientId)
        {
            throw new NotImplementedException();
        }

        public static List<CIServer> GetServers(int cloudId)
        {
            throw new NotImplementedException();
        }

        public static bool IsValidCloud(int cloudId)
        {
            throw new NotImplementedException();
        }

        public static bool IsCloudMode(int cloudId)
        {
            throw new NotImplementedException();
        }

        public static void RefreshEngineInfo(EAnalyticsRemoveCaller caller, string reason)
        {
            throw new NotImplementedException();
        }
    }
}
