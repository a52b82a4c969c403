namespace com.pelvevel.biz.sea
{
    /// <summary>
    /// Member names are sent and read as they are (request parameter values and JSON keys of the
    /// index server's replies), so they must not be renamed.
    /// </summary>
    public static class SeaConstants
    {
        public enum RequestType
        {
            CREATECORE,
            DELETECORE
        }

        public enum SchemaConsts
        {
            errorObj,
            errorCode,
            errorMessage
        }

        public enum SEARESTRespConsts
        {
            errorCode,
            errorMsg,
            response
        }
    }
}
