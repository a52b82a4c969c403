namespace com.pelvevel.biz.search
{
    // Request to open a file from QFA
    public class RetrieveReq
    {
        public long ArchiveFileID { get; set; }
        public long ArchiveFileOffset { get; set; }
        public int AppType { get; set; }
        public int SubclientId { get; set; }
        public int CommcellNumber { get; set; }
        public string UserGuid { get; set; }
        public string DestinationPath { get; set; }
        public string FileName { get; set; }
    }

    // Response from the method specifiying the location of downloaded QFA file
    public class RetrieveResp
    {
        public string DownloadPath { get; set; }
    }
}
