namespace DM2WebDB
{
    /// <summary>
    /// Holds no members.
    /// </summary>
    public class dmSyncUploadInfo
    {
    }
}
