namespace DM2WebDB
{
    /// <summary>
    /// Holds no members.
    /// </summary>
    public class dmSyncUploadInfo
    {
        public bool IsBackupComplete(string localPath) { throw new System.NotImplementedException(); }
        public bool DeleteCacheIfBackupComplete(string localPath) { throw new System.NotImplementedException(); }
        public bool UpdateFlagForFilePath(string localPath, uint flag) { throw new System.NotImplementedException(); }
    }
}
