/*
 * Holds the display names of index engine roles as static strings, written with capitals and
 * spaces, unlike the lowercase core prefixes.
 */
using System;

namespace Pelvevel.InfoRetrieval.Constants
{
    public class CIEngineRole
    {
        /// <summary>
        /// These are public static fields rather than const, so any code can reassign them.
        /// </summary>
        public static string None = String.Empty;
        /// <summary>
        /// Edge and Exchange are bare names, while most other roles end in "Index"; Virtual Machine
        /// has neither.
        /// </summary>
        public static string EdgeRole = "Edge";
        public static string ExchangeRole = "Exchange";
        public static string NFSRole = "NFS Index";
        public static string FSRole = "FileSystem Index";
        public static string VirtualMachineRole = "Virtual Machine";
        public static string ActiveDirectoryRole = "ActiveDirectory Index";
        public static string OneDriveRole = "OneDrive Index";
        public static string SharePointRole = "SharePoint Index";
        public static string Dynamic365Role = "Dynamic365 Index";
        public static string TeamsRole = "Teams Index";
        public static string CloudPaaSRole = "Cloud PaaS Index";
    }
}
