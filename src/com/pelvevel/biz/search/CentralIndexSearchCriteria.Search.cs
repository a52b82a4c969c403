using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppMsg;
using DM2ContentIndexingMsg;
using DM2WebLib;
using IndexingMsg;
using Newtonsoft.Json.Linq;
using Pelvevel.InfoRetrieval;
using Pelvevel.InfoRetrieval.Constants;
using Pelvevel.Utils;
using com.pelvevel.biz.legacy;
using static DM2ContentIndexingMsg.CVSearchConstants;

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

        /// <summary>
        /// Hides, as EraseItems does, the subclient's items the request's keyword query matches and
        /// not hidden yet (CI_STATE_DELETED, DATE_DELETED now), so searches of live items no longer
        /// find them.
        /// </summary>
        public void HideItemsByQuery(CVSearchReq req)
        {
            string notHidden = "-" + StateClause(Constants.CI_STATE_DELETED);
            List<JObject> docs = FindDocs(new List<string> { QueryLayer.BuildQuery(req.advSearchGrp?.cvSearchKeyword?.keyword), AppIdClause(), notHidden }, SolrMetaField.CONTENTID);
            long now = Helpers.DateTimeToUnixTime(DateTime.Now);
            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:HideItemsByQuery", LogLevel.DETAIL, "Hiding [{0}] item(s) of subclient [{1}]", docs.Count, apid);
            Write(new JArray(docs.Select(d => SetState(d, Constants.CI_STATE_DELETED, now))), true);
        }

        /// <summary>
        /// CAPTURE reads every document (all fields) the source criteria's search finds into the
        /// job's staging file (ImportIndex/{jobId}.json under the restore folder); IMPORT writes the
        /// staged documents into this criteria's (the destination subclient's) collection with
        /// APPID set to the destination, commits and drops the staging file; CAPTURE_N_IMPORT does
        /// both.
        /// </summary>
        public CVImportIndexResp ImportIndex(CVImportIndexReq req, SolrBaseSearchCriteria sourceCriteria)
        {
            const string methodName = "CentralIndexSearchCriteria:ImportIndex";
            string stagingFile = Path.Combine(dmConf.getRestoreFolderPath(), "ImportIndex", req.jobId + ".json");
            ulong jobId = Convert.ToUInt64(req.jobId);
            if (req.importOpType == ImportIndexOpType.CAPTURE || req.importOpType == ImportIndexOpType.CAPTURE_N_IMPORT)
            {
                CVDirectory.CreateDirectory(Path.GetDirectoryName(stagingFile));
                sourceCriteria.QueryLayer.Fields = new List<string>();
                using (Stream rows = sourceCriteria.ExecuteStream())
                using (FileStream staged = File.Create(stagingFile))
                {
                    rows.CopyTo(staged);
                }
                GlobalInitializer.getLogger().DebugLvl(methodName, LogLevel.DETAIL, jobId, "Captured the source documents into [{0}]", stagingFile);
            }
            if (req.importOpType == ImportIndexOpType.IMPORT || req.importOpType == ImportIndexOpType.CAPTURE_N_IMPORT)
            {
                JArray batch = new JArray();
                long imported = 0;
                foreach (string line in File.ReadLines(stagingFile).Where(l => l.Length > 0))
                {
                    JObject doc = SolrQueryLayer.Parse(line);
                    // The index server's version of the source document would fail the update.
                    doc.Remove("_version_");
                    doc["APPID"] = req.destinationAppId;
                    batch.Add(doc);
                    if (batch.Count == ScanPageSize)
                    {
                        Write(batch, false);
                        imported += batch.Count;
                        batch = new JArray();
                    }
                }
                Write(batch, true);
                imported += batch.Count;
                File.Delete(stagingFile);
                GlobalInitializer.getLogger().DebugLvl(methodName, LogLevel.DETAIL, jobId, "Imported [{0}] document(s) into subclient [{1}]", imported, req.destinationAppId);
            }
            return new CVImportIndexResp();
        }
    }
}
