using AppMsg;
using com.pelvevel.biz.legacy;

namespace DM2WebDB
{
    /// <summary>
    /// Export downloads as the web server records them.
    /// </summary>
    public class dmDownload
    {
        /// <summary>
        /// Records the outcome of the export download downloadId: its archive, size in KB and success
        /// (DB handler DM_UpdateDownload).
        /// </summary>
        public void UpdateDownload(string downloadId, string zipFilePath, long fileSizeInKb, bool success)
        {
            NameValueMaps input = new NameValueMaps();
            input.AddValue("DownloadId", downloadId);
            input.AddValue("ZipFilePath", zipFilePath);
            input.AddValue("FileSizeInKb", fileSizeInKb);
            input.AddValue("Success", success ? 1 : 0);
            string response = DbHelper.ExecuteDBHandler(WMethod.DM_UpdateDownload, input);
            GlobalInitializer.getLogger().DebugLvl("dmDownload:UpdateDownload", 4, "Download [{0}] updated: [{1}]", downloadId, response);
        }
    }
}
