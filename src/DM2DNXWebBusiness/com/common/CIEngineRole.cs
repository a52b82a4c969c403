using System;

namespace DM2DNXWebBusiness.com.common
{
    public class CIEngineRole
    {
        /// <summary>
        /// These are public static fields rather than const, so any code can reassign them.
        /// </summary>
        public static string None = String.Empty;
        public static string EdgeRole = "Edge";
        public static string ExchangeRole = "Exchange";
        public static string NFSRole = "NFS Index";
        public static string FSRole = "FileSystem Index";
    }
}
