/*
 * Forwards logging setup and logger lookup to LogUtil, and exposes flags that compare the current
 * log level with fixed thresholds.
 */
namespace com.pelvevel.biz.legacy
{
    public static class GlobalInitializer
    {
        public static DM2WebLib.EvDebugDM2Wrapper getLogger()
        {
            return DM2WebLib.Utils.LogUtil.getLogger();
        }

        public static bool IsVerbose
        {
            get
            {
                // The level is fetched again on each read rather than stored here, as in the two
                // flags below.
                return (getLogger().GetLogLevel() >= DM2WebLib.DM2ErrorCode.MSG_LEVEL_DEBUG5) ? true : false;
            }
        }

        public static bool IsLOG_10
        {
            get
            {
                return (getLogger().GetLogLevel() >= DM2WebLib.DM2ErrorCode.MSG_LEVEL_LOG10) ? true : false;
            }
        }

        public static bool IsLOG_WCF_DIAGNOSTIC
        {
            get
            {
                return (getLogger().GetLogLevel() >= 20) ? true : false;
            }
        }

        public static DM2WebLib.EvDebugDM2Wrapper getLogger(string appName)
        {
            return DM2WebLib.Utils.LogUtil.getLogger(appName);
        }
        /// <summary>
        /// Passes all three arguments to LogUtil.Initialize unchanged.
        /// </summary>
        public static void Initialize(string appName, string instanceName, bool isDefaultAppName)
        {
            DM2WebLib.Utils.LogUtil.Initialize(appName, instanceName, isDefaultAppName);
        }
    }
}
