/*
 * Gives Teams indexing code one shared logger on the TeamsIndexOps channel. Its static helpers
 * forward a function name and format arguments at the debug, info or error level from
 * TeamsIndexLogLevels.
 */
using System;

namespace com.pelvevel.biz.search
{
    public class TeamsIndexLogger
    {
        public static DM2WebLib.EvDebugDM2Wrapper Logger = DM2WebLib.Utils.LogUtil.getLogger("TeamsIndexOps");

        public static void debug(string function, string umessage, params Object[] argLis)
        {
            Logger.DebugLvl(function, (int)TeamsIndexConstants.TeamsIndexLogLevels.LogDebug, umessage, argLis);
        }

        public static void info(string function, string umessage, params Object[] argLis)
        {
            Logger.DebugLvl(function, (int)TeamsIndexConstants.TeamsIndexLogLevels.LogInfo, umessage, argLis);
        }

        public static void error(string function, string umessage, params Object[] argLis)
        {
            Logger.DebugLvl(function, (int)TeamsIndexConstants.TeamsIndexLogLevels.LogError, umessage, argLis);
        }

        /// <summary>
        /// Overload that logs an object rather than a format string, at error level.
        /// </summary>
        public static void error(string function, Object xmlObj)
        {
            Logger.DebugLvl(function, (int)TeamsIndexConstants.TeamsIndexLogLevels.LogError, xmlObj);
        }
    }
}
