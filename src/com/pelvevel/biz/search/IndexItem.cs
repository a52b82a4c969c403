namespace com.pelvevel.biz.search
{
    /// <summary>
    /// One central index document as the item operations see it: its parent, its data type
    /// (DataType FILE/FOLDER as int) and, once found or created, its CONTENTID.
    /// </summary>
    public class IndexItem
    {
        /// <summary>
        /// The deleted and hidden flags and the properties are not kept: no step reads them.
        /// </summary>
        public IndexItem(string parentGuid, int dataType, bool isDeleted, bool isHidden, AppMsg.NameValueMaps properties)
        {
            ParentGuid = parentGuid;
            DataType = dataType;
        }

        public string DocumentID { get; set; }
        public string ParentGuid { get; set; }
        public int DataType { get; set; }
    }
}
