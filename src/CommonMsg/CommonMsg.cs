/*
 * Names the virtualization vendor of a virtual server instance by number; the values run without a
 * gap from 0 to 18, each with a name of its own.
 */
using System;

namespace CommonMsg
{
    /// <summary>
    /// Virtualization vendor of a virtual server instance.
    /// </summary>
    public enum VSVendor
    {
        /// <summary>
        /// Zero is the default of any enum field, so a vendor that was never given reads as this
        /// undefined member.
        /// </summary>
        VSP_Subclient_Undefined = 0,
        VSP_SubclientPropType_VMWare = 1,
        VSP_SubclientPropType_ESX = 2,
        VSP_SubclientPropType_VirtualCenter = 3,
        VSP_Redirected_XenServer = 4,
        VSP_Redirected_MSHyperV = 5,
        VSP_Redirected_Azure = 6,
        VSP_Redirected_Ec2 = 7,
        VSP_Redirected_DataFabricConsole = 8,
        VSP_Redirected_AmazonS3 = 9,
        VSP_Redirected_AzureResourceManager = 10,
        VSP_Redirected_OracleCloud = 11,
        VSP_Redirected_GoogleCloud = 12,
        VSP_Redirected_Alibaba = 13,
        VSP_Redirected_MDS = 14,
        VSP_Subclient_Cloud = 15,
        VSP_Redirected_OneDrive = 16,
        VSP_Redirected_GoogleWorkspace = 17,
        VSP_Redirected_Kubernetes = 18
    }
}
