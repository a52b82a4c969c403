/*
 * Declares subclasses of SolrQueryLayer that add no members, so every one of them inherits all its
 * behaviour from the base class. A change to SolrQueryLayer therefore changes all of these layers
 * at once. Instances can be told apart only by their runtime type.
 */
namespace Pelvevel.InfoRetrieval
{
    // Per-role query layers (see QueryLayerFactoryCommon); each queries as SolrQueryLayer does.
    public class SolrQueryLayerAzureAD : SolrQueryLayer { }
    public class SolrQueryLayerBrowse : SolrQueryLayer { }
    public class SolrQueryLayerCloudPaaS : SolrQueryLayer { }
    public class SolrQueryLayerD365 : SolrQueryLayer { }
    public class SolrQueryLayerDatacubeDbAnalysis : SolrQueryLayer { }
    public class SolrQueryLayerDatacubeExchange : SolrQueryLayer { }
    public class SolrQueryLayerDatacubeFS : SolrQueryLayer { }
    public class SolrQueryLayerDatacubeGmail : SolrQueryLayer { }
    public class SolrQueryLayerDatacubeGoogleDrive : SolrQueryLayer { }
    public class SolrQueryLayerDatacubeOnedrive : SolrQueryLayer { }
    public class SolrQueryLayerDatacubeSharepoint : SolrQueryLayer { }
    public class SolrQueryLayerDeleteDocs : SolrQueryLayer { }
    public class SolrQueryLayerDownloadCenter : SolrQueryLayer { }
    public class SolrQueryLayerEdge : SolrQueryLayer { }
    public class SolrQueryLayerEdgeCloud : SolrQueryLayer { }
    public class SolrQueryLayerExchangeIdx : SolrQueryLayer { }
    public class SolrQueryLayerExchangeIdxCloud : SolrQueryLayer { }
    public class SolrQueryLayerExchangeIdxV2Schema : SolrQueryLayer { }
    public class SolrQueryLayerHealthcare : SolrQueryLayer { }
    public class SolrQueryLayerNFS : SolrQueryLayer { }
    public class SolrQueryLayerNFSCloud : SolrQueryLayer { }
    public class SolrQueryLayerNotification : SolrQueryLayer { }
    public class SolrQueryLayerRSOLR : SolrQueryLayer { }
    public class SolrQueryLayerReporting : SolrQueryLayer { }
    public class SolrQueryLayerSearchAndUpdateDocs : SolrQueryLayer { }
    public class SolrQueryLayerSharePoint : SolrQueryLayer { }
    public class SolrQueryLayerSoftwareStore : SolrQueryLayer { }
    public class SolrQueryLayerTeams : SolrQueryLayer { }
    public class SolrQueryLayerUpdateDocs : SolrQueryLayer { }
    public class SolrQueryLayerVirtualMachine : SolrQueryLayer { }
    public class SolrQueryLayerVirtualMachineCloud : SolrQueryLayer { }

    /// <summary>
    /// Layer over all views; the factory tells it whether the index is a cloud or V2 schema one,
    /// and it queries the same either way.
    /// </summary>
    public class SolrQueryLayerAllView : SolrQueryLayer
    {
        /// <summary>
        /// This is the only constructor, so code that builds this layer must pass the flag; the
        /// other layers here are built through their implicit parameterless constructors.
        /// </summary>
        public SolrQueryLayerAllView(bool isCloudOrV2Schema)
        {
        }
    }
}
