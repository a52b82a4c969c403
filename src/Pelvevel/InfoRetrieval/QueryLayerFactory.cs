/*
 * Public entry points that pass their arguments unchanged to QueryLayerFactoryCommon; isMultiNode
 * goes in as the fourth argument, which GetQueryLayer there reads as isV2Schema.
 */
using DM2ContentIndexingMsg;

namespace Pelvevel.InfoRetrieval
{
    public class QueryLayerFactory
    {
        public static IQueryLayer GetQueryLayer(SearchProvider provider, QueryLayerType type, bool isCloud = false, bool isMultiNode = false)
        {
            return QueryLayerFactoryCommon.GetQueryLayer(provider, type, isCloud, isMultiNode);
        }

        /// <summary>
        /// Leaving baseQL at its default null makes QueryLayerFactoryCommon.GetExportLayer throw.
        /// </summary>
        public static IQueryLayer GetExportLayer(SearchProvider provider, ExportType type, IQueryLayer baseQL = null)
        {
            return QueryLayerFactoryCommon.GetExportLayer(provider, type, baseQL);
        }
    }
}
