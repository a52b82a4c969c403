namespace com.pelvevel.biz.common.utils
{
    public static class EncodeWrapper
    {
        /// <summary>
        /// XML text of obj on one line, for logs and requests; empty for null.
        /// </summary>
        public static string ToEncodedXml(object obj)
        {
            return XmlManagedMsg.XMLEncoder.encode(obj);
        }
    }
}
