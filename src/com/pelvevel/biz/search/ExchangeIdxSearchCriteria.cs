using System.Collections.Generic;
using DM2ContentIndexingMsg;
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.common;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Criteria over an Exchange index (mailbox documents), searched through the Exchange query layer.
    /// </summary>
    public class ExchangeIdxSearchCriteria : CentralIndexSearchCriteria
    {
        public ExchangeIdxSearchCriteria(int subclientId, List<CIServer> servers, bool isV2Schema)
            : base(subclientId, servers)
        {
            apid = subclientId;
            IsCloudMode = AnalyticsEngineImpl.IsCloudMode(servers[0].cloudID);
            QueryLayer = QueryLayerFactory.GetQueryLayer(SearchProvider.SOLR, QueryLayerType.ExchangeIndex, IsCloudMode, isV2Schema);
            InitSearchEngine(servers);
        }
    }
}
