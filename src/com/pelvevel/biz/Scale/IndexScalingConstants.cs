/*
 * Holds the two commit-point request kinds and two relative admin backup API paths.
 */
namespace com.pelvevel.biz.Scale
{
    public static class IndexScalingConstants
    {
        /// <summary>
        /// ToString on a member gives its lower-case name as spelled.
        /// </summary>
        public enum CommitRequestType
        {
            get_commit_point,
            release_commit_point,
        }

        public const string ADMIN_BACKUP_START_CREATE_COMMIT = "api/admin/backup/startcommit";
        public const string ADMIN_BACKUP_COMPLETE = "api/admin/backup/complete";
    }
}
