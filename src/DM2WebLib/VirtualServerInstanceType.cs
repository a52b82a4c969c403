namespace DM2WebLib
{
    /// <summary>
    /// Instance types of a virtual server client. 0 is no type.
    /// </summary>
    public enum VirtualServerInstanceType
    {
        VMWARE_VCENTER = 1,
        VMWARE_HOST = 2,
        XEN_SERVER = 3,
        MS_HYPERV = 4,
        AZURE_VM = 5,
        VIRTUAL_CENTER = 6,
        AMAZON_EC2 = 7,
        DFC_MGMT_POINT = 8,
        AMAZON_S3 = 9,
        AZURE_RM = 10,
        ORACLE_OCI = 11,
        GOOGLE_COMPUTE_ENGINE = 12,
        ALIBABA_ECS = 13,
        MDS = 14,
        ORACLE_SHARED_INFRASTRUCTURE = 15,
        ONEDRIVE_BP = 16,
        GOOGLE_WORKSPACE = 17,
        KUBERNETES = 18
    }
}
