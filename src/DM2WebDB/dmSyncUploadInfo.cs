namespace DM2WebDB
{
    /// <summary>
    /// The web server's sync-upload cache: files uploaded to the web server and kept on its disk
    /// until their backup completes. This service keeps no such cache, so it holds no path: no file
    /// is a cache file with a complete backup, and there is no cache entry to delete or to flag.
    /// </summary>
    public class dmSyncUploadInfo
    {
        public bool IsBackupComplete(string localPath) { return false; }
        public bool DeleteCacheIfBackupComplete(string localPath) { return false; }
        public bool UpdateFlagForFilePath(string localPath, uint flag) { return false; }
    }
}
