namespace DM2WebDB
{
    /// <summary>
    /// Holds no members.
    /// </summary>
    public class dmDownload
    {
        /// <summary>
        /// Records the outcome of the export download downloadId: its archive, size in KB and success.
        /// </summary>
        public void UpdateDownload(string downloadId, string zipFilePath, long fileSizeInKb, bool success)
        {
            throw new System.NotImplementedException();
        }
    }
}
