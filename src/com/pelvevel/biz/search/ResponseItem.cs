namespace com.pelvevel.biz.search
{
    /// <summary>
    /// The caller's processing info of a requested path (the key it is kept under), echoed back in
    /// the response item.
    /// </summary>
    public class ResponseItem
    {
        public ResponseItem(string path, object processingInfo)
        {
            ProcessingInfo = processingInfo;
        }

        public object ProcessingInfo { get; private set; }
    }
}
