/*
 * Tells, for an application type id, whether it belongs to the email, Lotus Notes, cloud,
 * SharePoint or file system family. Each test compares the id with fixed type constants, and the
 * email test also counts the Lotus Notes type.
 */
namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Groups application type ids into agent families. 0 (unknown) belongs to none.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// dataType is not read, so the answer depends on appTypeId alone.
        /// </summary>
        public static bool isEmailTypeIDA(int appTypeId, int dataType)
        {
            return appTypeId == global::Constants.Email_AppType
                || appTypeId == APPTYPECONSTANTS.CV_APPTYPE_EXCHANGE_MAILBOX
                || isLotusNotesTypeIDA(appTypeId);
        }

        public static bool isLotusNotesTypeIDA(int appTypeId)
        {
            return appTypeId == global::Constants.APPTYPE_NOTES_DOC_DATA_MIGRATOR;
        }

        public static bool isCloudTypeIDA(int appTypeId)
        {
            return appTypeId == APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS;
        }

        public static bool isSharePointTypeIDA(int appTypeId)
        {
            return appTypeId == APPTYPECONSTANTS.CV_APPTYPE_SHAREPOINT;
        }

        public static bool isFileSystemTypeIDA(int appTypeId)
        {
            // Two ids count as file system: the generic file system type and the FSiDA type.
            return appTypeId == APPTYPECONSTANTS.CV_APPTYPE_FILE_SYSTEM || appTypeId == global::Constants.FSiDA_AppType;
        }
    }
}
