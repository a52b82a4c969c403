namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Application type ids used as recall types of a preview.
    /// </summary>
    public static class APPTYPECONSTANTS
    {
        public const int CV_APPTYPE_FILE_SYSTEM = 33;
        public const int CV_APPTYPE_EXCHANGE_MAILBOX = 56;
        public const int CV_APPTYPE_SHAREPOINT = 78;
        public const int CV_APPTYPE_CLOUD_APPS = 134;
    }
}
