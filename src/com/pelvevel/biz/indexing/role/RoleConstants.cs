/*
 * Holds string constants that name indexing roles, their collections, core configurations and
 * index directories, grouped into nested types that contain nothing but constants. RoleName values
 * are display names with spaces, while RoleIndexDirectory gives directory names without them.
 * CollectionNameConst and CoreConfigNameConst give base collection and configuration names.
 * DynamicCollectionNameConst gives format templates whose {0} is filled to build a per-instance
 * collection name. Because these are const, their values are copied into every assembly that uses
 * them, so changing one needs those assemblies rebuilt.
 */
using System;
using DM2WebLib;
using DM2WebLib.DM2Cache;

namespace com.pelvevel.biz.indexing.role
{
    public class RoleConstants
    {
        /// <summary>
        /// Role names that come through AddRoleList()
        /// </summary>
        public class RoleName
        {
            /// <summary>
            /// SOLR indexing role name.
            /// </summary>
            public const string SOLR = "SOLR";
            /// <summary>
            /// Role names contain spaces and mixed case; the matching RoleIndexDirectory entries
            /// drop the spaces, for example "Data Analytics" against "DataAnalytics".
            /// </summary>
            public const string DATA_ANALYTICS = "Data Analytics";
            public const string LOG_MONITORING = "Log Monitoring";
            public const string DOWNLOAD_CENTER = "Download Center";
            public const string EDGE_DRIVE = "EDGE Drive";
            public const string REVIEW_SET = "Review Set";
            public const string WEB_ANALYTICS = "Web Analytics";
            public const string NAS_ARRAY_REPORTING = "NAS Array Reporting";
            // Indexes names (roles)
            public const string EXCHANGE_INDEX = "Exchange Index";
            public const string NFS_INDEX = "NFS Index";
            public const string FILESYSTEM_INDEX = "FileSystem Index";
            public const string DEFAULT_INDEX = "Default Index";
            /// <summary>
            /// SYSTEM_DEFAULT here, and OFFICE365 below, have no RoleIndexDirectory counterpart.
            /// </summary>
            public const string SYSTEM_DEFAULT = "System Default";
            /// <summary>
            /// The value "Virtual Machine" has no "Index" suffix even though the constant name
            /// does; its directory is "VMIndex".
            /// </summary>
            public const string VIRTUAL_MACHINE_INDEX = "Virtual Machine";
            public const string DATASOURCE_INFO_INDEX = "DataSourceInfo";
            public const string CLOUD_PAAS_INDEX = "Cloud PaaS Index";
            public const string SHAREPOINT_INDEX = "SharePoint Index";
            /// <summary>
            /// Pairs with the directory "ADIndex", not a spelled-out name.
            /// </summary>
            public const string ACTIVE_DIRECTORY_INDEX = "ActiveDirectory Index";
            public const string ONEDRIVE_INDEX = "OneDrive Index";
            public const string OFFICE365 = "Office365";
            public const string DYNAMIC365_INDEX = "Dynamic365 Index";
            public const string TEAMS_INDEX = "Teams Index";
        }

        /// <summary>
        /// Collection names (static consts)
        /// </summary>
        public struct CollectionNameConst
        {
            /// <summary>
            /// Collection base names, lowercase with no spaces; the dynamic forms below append an
            /// underscore and the value passed to the format.
            /// </summary>
            public const string CVCOREFLA = "cvcorefla";
            public const string USERMAILBOX = "usermbx";
            public const string JOURNALMAILBOX = "journalmbx";
            public const string CONTENTSTOREMBX = "contentstorembx";
            public const string EDGE = "edge";
            /// <summary>
            /// The edge version collection is plain "version" here, while
            /// CoreConfigNameConst.EDGEVERSION is "edgeversion".
            /// </summary>
            public const string EDGEVERSION = "version";
            public const string FSINDEX = "fsindex";
            public const string METAINFO = "metainfo";
            public const string IDXLOGS = "idxlogs";
            public const string NFSINDEX_LATEST = "nfsindexlatest";
            public const string NFSINDEX_VERSION = "nfsindexversion";
            public const string NFSINDEX_EXTENT = "nfsindexextent";
            public const string METAINFO_INDEX = "metainfoidx";
            public const string VIRTUALMACHINEINDEX = "vmindex";
            public const string VIRTUALMACHINEINDEX_VERSION = "vmindexversion";
            public const string DATASOURCEINFO = "datasourceinfo";
            /// <summary>
            /// DATACUBE is "dc", which is also the prefix of DynamicCollectionNameConst.DATACUBEFS,
            /// while DATACUBE_FS here is "file".
            /// </summary>
            public const string DATACUBE = "dc";
            public const string CLOUD_PAAS_INDEX = "cloudpaasindex";
            public const string SHAREPOINT_INDEX = "sharepointindex";
            public const string AZUREAD_INDEX = "azuread";
            public const string ADMETAINFO_INDEX = "admetainfo";
            public const string ONEDRIVE_INDEX = "onedriveindex";
            public const string DYNAMIC365_INDEX = "dynamic365";
            public const string TEAMS_INDEX = "teams";
            public const string DATACUBE_FS = "file";
        }

        /// <summary>
        /// Fewer entries than CollectionNameConst: there are no mailbox, virtual machine, data
        /// cube, Active Directory, Dynamic365 or Teams names.
        /// </summary>
        public struct CoreConfigNameConst
        {
            /// <summary>
            /// The FLA core config name is "fla", not the "cvcorefla" used as its collection name.
            /// </summary>
            public const string FLA = "fla";
            public const string EDGE = "edge";
            public const string EDGEVERSION = "edgeversion";
            public const string FSINDEX = "fsindex";
            public const string METAINFO = "metainfo";
            public const string IDXLOGS = "idxlogs";
            public const string NFSINDEX_LATEST = "nfsindexlatest";
            public const string NFSINDEX_VERSION = "nfsindexversion";
            public const string NFSINDEX_EXTENT = "nfsindexextent";
            public const string METAINFO_INDEX = "metainfoidx";
            public const string DATASOURCEINFO = "datasourceinfo";
            public const string CLOUD_PAAS_INDEX = "cloudpaasindex";
            public const string SHAREPOINT_INDEX = "sharepointindex";
            public const string ONEDRIVE_INDEX = "onedriveindex";
        }

        /// <summary>
        /// Define Dynamic Collection names (States)
        /// </summary>
        public struct DynamicCollectionNameConst
        {
            /// <summary>
            /// Templates for string.Format: string.Format(USERMAILBOX, 12) gives "usermbx_12". Each
            /// base before the underscore matches a CollectionNameConst value.
            /// </summary>
            public const string USERMAILBOX = "usermbx_{0}";
            public const string JOURNALMAILBOX = "journalmbx_{0}";
            public const string CONTENTSTOREMBX = "contentstorembx_{0}";
            public const string EDGE = "edge_{0}";
            public const string EDGEVERSION = "version_{0}";
            public const string METAINFOIDX = "metainfoidx_{0}";
            public const string CVCOREFLA = "cvcorefla_{0}";
            public const string NFSINDEX_LATEST = "nfsindexlatest_{0}";
            public const string NFSINDEX_VERSION = "nfsindexversion_{0}";
            public const string NFSINDEX_EXTENT = "nfsindexextent_{0}";
            public const string VIRTUALMACHINE = "vmindex_{0}";
            public const string VIRTUALMACHINEVERSION = "vmindexversion_{0}";
            public const string FSINDEX = "fsindex_{0}";
            public const string IDXLOGS = "idxlogs_{0}";
            public const string METAINFO = "metainfo_{0}";
            public const string DATASOURCEINFO = "datasourceinfo_{0}";
            public const string DATACUBEFS = "dc_{0}";
            public const string CLOUD_PAAS_INDEX = "cloudpaasindex_{0}";
            public const string SHAREPOINT_INDEX = "sharepointindex_{0}";

            /// <summary>
            /// Dynamic365, Teams and the "file" data cube name have no template here.
            /// </summary>
            public const string AZUREAD_INDEX = "azuread_{0}";
            public const string ADMETAINFO_IDX = "admetainfo_{0}";
            public const string ONEDRIVE_INDEX = "onedriveindex_{0}";
        }
        /// <summary>
        /// Most directory names are the role names with spaces removed. The exceptions include
        /// "VMIndex" and "ADIndex", and the lowercase IDX_LOGS_INDEX "idxlogs" has no RoleName
        /// entry.
        /// </summary>
        public struct RoleIndexDirectory
        {
            public const string DATA_ANALYTICS = "DataAnalytics";
            public const string LOG_MONITORING = "LogMonitoring";
            public const string DOWNLOAD_CENTER = "DownloadCenter";
            public const string EDGE_DRIVE = "EDGEDrive";
            public const string REVIEW_SET = "ReviewSet";
            public const string WEB_ANALYTICS = "WebAnalytics";
            public const string NAS_ARRAY_REPORTING = "NASArrayReporting";
            public const string EXCHANGE_INDEX = "ExchangeIndex";
            public const string NFS_INDEX = "NFSIndex";
            public const string FILESYSTEM_INDEX = "FileSystemIndex";
            public const string DEFAULT_INDEX = "DefaultIndex";
            public const string VIRTUAL_MACHINE_INDEX = "VMIndex";
            public const string DATASOURCE_INFO_INDEX = "DataSourceInfo";
            public const string CLOUD_PAAS_INDEX = "CloudPaaSIndex";
            public const string IDX_LOGS_INDEX = "idxlogs";
            public const string SHAREPOINT_INDEX = "SharePointIndex";
            public const string ACTIVE_DIRECTORY_INDEX = "ADIndex";
            public const string ONEDRIVE_INDEX = "OneDriveIndex";
            public const string DYNAMIC365_INDEX = "Dynamic365Index";
            public const string TEAMS_INDEX = "TeamsIndex";
        }
    }
}
