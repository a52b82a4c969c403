namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Limits shared by the central index operations of this server.
    /// </summary>
    public static class ServerConstants
    {
        /// <summary>
        /// Longest wait, in milliseconds (30 minutes), for the per-subclient operation lock.
        /// </summary>
        public const int MutextTimeOut = 1800000;
    }
}
