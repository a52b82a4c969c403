namespace IndexingMsg
{
    /// <summary>
    /// Log levels as int constants (a line is written when its level is at or below the configured one).
    /// </summary>
    public static class LogLevel
    {
        public const int LOG_ERR = 0;
        public const int BRIEF = 1;
        public const int Level1 = 1;
        public const int Level3 = 3;
        public const int DETAIL = 5;
        public const int VERBOSE = 10;
        public const int DEBUG_LEVEL_10 = 10;
    }
}
