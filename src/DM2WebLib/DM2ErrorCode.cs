namespace DM2WebLib
{
    /// <summary>
    /// Log levels and the no-error code, compared with and passed as ints.
    /// </summary>
    public static class DM2ErrorCode
    {
        public const int DM2ErrorCode_NoError = 0;
        public const int MSG_LEVEL_DEBUG1 = 1;
        public const int MSG_LEVEL_DEBUG3 = 3;
        public const int MSG_LEVEL_DEBUG5 = 5;
        public const int MSG_LEVEL_LOG10 = 10;
    }
}
