using System;
using System.Collections.Generic;
using AppMsg;
using DM2ContentIndexingMsg;
using Pelvevel.InfoRetrieval;
using Pelvevel.InfoRetrieval.Constants;

namespace com.pelvevel.biz.search
{
    public partial class CentralIndexSearchCriteria
    {
        /// <summary>
        /// The query layer each role searches with (QueryLayerFactory picks the cloud or V2 schema
        /// variant).
        /// </summary>
        private static readonly Dictionary<string, QueryLayerType> RoleQueryLayers = new Dictionary<string, QueryLayerType>
        {
            { CIEngineRole.EdgeRole, QueryLayerType.Edge },
            { CIEngineRole.NFSRole, QueryLayerType.EdgeUnix },
            { CIEngineRole.FSRole, QueryLayerType.FS },
            { CIEngineRole.VirtualMachineRole, QueryLayerType.VirtualMachine },
            { CIEngineRole.ExchangeRole, QueryLayerType.ExchangeIndex },
            { CIEngineRole.ActiveDirectoryRole, QueryLayerType.AzureAD },
            { CIEngineRole.OneDriveRole, QueryLayerType.OneDrive },
            { CIEngineRole.SharePointRole, QueryLayerType.SharePoint },
            { CIEngineRole.Dynamic365Role, QueryLayerType.Dynamic365 },
            { CIEngineRole.TeamsRole, QueryLayerType.Teams },
            { CIEngineRole.CloudPaaSRole, QueryLayerType.CloudPaaS },
            { CIEngineRole.None, QueryLayerType.Normal }
        };

        /// <summary>
        /// The criteria for searches of the given role (CIEngineRole); the subclients and index
        /// servers come from the request given to init.
        /// </summary>
        public static CentralIndexSearchCriteria Create(string role)
        {
            if (role == null || RoleQueryLayers.TryGetValue(role, out QueryLayerType layerType) == false)
            {
                throw new NotSupportedException("Search is not supported for role [" + role + "]");
            }
            return new CentralIndexSearchCriteria(0, null) { queryLayerType = layerType };
        }

        public void HideItemsByQuery(CVSearchReq req)
        {
            throw new NotImplementedException();
        }

        public CVImportIndexResp ImportIndex(CVImportIndexReq req, SolrBaseSearchCriteria sourceCriteria)
        {
            throw new NotImplementedException();
        }
    }
}
