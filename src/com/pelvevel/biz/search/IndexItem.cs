namespace com.pelvevel.biz.search
{
    /// <summary>
    /// One central index document as the item operations see it: its parent, its data type
    /// (DataType FILE/FOLDER as int) and, once found or created, its CONTENTID.
    /// </summary>
    public class IndexItem
    {
        public IndexItem(string parentGuid, int dataType, bool isDeleted, bool isHidden, AppMsg.NameValueMaps properties)
        {
            ParentGuid = parentGuid;
            DataType = dataType;
            IsDeleted = isDeleted;
            IsHidden = isHidden;
            Properties = properties;
        }

        public string DocumentID { get; set; }
        public string ParentGuid { get; set; }
        public int DataType { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsHidden { get; set; }
        public AppMsg.NameValueMaps Properties { get; set; }
    }
}
