namespace com.pelvevel.biz.search
{
    /// <summary>
    /// A requested path and the caller's processing info, echoed back in the response item.
    /// </summary>
    public class ResponseItem
    {
        public ResponseItem(string path, object processingInfo)
        {
            Path = path;
            ProcessingInfo = processingInfo;
        }

        public string Path { get; private set; }
        public object ProcessingInfo { get; private set; }
    }
}
