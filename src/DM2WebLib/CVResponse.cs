/*
 * Named int error codes numbered from 3100 to 3118, one apart, in declaration order. Because they
 * are const, callers compile the number in, so renumbering one changes meaning for code built
 * against the old value.
 */
namespace DM2WebLib
{
    /// <summary>
    /// Error codes reported by the operations, apart from the literal codes the code writes
    /// (1001, 3001, 3022, 158xx ...).
    /// </summary>
    public static class CVResponse
    {
        /// <summary>
        /// None of the block 3100–3118 coincides with the literal codes 1001, 3001, 3022 or 158xx.
        /// </summary>
        public const int UnknownError = 3100;
        public const int BadParameters = 3101;
        public const int MutexSubclientTimeout = 3102;
        public const int ERRCODE_INVALID_TOKEN = 3103;
        public const int SearchPreperationFailed = 3104;
        public const int SearchTimeoutError = 3105;
        public const int SOLR_ERROR = 3106;
        public const int InvalidGalaxySecurity = 3107;
        public const int IndexCriteriaNotInitialized = 3108;
        public const int NoStreamResultsId = 3109;
        public const int EmptyPageError = 3110;
        public const int CentralIndexErrorIndexServerNoRecords = 3111;
        public const int ImportIndexOpDestSubclientNotFound = 3112;
        public const int ImportIndexOpInvalidDestServer = 3113;
        public const int SearchAndUpdateBeginError = 3114;
        public const int SearchAndUpdateError = 3115;
        public const int CI_ERROR_ITEM_ALREADY_EXISTS = 3116;
        public const int CI_ERROR_INVALID_ITEM_PATH = 3117;
        public const int CI_ERROR_COLLIDING_ITEMS_ON_PATH = 3118;
    }
}
