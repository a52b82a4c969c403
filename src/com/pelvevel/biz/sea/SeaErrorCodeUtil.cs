namespace com.pelvevel.biz.sea
{
    public static class SeaErrorCodeUtil
    {
        /// <summary>
        /// A positive code in the reply is an error and replaces the current code; zero or less
        /// means success and keeps the current one.
        /// </summary>
        public static int GetErrorCode(int replyCode, int currentCode)
        {
            return replyCode > 0 ? replyCode : currentCode;
        }
    }
}
