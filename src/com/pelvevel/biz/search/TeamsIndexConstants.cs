namespace com.pelvevel.biz.search
{
    public static class TeamsIndexConstants
    {
        /// <summary>
        /// Log level of each Teams severity (cast to int by TeamsIndexLogger).
        /// </summary>
        public enum TeamsIndexLogLevels
        {
            LogError = 1,
            LogInfo = 3,
            LogDebug = 5
        }
    }
}
