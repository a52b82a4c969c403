using System;

namespace DM2DNXWebBusiness.com.common
{
    /// <summary>
    /// These are prefixes of index core names. None being empty means a name carries no prefix.
    /// </summary>
    public class CICorePrefix
    {
        public static string None = String.Empty;
        public static string Edge = "edge";
        public static string Version = "version";

        public static string Extent3DFS = "nfsindexextent";
        public static string Latest3DFS = "nfsindexlatest";
        public static string Version3DFS = "nfsindexversion";
        public static string LatestFS = "fsindex";
        public static string VersionFS = "fsindexversion";
    }
}
