/*
 * Maps a search provider and query layer type to a new query layer object, and wraps a base query
 * layer in an export handler. GetQueryLayer builds something only for SearchProvider.SOLR; for
 * other providers or unlisted types it returns null. The isCloud and isV2Schema flags choose among
 * variants for a few types, with isCloud tested first. GetExportLayer requires a SolrQueryLayer
 * base before it looks at the provider, and for SOLR accepts only ExportType.Default.
 */
using System;
using Pelvevel.InfoRetrieval;
using DM2ContentIndexingMsg;
using SolrIRPlugin;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Holds no state; both methods are static and create a new object on each call, so callers
    /// never share an instance through this class.
    /// </summary>
    public class QueryLayerFactoryCommon
    {
        /// <summary>
        /// Null is an ordinary result here, returned for any provider other than SOLR and for any
        /// type not listed in the switch, so callers must check it before use.
        /// </summary>
        public static IQueryLayer GetQueryLayer(SearchProvider provider, QueryLayerType type, bool isCloud = false, bool isV2Schema = false)
        {
            IQueryLayer ql = null;

            if (SearchProvider.SOLR == provider)
            {
                // Each case assigns one new instance; types that differ only by flags choose their
                // class inside their own case.
                switch (type)
                {
                    case QueryLayerType.Normal:
                        ql = new SolrQueryLayer();
                        break;

                    case QueryLayerType.Healthcare:
                        ql = new SolrQueryLayerHealthcare();
                        break;

                    case QueryLayerType.Browse:
                        ql = new SolrQueryLayerBrowse();
                        break;

                    case QueryLayerType.Reporting:
                        ql = new SolrQueryLayerReporting();
                        break;

                    case QueryLayerType.DownloadCenter:
                        ql = new SolrQueryLayerDownloadCenter();
                        break;

                    case QueryLayerType.SoftwareStore:
                        ql = new SolrQueryLayerSoftwareStore();
                        break;

                    case QueryLayerType.UpdateDocs:
                        ql = new SolrQueryLayerUpdateDocs();
                        break;

                    case QueryLayerType.DeleteDocs:
                        ql = new SolrQueryLayerDeleteDocs();
                        break;

                    case QueryLayerType.Notification:
                        ql = new SolrQueryLayerNotification();
                        break;

                    // Edge and EdgeUnix each have a cloud and a non-cloud class; isV2Schema has no
                    // effect on them.
                    case QueryLayerType.Edge:
                        if (isCloud)
                        {
                            ql = new SolrQueryLayerEdgeCloud();
                        }
                        else
                        {
                            ql = new SolrQueryLayerEdge();
                        }
                        break;
                    case QueryLayerType.EdgeUnix:
                        if (isCloud)
                        {
                            ql = new SolrQueryLayerNFSCloud();
                        }
                        else
                        {
                            ql = new SolrQueryLayerNFS();
                        }
                        break;

                    case QueryLayerType.RSOLR:
                        ql = new SolrQueryLayerRSOLR();
                        break;
                    // isCloud wins over isV2Schema: with both true the cloud class is chosen, and
                    // the v2 class comes only when isCloud is false and isV2Schema is true.
                    case QueryLayerType.ExchangeIndex:
                        if (isCloud)
                        {
                            ql = new SolrQueryLayerExchangeIdxCloud();
                        }
                        else
                        {
                            if (isV2Schema)
                            {
                                ql = new SolrQueryLayerExchangeIdxV2Schema();
                            }
                            else
                            {
                                ql = new SolrQueryLayerExchangeIdx();
                            }
                        }
                        break;
                    // SolrQueryLayerDatacubeFS also serves DatacubeFS, OneDrive and the v2 paths
                    // of VirtualMachine and SharePoint, so a change to that class reaches all five
                    // types.
                    case QueryLayerType.FS:
                        ql = new SolrQueryLayerDatacubeFS();
                        break;
                    
                    // With isCloud false, isV2Schema true gives SolrQueryLayerDatacubeFS and
                    // isV2Schema false gives SolrQueryLayerVirtualMachine.
                    case QueryLayerType.VirtualMachine:
                        if (isCloud)
                        {
                            ql = new SolrQueryLayerVirtualMachineCloud();
                        }
                        else
                        {
                            if (isV2Schema)
                            {
                                ql = new SolrQueryLayerDatacubeFS();
                            }
                            else
                            {
                                ql = new SolrQueryLayerVirtualMachine();
                            }
                        }
                        break;
                    case QueryLayerType.CloudPaaS:
                        ql = new SolrQueryLayerCloudPaaS();
                        break;
                    case QueryLayerType.DatacubeFS:
                        ql = new SolrQueryLayerDatacubeFS();
                        break;
                    case QueryLayerType.DatacubeExchange:
                        ql = new SolrQueryLayerDatacubeExchange();
                        break;
                    case QueryLayerType.DatacubeSharepoint:
                        ql = new SolrQueryLayerDatacubeSharepoint();
                        break;
                    case QueryLayerType.DatacubeOnedrive:
                        ql = new SolrQueryLayerDatacubeOnedrive();
                        break;
                    case QueryLayerType.DatacubeDbAnalysis:
                        ql = new SolrQueryLayerDatacubeDbAnalysis();
                        break;
                    case QueryLayerType.DatacubeGoogleDrive:
                        ql = new SolrQueryLayerDatacubeGoogleDrive();
                        break;
                    case QueryLayerType.DatacubeGmail:
                        ql = new SolrQueryLayerDatacubeGmail();
                        break;
                    // SharePoint ignores isCloud and looks only at isV2Schema.
                    case QueryLayerType.SharePoint:
                        if (isV2Schema)
                        {
                            ql = new SolrQueryLayerDatacubeFS();
                        }
                        else
                        {
                            ql = new SolrQueryLayerSharePoint();
                        }
                        break;

                    case QueryLayerType.AzureAD:
                        ql = new SolrQueryLayerAzureAD();
                        break;

                    case QueryLayerType.OneDrive:
                        ql = new SolrQueryLayerDatacubeFS();
                        break;
                    // The two flags are merged into one argument, e.g. isCloud false and
                    // isV2Schema true passes true, so the created object cannot tell which flag
                    // was set.
                    case QueryLayerType.AllView:
                        ql = new SolrQueryLayerAllView(isCloud || isV2Schema);
                        break;
                    case QueryLayerType.Dynamic365:
                        ql = new SolrQueryLayerD365();
                        break;
                    case QueryLayerType.SearchAndUpdate:
                        ql = new SolrQueryLayerSearchAndUpdateDocs();
                        break;
                    case QueryLayerType.Teams:
                        ql = new SolrQueryLayerTeams();
                        break;
                    // Unlisted types end here and leave ql null.
                    default:
                        break;
                }
            }

            return ql;
        }

        /// <summary>
        /// Throws for a missing or non-Solr base and for an unsupported SOLR export type, yet
        /// returns null for a non-SOLR provider once the base check passes.
        /// </summary>
        public static IQueryLayer GetExportLayer(SearchProvider provider, ExportType type, IQueryLayer baseQL)
        {
            IQueryLayer ql = null;
            // The as cast gives null both when baseQL is null and when it is not a SolrQueryLayer
            // or a type derived from it, so both cases throw below.
            SolrQueryLayer solrQL = baseQL as SolrQueryLayer;

            if (solrQL == null)
            {
                throw new Exception("Base QueryLayer cannot be null for");
            }
            // The base check runs first, so a non-SOLR provider with a non-Solr base throws
            // instead of returning null.
            if (SearchProvider.SOLR == provider)
            {
                if (ExportType.Default == type)
                {
                    // The handler receives the caller's own base layer object, not a new one.
                    ql = new SolrDefaultExportHandler(solrQL);
                }
                else
                {
                    // The message carries the enum member's name, e.g. "Unsupported export layer
                    // type: [X]" for a member named X.
                    throw new Exception(string.Format("Unsupported export layer type: [{0}]", type));
                }
            }

            return ql;
        }
    }
}
