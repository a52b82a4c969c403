/*
 * Field-name constants that content indexing uses as keys when it writes to the index; each value
 * is the literal field name.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    /// <summary>
    /// Index field names written by content indexing.
    /// </summary>
    public static class IndexingConstants
    {
        public const string CIStatus = "CISTATUS";
        /// <summary>
        /// This spelling differs from CIStatus, so the two constants name separate fields.
        /// </summary>
        public const string CIStatusBackup = "CI_STATUS";
        public const string ContentIndexingStatus = "ContentIndexingStatus";
        public const string DataSourceId = "data_source";
        public const string GeoLocationPreview = "DB_PRV_GEO_LOCATION";
    }
}
