using System;
using System.IO;

namespace DM2WebLib.Utils
{
    public static class EdgeIndexUtil
    {
        private const string EDGE_OPERATION_MONITOR_FOLDER = "EdgeOperationMonitor";

        /// <summary>
        /// Creates the folder for the edge operation monitor logs under the temp folder. Never
        /// throws: a failure is only logged.
        /// </summary>
        public static void EnsureEdgeOperationMonitorLogPath()
        {
            try
            {
                Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), EDGE_OPERATION_MONITOR_FOLDER));
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("EdgeIndexUtil:EnsureEdgeOperationMonitorLogPath", ex);
            }
        }
    }
}
