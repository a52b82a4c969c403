namespace Pelvevel.InfoRetrieval
{
    /* For HC we send input from UI: /q=md:* AND mterm:Car&tier=Healthcare. Then, we construct a solr query: /q=md:* AND efm_termStore@efm_Category:Car + _st:HealthCare */
    public enum QueryLayerType
    {
        Normal,
        Healthcare,
        Browse,
        Reporting,
        DownloadCenter,
        UpdateDocs,
        Analytics,
        Notification,
        Edge,
        DeleteDocs,
        RSOLR,                      // Used for RS
        ExchangeIndex,
        EdgeUnix,
        AnalyticsJSON,
        SoftwareStore,
        EdgeCloud,
        FS,                  // New Tiering->File Servers
        VirtualMachine,      // New Tiering->Virtual Machines
        CloudPaaS,           // New Tiering->Cloud Applications / PaaS
        DatacubeFS,
        DatacubeExchange,
        DatacubeSharepoint,
        DatacubeOnedrive,
        DatacubeDbAnalysis,
        DatacubeGoogleDrive,
        DatacubeGmail,
        SharePoint,
        AzureAD,
        OneDrive, //Office365Index 
        Dynamic365,
        AllView,
        SearchAndUpdate,
        Teams,
    };
}
