/*
 * Holds the lowercase string prefixes that start index core names, one static field per index
 * kind, with separate latest, version or extent fields where a kind has them. The fields are
 * mutable, so readers see any reassignment made elsewhere.
 */
using System;

namespace Pelvevel.InfoRetrieval.Constants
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
        /// <summary>
        /// FS and LatestFS hold the same value, so a name matched against one matches the other,
        /// and every name starting with VersionFS also starts with it.
        /// </summary>
        public static string FS = "fsindex";
        public static string MetaInfo = "metainfo";
        public static string VirtualMachine = "vmindex";
        public static string VirtualMachineVersion = "vmindexversion";
        public static string ActiveDirectory = "admetainfo";
        public static string CloudPaaS = "cloudpaasindex";
        public static string Dynamic365 = "dynamic365";
        public static string OneDrive = "onedriveindex";
        public static string SharePoint = "sharepointindex";
        public static string Teams = "teams";
    }
}
