namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public static class CvComReg
    {
        public static class Msg
        {
            /// <summary>
            /// Error numbers stored in the ERRNO field of an item.
            /// </summary>
            public enum Error
            {
                IGNORE_CONTENTINDEX_ERROR = 2
            }
        }
    }
}
