namespace DM2WebDB
{
    /// <summary>
    /// Message ids of the DB handler calls made through the indexing gateway (see DbHelper.DbMessageId).
    /// </summary>
    public static class WMethod
    {
        public const int DM_GetDatasourceProperty = (int)DbHelper.DbMessageId.DataSourceProperty;
        public const int DM_GetCoresInfo = (int)DbHelper.DbMessageId.CoresInfo;
        public const int DM_UpdateIndexScalingResult = (int)DbHelper.DbMessageId.IndexScalingJobResult;
        public const int DM_UpdateDownload = (int)DbHelper.DbMessageId.DownloadStatus;
    }

    /// <summary>
    /// Message ids of the stored procedures reached through ExecuteDBHandler (see DbHelper.DbMessageId).
    /// </summary>
    public static class PROCEDURE
    {
        public const int GET_LAST_ACTIVE_PREVIEW_PATH = (int)DbHelper.DbMessageId.LastActivePreviewPath;
        public const int GET_MAILBOXES_BY_PREVIEW_STATUS = (int)DbHelper.DbMessageId.MailboxesByPreviewStatus;
    }
}
