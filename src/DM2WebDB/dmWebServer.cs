/*
 * Declares a share-folder lookup whose signature hands back path, cloud id, type and name through
 * ref parameters.
 */
namespace DM2WebDB
{
    public class dmWebServer
    {
        public void GetShareFolderInfo(int shareFolderId, ref string path, ref int cloudId, ref int type, ref string name)
        {
            throw new System.NotImplementedException();
        }
    }
}
