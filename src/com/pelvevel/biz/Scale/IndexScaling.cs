/*
 * Runs the two phases of moving index cores from a source index server client to a destination
 * client in the same cloud, and returns per-core results with an error code. The pre-configure
 * phase marks the requested cores' route entries with attribute 1. It writes those routes to the
 * database and then to every distinct node in the cloud, and takes a commit point on each core; if
 * a step fails, it restores the earlier routes. The post-configure phase releases those commit
 * points and creates each copied core on the destination. It then compares document counts,
 * deletes the core from the source or, on a mismatch, from the destination, records the job
 * results and ORs 2 into the route attribute. Both phases first resolve the cloud from the index
 * server client, drop servers with duplicate URLs and require every node to answer a ping;
 * failures travel as CustomException codes or as Error values whose errorCode above 0 means
 * failure.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using AppMsg;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.sea;
using CvEntitiesMsg;
using CvLoggerUtility;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebDB.sea;
using DM2WebLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XmlManagedMsg;
using static com.pelvevel.biz.sea.SEAHttpUtils;

namespace com.pelvevel.biz.Scale
{
    /// <summary>
    /// Declares no fields, so no state is kept on an instance between calls; every method works
    /// from its arguments and the shared helpers it calls.
    /// </summary>
    public class IndexScaling
    {
        /// <summary>
        /// Rejects a null request and the operation type all, then hands pre_configure and
        /// post_configure to their phase methods; any other type gets 15801. A CustomException
        /// keeps its code and message; any other exception becomes 1003 with a fixed message, and
        /// the details go only to the log.
        /// </summary>
        public ScaleIndexResp ProcessScalingRequest(ScaleIndexReq scaleReq)
        {
            // Created before validation so the catch blocks below always have an err to fill in;
            // when dispatch succeeds, the phase method's own response replaces it.
            ScaleIndexResp response = new ScaleIndexResp() { coresInfo = new List<ScaleIndexCoreInfo>(), err = new Error() };
            try
            {
                if (scaleReq == null)
                {
                    throw new CustomException(1001, "Invalid inputs provided, null value encountered");
                }
                // all is refused here with its own message, ahead of the switch.
                if (scaleReq.operationType == ScaleIndexOperation.all)
                {
                    throw new CustomException(15801,
                        $"Invalid operation type [{scaleReq.operationType}] provided");
                }
                switch (scaleReq.operationType)
                {
                    case ScaleIndexOperation.pre_configure:
                        response = PerformPreConfigure(scaleReq);
                        break;
                    case ScaleIndexOperation.post_configure:
                        response = PerformPostConfigure(scaleReq);
                        break;
                    default:
                        throw new CustomException(15801,
                            $"Operation type [{scaleReq.operationType}] not supported");
                }
            }
            catch (CustomException cEx)
            {
                GlobalInitializer.getLogger().DebugLvl("IndexScaling:ProcessScalingRequest", 1, cEx.Message);
                response.err.errorCode = cEx.ErrorCode;
                response.err.errLogMessage = cEx.Message;
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are logged in full, but the caller sees only code 1003.
                GlobalInitializer.getLogger().logException("IndexScaling:ProcessScalingRequest", ex);
                response.err.errorCode = 1003;
                response.err.errLogMessage = $"Unknown error occured while performing scaling operation";
            }
            return response;
        }

        /// <summary>
        /// Pings each server's solr/rest/ping path and returns 15802, listing every URL that did
        /// not answer. A null or empty list returns the fresh Error untouched, which callers treat
        /// as success because they only test errorCode &gt; 0. When all pings succeed, the
        /// successes are only logged.
        /// </summary>
        public Error DoPingCheck(List<CIServer> ciServers)
        {
            // At most two pings are in flight at once; for example, six servers are checked two at
            // a time.
            ParallelOptions parallelOptions = new ParallelOptions()
            {
                MaxDegreeOfParallelism = 2
            };
            // ConcurrentBag is used because the ForEach body runs on several threads; its order is
            // not fixed, so the URLs in the message can appear in any order.
            var failedServers = new ConcurrentBag<string>();
            var succeededServers = new ConcurrentBag<string>();
            Error error = new Error();

            try
            {
                if (ciServers?.Count > 0)
                {
                    Parallel.ForEach(ciServers, parallelOptions, (CIServer ciServer) =>
                    {
                        // HttpUtil.PingCheck's boolean alone decides whether a server counts as
                        // up.
                        bool pingResult = HttpUtil.PingCheck(HttpUtil.CombineUrl(ciServer.cIServerURL, "solr/rest/ping"));
                        if (!pingResult)
                        {
                            failedServers.Add(ciServer.cIServerURL);
                        }
                        else
                        {
                            succeededServers.Add(ciServer.cIServerURL);
                        }
                    });

                    // Any single failure fails the whole check; for example, three servers with
                    // one down yields 15802 naming just that one URL.
                    if (!failedServers.IsEmpty)
                    {
                        error.errorCode = 15802;
                        error.errLogMessage = $"Ping failed for the servers [{string.Join(",", failedServers)}]";
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("IndexScaling:DoPingCheck", 1, $"Ping check succeeded for the servers [{string.Join(",", succeededServers)}]");
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("IndexScaling:DoPingCheck", ex);
                error.errorCode = 1003;
                error.errLogMessage = $"Unknown error occured while performing ping check";
            }
            return error;
        }

        /// <summary>
        /// Writes the given routes through dmClient.CreateDataSourceRoutes and maps the outcome to
        /// an Error instead of throwing. A null reply, or one with an empty nameValues list, is
        /// failure 15804. A reply whose nameValues is null passes, because the lifted comparison
        /// null &lt;= 0 is false. Exceptions also become 15804, not 1003.
        /// </summary>
        public Error UpdateRoutingInfoInDB(SEDataSourceRoutes routes)
        {
            Error error = new Error();

            try
            {
                NameValueMaps nvMaps = dmClient.CreateDataSourceRoutes(routes);

                if (nvMaps == null || nvMaps.nameValues?.Count <= 0)
                {
                    error.errorCode = 15804;
                    error.errLogMessage = $"Failed to update routing information in DB";
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("IndexScaling:UpdateRoutingInfoInDB", ex);
                error.errorCode = 15804;
                error.errLogMessage = $"Unknown error occured while updating routing information in DB";
            }
            return error;
        }

        /// <summary>
        /// Pushes the routes as one XML body to the cvroutes/update path of each server, two at a
        /// time, and returns 15804 naming every server that failed. Nothing is sent, and no error
        /// is returned, when the server list is null or empty, routes is null, or it holds no route
        /// groups.
        /// </summary>
        public Error UpdateRoutingInfoInNodes(List<CIServer> ciServers, SEDataSourceRoutes routes)
        {
            string routingBody;
            Error error = new Error();
            var failedServers = new ConcurrentBag<string>();
            ParallelOptions parallelOptions = new ParallelOptions()
            {
                MaxDegreeOfParallelism = 2
            };

            try
            {
                if (ciServers?.Count > 0 && routes != null)
                {
                    if (routes.routes?.Count > 0)
                    {
                        // Encoded once before the loop, so every server receives the same body.
                        routingBody = XMLEncoder.encode(routes);

                        Parallel.ForEach(ciServers, parallelOptions, (CIServer ciServer) =>
                        {
                            // Catching inside the body stops one server's exception from ending
                            // Parallel.ForEach. Otherwise it would stop further iterations and
                            // reach the outer catch as an AggregateException, giving 1003 instead
                            // of a list of failed servers.
                            try
                            {
                                int nCode = -1;
                                string reqURL = HttpUtil.CombineUrl(ciServer.cIServerURL, "solr/api/admin/cvroutes/update");
                                string errMsg = null;
                                string postResult = HttpUtil.Post(reqURL, routingBody, "application/xml", ref errMsg, true, false);

                                // ParseRoutingResp alone judges the reply; its code and message
                                // are not reported, only the server URL.
                                if (!ParseRoutingResp(postResult, ref nCode, ref errMsg))
                                {
                                    failedServers.Add(ciServer.cIServerURL);
                                }
                            }
                            catch(Exception)
                            {
                                failedServers.Add(ciServer.cIServerURL);
                            }
                        });

                        // One failed server fails the update, but the other servers keep what they
                        // applied; pre-configure deals with this by resending the old routes to
                        // all servers.
                        if(!failedServers.IsEmpty)
                        {
                            error.errorCode = 15804;
                            error.errLogMessage = $"Routing update failed for the servers [{string.Join(",", failedServers)}]";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("IndexScaling:UpdateRoutingInfoInNodes", ex);
                error.errorCode = 1003;
                error.errLogMessage = $"Unknown error occured while update routing information in nodes";
            }
            return error;
        }

        /// <summary>
        /// First phase. Nothing is written until every node answers a ping; the database is updated
        /// before the nodes, and commit points are taken last. Each failure therefore undoes only
        /// the steps already done, in reverse order. On success the caller gets the commit-point
        /// response, with a success entry for each core the nodes reported.
        /// </summary>
        private ScaleIndexResp PerformPreConfigure(ScaleIndexReq scaleReq)
        {
            Error errStruct = null;
            ScaleIndexResp response = new ScaleIndexResp() { coresInfo = new List<ScaleIndexCoreInfo>(), err = new Error() };
            GlobalInitializer.getLogger().DebugLvl("IndexScaling:PerformPreConfigure", 1, $"Request received to perform preconfigure phase of index scaling");

            try
            {
                // A clientId of 0 counts as missing, the same as a null client.
                if (scaleReq.indexServerClient == null || scaleReq.indexServerClient.clientId == 0)
                {
                    throw new CustomException(1001, $"Index server client information is missing");
                }

                if (scaleReq.sourceClient == null || scaleReq.sourceClient.clientId == 0)
                {
                    throw new CustomException(1001, $"Source client information is missing");
                }

                // The cloud is looked up from the index server client; 0 means no cloud was found.
                int cloudId = AnalyticsEngineImpl.GetCloudIdByIndexServerClientId(scaleReq.indexServerClient.clientId);
                if (cloudId == 0)
                {
                    throw new CustomException(1001, $"Cannot retrieve cloudId for the given index server client id [{scaleReq.indexServerClient.clientId}]");
                }
                List<CIServer> serversList = AnalyticsEngineImpl.GetServers(cloudId);
                if(serversList?.Count == 0)
                {
                    throw new CustomException(1001, $"Cannot retrieve severs for the cloud id [{cloudId}]");
                }
                // Keeps the first CIServer for each URL, so each node is pinged and updated once;
                // for example, three entries where two share a URL reduce to two.
                serversList = serversList?
                    .GroupBy(ciServer => ciServer.cIServerURL)  
                    .Select(ciServerGroup => ciServerGroup.First())
                    .ToList();

                // Pinging before any write means an unreachable node ends the phase with no route
                // changes to undo.
                errStruct = DoPingCheck(serversList);
                if (errStruct?.errorCode > 0)
                {
                    throw new CustomException(errStruct.errorCode, errStruct.errLogMessage);
                }

                // Throws 15803 unless every requested core has a route entry on the source client;
                // this unmodified object is kept as the rollback state.
                var currentRoutes = GetDataSourceRoutingInfo(scaleReq);
                List<string> requestedCores = scaleReq.coresInfo.Select(coreInfo => coreInfo.coreName).ToList();
                // Round-trips the routes through XML to get an independent deep copy, so the
                // attribute edits below leave currentRoutes intact. A plain reference would make
                // the rollbacks write back the edited routes.
                var str = XMLEncoder.encode(currentRoutes);
                SEDataSourceRoutes deepCopy = new SEDataSourceRoutes();
                XMLDecoder.ReadXml(str, deepCopy);

                //Update attribute field with preconfigure phase(1) for requested cores
                deepCopy.routes.ForEach((SEDataSourceRoutesFDS route) =>
                {
                    route.entries.ForEach((SEDataSourceRouteEntry entry) =>
                    {
                        // The attribute is set to 1 outright, replacing any earlier value;
                        // post-configure later ORs in 2. Entries for other cores in the same route
                        // groups are left as they were.
                        if (requestedCores.Contains(entry.coreName))
                        {
                            entry.attribute = 1;
                        }
                    });
                });

                // The database is written first; on failure it is reset to currentRoutes and the
                // phase ends before any node sees the change. The rollback's own result is not
                // checked.
                errStruct = UpdateRoutingInfoInDB(deepCopy);
                if (errStruct?.errorCode > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("IndexScaling:PerformPreConfigure", 1, $"Failed to update the routing information in DB, performing rollback");
                    UpdateRoutingInfoInDB(currentRoutes);
                    throw new CustomException(errStruct.errorCode, errStruct.errLogMessage);
                }

                // If any node rejects the update, all nodes and then the database are reset to
                // currentRoutes, including nodes that had already applied it.
                errStruct = UpdateRoutingInfoInNodes(serversList, deepCopy);
                if (errStruct?.errorCode > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("IndexScaling:PerformPreConfigure", 1, $"Failed to update the routing information in participating nodes, performing rollback");
                    UpdateRoutingInfoInNodes(serversList, currentRoutes);
                    UpdateRoutingInfoInDB(currentRoutes);
                    throw new CustomException(errStruct.errorCode, errStruct.errLogMessage);
                }
                
                // Built from currentRoutes, whose entries carry the node host and port of each
                // requested core; keyed by core name so that the succeeded subset can be picked
                // out later.
                Dictionary<string, SEDataSourceRouteEntry> coreNameToEntryMap = currentRoutes.routes
                    .SelectMany(route => route.entries)
                    .Where(entry => requestedCores.Contains(entry.coreName))
                    .ToDictionary(entry => entry.coreName, entry => entry);

                List<string> succeededCores = null;
                // Takes a commit point on each core through its own node. Its response replaces
                // the one built above, so on success the caller gets its per-core statuses, and on
                // failure its 15805 error is what this method returns, without throwing.
                response = GetOrReleaseCommitPointForCores(coreNameToEntryMap.Values.ToList(), IndexScalingConstants.CommitRequestType.get_commit_point, ref succeededCores);

                if(response.err?.errorCode > 0)
                {
                    // The commit call stops at the first failing node, so succeededCores holds
                    // only cores from nodes handled up to that point. Those commit points are
                    // released before the routes are rolled back, and the release result is
                    // ignored.
                    if (succeededCores?.Count > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl("IndexScaling:PerformPreConfigure", 1, $"Failed to get commit point for few cores, releasing commit point for succeeded cores [{string.Join(",", succeededCores)}]");

                        Dictionary<string, SEDataSourceRouteEntry> succeededCoreNameToEntryMap = coreNameToEntryMap
                                                                    .Where(entry => succeededCores.Contains(entry.Key))
                                                                    .ToDictionary(entry => entry.Key, entry => entry.Value);

                        List<string> dummyCoresList = null;
                        GetOrReleaseCommitPointForCores(succeededCoreNameToEntryMap.Values.ToList(),
                            IndexScalingConstants.CommitRequestType.release_commit_point, ref dummyCoresList);
                    }
                    GlobalInitializer.getLogger().DebugLvl("IndexScaling:PerformPreConfigure", 1, $"Failed to get commit points for cores, performing rollback");
                    UpdateRoutingInfoInNodes(serversList, currentRoutes);
                    UpdateRoutingInfoInDB(currentRoutes);
                }
            }
            catch (CustomException cEx)
            {
                GlobalInitializer.getLogger().DebugLvl("IndexScaling:PerformPreConfigure", 1, cEx.Message);
                response.err.errorCode = cEx.ErrorCode;
                response.err.errLogMessage = cEx.Message;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("IndexScaling:PerformPreConfigure", ex);
                response.err.errorCode = 1003;
                response.err.errLogMessage = $"Unknown error occured while performing preconfigure";
            }
            GlobalInitializer.getLogger().DebugLvl("IndexScaling:PerformPreConfigure", 1, $"Preconfigure phase of index scaling finished");
            return response;
        }

        /// <summary>
        /// Second phase, run after the index folders were copied. It releases the commit points and
        /// moves each core whose copy did not fail. It then records per-core results on the job,
        /// marks the routes with attribute bit 2 and, if at least one core moved, syncs the index
        /// server's stats. No step after the ping check is rolled back; failed cores are reported
        /// in the response, whose err is 15807 from DoCoreManipulations when any core failed,
        /// unless a later step throws.
        /// </summary>
        private ScaleIndexResp PerformPostConfigure(ScaleIndexReq scaleReq)
        {
            Error errStruct = null;
            ScaleIndexResp response = new ScaleIndexResp() { coresInfo = new List<ScaleIndexCoreInfo>(), err = new Error() };
            GlobalInitializer.getLogger().DebugLvl("IndexScaling:PerformPostConfigure", 1, $"Request received to perform postconfigure phase of index scaling");
            try
            {
                if (scaleReq.indexServerClient == null || scaleReq.indexServerClient.clientId == 0)
                {
                    throw new CustomException(1001, $"Index server client information is missing");
                }

                if (scaleReq.sourceClient == null || scaleReq.sourceClient.clientId == 0)
                {
                    throw new CustomException(1001, $"Source client information is missing");
                }

                if (scaleReq.destinationClient == null || scaleReq.destinationClient.clientId == 0)
                {
                    throw new CustomException(1001, $"Destination client information is missing");
                }

                // A null list and an empty list both fail, because null > 0 is false.
                if (!(scaleReq.coresInfo?.Count > 0))
                {
                    throw new CustomException(1001, $"Cores information not provided");
                }

                int cloudId = AnalyticsEngineImpl.GetCloudIdByIndexServerClientId(scaleReq.indexServerClient.clientId);
                if (cloudId == 0)
                {
                    throw new CustomException(1001, $"Cannot retrieve cloudId for the given index server client id {scaleReq.indexServerClient.clientId}");
                }
                List<CIServer> serversList = AnalyticsEngineImpl.GetServers(cloudId);
                if (serversList?.Count == 0)
                {
                    throw new CustomException(1001, $"Cannot retrieve severs for the cloud id {cloudId}");
                }
                serversList = serversList?
                  .GroupBy(ciServer => ciServer.cIServerURL)
                  .Select(ciServerGroup => ciServerGroup.First())
                  .ToList();

                errStruct = DoPingCheck(serversList);
                if (errStruct?.errorCode > 0)
                {
                    throw new CustomException(errStruct.errorCode, errStruct.errLogMessage);
                }

                // Matches the source and destination by clientId among the deduplicated servers;
                // if several servers share a clientId, the last one wins. Because of the else, a
                // destination equal to the source is never matched, so that case ends in the
                // destination error below.
                CIServer sourceCiServer = null, destinationCiServer = null;
                foreach (CIServer ciServer in serversList)
                {
                    if (ciServer.clientId == scaleReq.sourceClient.clientId)
                    {
                        sourceCiServer = ciServer;
                    }
                    else if (ciServer.clientId == scaleReq.destinationClient.clientId)
                    {
                        destinationCiServer = ciServer;
                    }
                }
                if (sourceCiServer == null)
                {
                    throw new CustomException(1001, $"Could not fetch index server information for source client [{scaleReq.sourceClient.clientId}]");
                }
                if (destinationCiServer == null)
                {
                    throw new CustomException(1001, $"Could not fetch index server information for destination client [{scaleReq.destinationClient.clientId}]");
                }

                // coresToManipulate skips cores whose copy the request reports as failed.
                // allCoreNames and the folder map cover every requested core, so all of them get
                // their commit points released and a result reported. Dictionary.Add throws on a
                // repeated core name, which surfaces as error 1003.
                List<string> allCoreNames = new List<string>();
                List<string> coresToManipulate = new List<string>();
                Dictionary<string, Tuple<string, string>> coreToIndexFoldersMap = new Dictionary<string, Tuple<string, string>>();
                foreach (ScaleIndexCoreInfo coreResult in scaleReq.coresInfo)
                {
                    if (coreResult.coreStatus != EJobStatus.failed)
                    {
                        coresToManipulate.Add(coreResult.coreName);
                    }
                    allCoreNames.Add(coreResult.coreName);
                    coreToIndexFoldersMap.Add(coreResult.coreName, Tuple.Create(coreResult.srcFolder, coreResult.destFolder));
                }

                dbDatasourceHandler dbHandler = new dbDatasourceHandler();
                // Fetches each core's stored metadata for the cloud, including coreId, schemaType
                // and computedCoreName; a database error becomes 15806.
                GetCollectionsResp dbCoresResult = dbHandler.GetCoresInformation(cloudId, allCoreNames);
                if (dbCoresResult.error?.errorCode > 0)
                {
                    throw new CustomException(15806, dbCoresResult.error.errLogMessage);
                }

                GlobalInitializer.getLogger().DebugLvl("IndexScaling:PerformPostConfigure", 1, $"Release commit point of cores [{string.Join(",", allCoreNames)}] sent in the request");

                // A release request needs only host, port and core name. So synthetic entries are
                // built that point every requested core at the source server's basePort, forming
                // one node group. The release covers all requested cores, failed ones included.
                List<SEDataSourceRouteEntry> requestedCoresEntry = allCoreNames.Select(coreName => new SEDataSourceRouteEntry()
                {
                    routeNode = new SEDataSourceRouteNode()
                    {
                        clientEntity = new ClientEntity()
                        {
                            hostName = sourceCiServer.hostName
                        },
                        portNumber = sourceCiServer.basePort
                    },
                    coreName = coreName
                }).ToList();

                List<string> dummy = null;
                // The release result is ignored; the phase goes on regardless.
                GetOrReleaseCommitPointForCores(requestedCoresEntry, IndexScalingConstants.CommitRequestType.release_commit_point, ref dummy);

                // DoCoreManipulations fills this with the coreId of every core that finished
                // without error.
                List<int> successfulCoreIds = null;
                // Only whether it is non-empty matters below.
                response = DoCoreManipulations(dbCoresResult.collections, coreToIndexFoldersMap, coresToManipulate, sourceCiServer, destinationCiServer, ref successfulCoreIds);

                // The job update carries only the name and status of each core from the
                // manipulation results, so cores are reported under computedCoreName.
                ScaleIndexReq updateScalingJobRequest = new ScaleIndexReq()
                {
                    jobId = scaleReq.jobId,
                    coresInfo = response.coresInfo.Select(coreInfo => new ScaleIndexCoreInfo()
                    {
                        coreName = coreInfo.coreName,
                        coreStatus = coreInfo.coreStatus
                    }).ToList(),
                    indexServerClient = scaleReq.indexServerClient,
                    destinationClient = scaleReq.destinationClient
                };
                GlobalInitializer.getLogger().DebugLvl("IndexScaling:PerformPostConfigure", 1, $"Updating the job metadata to the participating cores");
                // Its return value is not checked.
                dbHandler.UpdateIndexScalingResults(updateScalingJobRequest);

                // Routes are fetched again rather than reused from pre-configure, so they reflect
                // the database as it stands now; this throws 15803 if any requested core has lost
                // its route.
                var currentRoutes = GetDataSourceRoutingInfo(scaleReq);
                currentRoutes.routes.ForEach((SEDataSourceRoutesFDS route) =>
                {
                    route.entries.ForEach((SEDataSourceRouteEntry entry) =>
                    {
                        if (allCoreNames.Contains(entry.coreName))
                        {
                            // Bit 2 is ORed in for every requested core, whether it failed or not;
                            // an entry left at 1 by pre-configure becomes 3, and one at 0 becomes
                            // 2.
                            entry.attribute |= 2;
                        }
                    });
                });

                // Database first, then nodes, with both results ignored.
                UpdateRoutingInfoInDB(currentRoutes);
                UpdateRoutingInfoInNodes(serversList, currentRoutes);

                // The stats sync is skipped when every core failed.
                if (successfulCoreIds?.Count > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("IndexScaling:PerformPostConfigure", 1, $"performing sync of index server with clientId [{scaleReq.indexServerClient.clientId}] stats");
                    dmCloud cloudDBHandler = new dmCloud();
                    cloudDBHandler.SyncIndexServerStats(scaleReq.indexServerClient.clientId);
                }
            }
            catch (CustomException cEx)
            {
                GlobalInitializer.getLogger().DebugLvl("IndexScaling:PerformPostConfigure", 1, cEx.Message);
                response.err.errorCode = cEx.ErrorCode;
                response.err.errLogMessage = cEx.Message;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("IndexScaling:PerformPostConfigure", ex);
                response.err.errorCode = 1003;
                response.err.errLogMessage = $"Unknown error occured while performing post configure";
            }
            GlobalInitializer.getLogger().DebugLvl("IndexScaling:PerformPostConfigure", 1, $"Postconfigure phase of index scaling finished");
            return response;
        }

        /// <summary>
        /// Loops over the cores returned by the database, not over the request. Each core whose
        /// copy succeeded is created on the destination and its document counts are compared. On a
        /// match the source core is deleted; on a mismatch the destination core is deleted but its
        /// data directory is kept. Every core gets a result entry with its folders, and any failure
        /// sets 15807 listing the failed names. coreName selects and keys the cores, while
        /// computedCoreName is what goes to the servers and into the result.
        /// </summary>
        private ScaleIndexResp DoCoreManipulations(List<SECollectionInfo> coresInfo, Dictionary<string, Tuple<string, string>> coreToIndexFoldersMap, 
            List<string> coresToManipulate, CIServer sourceCiServer, CIServer destinationCiServer, ref List<int> successfulCoreIds)
        {
            ScaleIndexResp resp = new ScaleIndexResp() { coresInfo = new List<ScaleIndexCoreInfo>(), err = new Error() };
            // Assigned fresh here, so the caller's list is replaced even when no core succeeds.
            successfulCoreIds = new List<int>();

            List<string> failedCoreNames = new List<string>();
            bool hasFailures = false;

            foreach (SECollectionInfo coreInfo in coresInfo)
            {
                ScaleIndexCoreInfo coreResult = new ScaleIndexCoreInfo()
                {
                    coreName = coreInfo.computedCoreName,
                    coreStatus = EJobStatus.success,
                    err = new Error()
                };
                
                // Cores left out of coresToManipulate make no server calls and fall to the else
                // branch with 15809.
                if (coresToManipulate.Contains(coreInfo.coreName))
                {
                    //create the core with meta data obtained from the database on destination client
                    string reqUrl = HttpUtil.CombineUrl(destinationCiServer.cIServerURL, "/solr/servlets/collection");
                    
                    //derive additional params for collection creation as per the schema version
                    NameValueCollection paramsList = new NameValueCollection
                    {
                        { "type", SeaConstants.RequestType.CREATECORE.ToString() },
                        { "corename", coreInfo.computedCoreName }
                    };
                    // Adds parameters that depend on the core's schemaType to the create request.
                    AdditionalParamsForCollectionCreation(paramsList, coreInfo.schemaType);

                    int status = -1;
                    string errMsg = string.Empty;
                    // Creation goes over HTTP GET. A failure ends work on this core with 15808 and
                    // no delete is tried, so the source core stays in place.
                    if (!ParseCollectionRestResp(HttpUtil.Get(reqUrl, paramsList, ref errMsg), ref status, ref errMsg))
                    {
                        //core creation failed on destination client
                        GlobalInitializer.getLogger().DebugLvl("IndexScaling:DoCoreManipulations", 1, $"Core [{coreInfo.computedCoreName}] creation failed on destination client. Reason : {errMsg}");
                        coreResult.coreStatus = EJobStatus.failed;
                        coreResult.err.errorCode = 15808;
                        coreResult.err.errLogMessage = $"Failed to create core on the client {destinationCiServer.clientName}";
                    }
                    else
                    {
                        //compare the docs count and delete the core from source client
                        string deleteRequrl = string.Empty;
                        // The same delete parameters serve either side; only the URL and the
                        // deleteDataDir flag differ.
                        paramsList = new NameValueCollection
                        {
                            { "type", SeaConstants.RequestType.DELETECORE.ToString() },
                            { "corename", coreInfo.computedCoreName }
                        };
                        if (!ValidateTotalDocsCount(coreInfo.computedCoreName, sourceCiServer, destinationCiServer))
                        {
                            //delete core on destination
                            GlobalInitializer.getLogger().DebugLvl("IndexScaling:DoCoreManipulations", 1, $"The number of documents do not match, deleting the core [{coreInfo.computedCoreName}] on destination" +
                                $" client but retaining the index directory");
                            deleteRequrl = HttpUtil.CombineUrl(destinationCiServer.cIServerURL, "/solr/servlets/collection");
                            // deleteDataDir=false removes the destination core but keeps its index
                            // directory on disk. The failure code is set before the delete runs,
                            // so a failed delete afterwards does not overwrite it.
                            paramsList.Add("deleteDataDir", "false");

                            coreResult.coreStatus = EJobStatus.failed;
                            coreResult.err.errorCode = 15809;
                            coreResult.err.errLogMessage = "Docs count mismatch between cores on source and destination client";
                        }
                        else
                        {
                            //delete core on source client
                            GlobalInitializer.getLogger().DebugLvl("IndexScaling:DoCoreManipulations", 1, $"The number of documents match, deleting the core [{coreInfo.computedCoreName}] on source client");
                            // Equal counts lead here; for example, 1200 documents on both sides
                            // means the source core is removed.
                            deleteRequrl = HttpUtil.CombineUrl(sourceCiServer.cIServerURL, "/solr/servlets/collection");
                        }
                        // errMsg is reset so that only the delete call's message is logged; the
                        // errorCode test in the condition lets a failed destination delete keep
                        // its 15809.
                        errMsg = string.Empty;
                        // A failed delete on the source leaves the core on both clients, so it is
                        // marked failed.
                        if (!ParseCollectionRestResp(HttpUtil.Get(deleteRequrl, paramsList, ref errMsg), ref status, ref errMsg) && coreResult.err.errorCode == 0)
                        {
                            GlobalInitializer.getLogger().DebugLvl("IndexScaling:DoCoreManipulations", 1, $"Core [{coreInfo.computedCoreName}] deletion failed on source client. Reason : {errMsg}");
                            coreResult.coreStatus = EJobStatus.failed;
                            coreResult.err.errorCode = 15808;
                            coreResult.err.errLogMessage = $"Failed to delete core on the client {sourceCiServer.clientName}";
                        }
                    }
                }
                else
                {
                    coreResult.coreStatus = EJobStatus.failed;
                    coreResult.err.errorCode = 15809;
                    coreResult.err.errLogMessage = "Core marked as failed since copying of index folders wasn't successful";
                }
                
                // A core counts as successful only with errorCode 0; failures are listed by
                // coreName, while result entries use computedCoreName.
                if(coreResult.err.errorCode == 0)
                {
                    successfulCoreIds.Add(coreInfo.coreId);
                }
                else
                {
                    failedCoreNames.Add(coreInfo.coreName);
                    hasFailures = true;
                }
                // Folder paths come from the request by coreName and are echoed back on the
                // result.
                var paths = coreToIndexFoldersMap[coreInfo.coreName];
                coreResult.srcFolder = paths.Item1;
                coreResult.destFolder = paths.Item2;
                resp.coresInfo.Add(coreResult);
            }

            // One failed core is enough to set the overall error, while successful cores keep
            // their success entries alongside it.
            if(hasFailures)
            {
                resp.err.errorCode = 15807;
                resp.err.errLogMessage = $"Core manipulations failed for cores [{string.Join(",", failedCoreNames)}]";
            }
            return resp;
        }

        /// <summary>
        /// Runs a match-all query with rows=0 on the same core on both servers, so Solr returns
        /// only the count. It reads response.numFound from each JSON reply and returns true only
        /// when the counts are equal. Any HTTP error text or exception yields false, which the
        /// caller treats as a mismatch. A reply without numFound leaves its count at 0. For
        /// example, source 1200 and destination 1199 gives false.
        /// </summary>
        private bool ValidateTotalDocsCount(string coreName, CIServer sourceCiServer, CIServer destinationCiServer)
        {
            bool isValid = false;
            string error = string.Empty;
            NameValueCollection paramsList;
            string queryResult = null;
            Int64 destCountOfDocs = 0;
            Int64 sourceCountOfDocs = 0;

            try
            {
                paramsList = new NameValueCollection()
                {
                    { "q", "*:*" },
                    { "rows", "0" },
                    { "wt", "json" }
                };

                // The destination is queried first; HttpUtil.Get reports failure through the error
                // string, which decides the outcome here rather than the reply body.
                queryResult = HttpUtil.Get(HttpUtil.CombineUrl(destinationCiServer.cIServerURL, $"/solr/{coreName}/select"), paramsList, ref error);
                if (!string.IsNullOrEmpty(error))
                {
                    GlobalInitializer.getLogger().DebugLvl("IndexScaling:ValidateTotalDocsCount", 1, $"Failed to get total docs count from core [{coreName}] on destination client" +
                        $" [{destinationCiServer.clientId}]. Reason : {error}");
                    return isValid;
                }

                // A body that is not valid JSON makes JObject.Parse throw, which the catch below
                // turns into false.
                JObject resp = JObject.Parse(queryResult);
                if (resp != null && resp["response"] != null && resp["response"]["numFound"] != null)
                {
                    destCountOfDocs = Convert.ToInt64(resp["response"]["numFound"] ?? "0");
                }

                // Reset so that the destination call's error is not mistaken for a source failure.
                error = string.Empty;
                queryResult = HttpUtil.Get(HttpUtil.CombineUrl(sourceCiServer.cIServerURL, $"/solr/{coreName}/select"), paramsList, ref error);
                if (!string.IsNullOrEmpty(error))
                {
                    GlobalInitializer.getLogger().DebugLvl("IndexScaling:ValidateTotalDocsCount", 1, $"Failed to get total docs count from core [{coreName}] on source client" +
                        $" [{sourceCiServer.clientId}]. Reason : {error}");
                    return isValid;
                }

                resp = JObject.Parse(queryResult);
                if (resp != null && resp["response"] != null && resp["response"]["numFound"] != null)
                {
                    sourceCountOfDocs = Convert.ToInt64(resp["response"]["numFound"] ?? "0");
                }

                GlobalInitializer.getLogger().DebugLvl("IndexScaling:ValidateTotalDocsCount", 1, $"Total docs count for core [{coreName}] on source [{sourceCiServer.clientId}]" +
                    $" is {sourceCountOfDocs} and destination [{destinationCiServer.clientId}] is {destCountOfDocs}");

                if (sourceCountOfDocs == destCountOfDocs)
                {
                    isValid = true;
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("IndexScaling:ValidateTotalDocsCount", ex);
            }

            return isValid;
        }

        /// <summary>
        /// Sends a backup start (get) or complete (release) request per node for the given cores
        /// and collects per-core statuses. Entries are grouped by node URL, with one POST per
        /// group. The first failing group ends the call with 15805, and later groups are never
        /// sent. succeededCores is always replaced and holds every core reported with code 0 up to
        /// that point, which lets the caller release just those.
        /// </summary>
        private ScaleIndexResp GetOrReleaseCommitPointForCores(List<SEDataSourceRouteEntry> routeEntries, IndexScalingConstants.CommitRequestType reqType, ref List<string> succeededCores)
        {
            ScaleIndexResp response = new ScaleIndexResp() { coresInfo = new List<ScaleIndexCoreInfo>(), err = new Error() };
            succeededCores = new List<string>();

            // A null or empty list returns success with empty lists and makes no calls.
            if (routeEntries?.Count > 0)
            {
                List<string> failedCoreNames = new List<string>();
                string requestType = string.Empty;
                if(reqType == IndexScalingConstants.CommitRequestType.get_commit_point)
                {
                    requestType = IndexScalingConstants.ADMIN_BACKUP_START_CREATE_COMMIT;
                }
                else if(reqType == IndexScalingConstants.CommitRequestType.release_commit_point)
                {
                    requestType = IndexScalingConstants.ADMIN_BACKUP_COMPLETE;
                }
                
                List<IGrouping<string, SEDataSourceRouteEntry>> coreGrpsPerNode = routeEntries.GroupBy(entry => $"http://{entry.routeNode.clientEntity.hostName}" +
                                                                                                $":{entry.routeNode.portNumber}/solr").ToList();
                foreach(var coresGroup in coreGrpsPerNode)
                {
                    try
                    {
                        // The request body reuses the SolrBackUpResponse type, listing each core
                        // with its node URL.
                        SolrBackUpResponse backupGenerationRequest = new SolrBackUpResponse()
                        {
                            dataCollections = coresGroup.Select(entry => new BackUpCollectionInfo()
                                                         {
                                                             coreName = entry.coreName,
                                                             nodeUrl = coresGroup.Key
                                                         })
                                                         .ToList()
                        };

                        string reqPath = HttpUtil.CombineUrl(coresGroup.Key, requestType);
                        string errMsg = null;
                        string status = HttpUtil.Post(reqPath, XMLEncoder.encode(backupGenerationRequest), "application/xml", ref errMsg, true, false);

                        // A transport error or an empty reply fails the whole call at once, before
                        // any per-core status is read.
                        if (!string.IsNullOrEmpty(errMsg) || string.IsNullOrEmpty(status))
                        {
                            GlobalInitializer.getLogger().DebugLvl("IndexSacling:GetOrReleaseCommitPointForCores", 1, errMsg ?? "Failure to perofrm commit operation for cores");
                            response.err.errorCode = 15805;
                            response.err.errLogMessage = errMsg ?? "Failure to perofrm commit operation for cores";
                            return response;
                        }

                        SolrIndexBackup statusResp = new SolrIndexBackup();
                        XMLDecoder.ReadXml(status, statusResp);

                        // Only a negative top-level errorCode counts as failure here; a missing
                        // error element passes, since null < 0 is false.
                        if (statusResp.error?.errorCode < 0)
                        {
                            GlobalInitializer.getLogger().DebugLvl("IndexSacling:GetOrReleaseCommitPointForCores", 1, $"Failure to perform commit operation : {statusResp.error.errorMessage}");
                            response.err.errorCode = 15805;
                            response.err.errLogMessage = $"Failure to perform commit operation : {statusResp.error.errorMessage}";
                            return response;
                        }

                        // A reply without indexFileList is accepted with no per-core entries, so
                        // its cores are counted neither as succeeded nor as failed.
                        if (statusResp.indexFileList?.Count > 0)
                        {
                            bool hasFailedCores = false;
                            foreach (var indexFile in statusResp.indexFileList)
                            {
                                ScaleIndexCoreInfo coreStatus = new ScaleIndexCoreInfo()
                                {
                                    coreName = indexFile.coreName,
                                    err = new Error()
                                    {
                                        errorCode = indexFile.status?.errorCode ?? 0,
                                        errLogMessage = indexFile.status?.errorCode != 0 ? indexFile.status?.errorMessage : null
                                    }
                                };

                                // A null status counts as failure because null != 0 is true.
                                if (indexFile.status?.errorCode != 0)
                                {
                                    GlobalInitializer.getLogger().DebugLvl("IndexSacling:GetOrReleaseCommitPointForCores", 1,
                                        $"Core {indexFile.coreName} failed with error code [{indexFile.status?.errorCode}] and message [{indexFile.status?.errorMessage}]");
                                    // Any failed core ends the whole call with error 15805.
                                    hasFailedCores = true;
                                    failedCoreNames.Add(indexFile.coreName);
                                    coreStatus.coreStatus = EJobStatus.failed;
                                }
                                else
                                {
                                    succeededCores.Add(indexFile.coreName);
                                    coreStatus.coreStatus = EJobStatus.success;
                                }
                                response.coresInfo.Add(coreStatus);
                            }

                            // The whole group is read before returning, so succeededCores also
                            // includes the good cores of this failing group.
                            if (hasFailedCores)
                            {
                                response.err.errorCode = 15805;
                                response.err.errLogMessage = $"Failed to perform commit for cores {string.Join(",", failedCoreNames)}";
                                return response;
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        // An exception for one group ends the call like any other failure, leaving
                        // later groups unsent.
                        GlobalInitializer.getLogger().logException("IndexSacling:GetOrReleaseCommitPointForCores", ex);
                        response.err.errorCode = 15805;
                        response.err.errLogMessage = "Failed to perform commit operation for cores";
                        return response;
                    }
                }
            }
            
            return response;
        }

        /// <summary>
        /// Fetches the routes of the requested cores from the source client, identified by
        /// clientName, and requires each core to appear in at least one entry; otherwise it throws
        /// 15803 naming the missing ones. It returns the reply's full routes object, so callers
        /// filter its entries by core name.
        /// </summary>
        private SEDataSourceRoutes GetDataSourceRoutingInfo(ScaleIndexReq scaleReq)
        {
            if(!(scaleReq.coresInfo?.Count > 0))
            {
                throw new CustomException(1001, $"Cores information is missing from the request");
            }

            List<string> requestedCores = scaleReq.coresInfo.Select(coreInfo => coreInfo.coreName).ToList();

            SEGetDataSourceRoutesResp resp = dmClient.GetDataSourceRoutes(new SEGetDataSourceRoutesReq()
            {
                coreNames = requestedCores,
                clientEntity = new ClientEntity()
                {
                    clientName = scaleReq.sourceClient.clientName
                }
            });

            // A null reply or a positive error code is a failure; the reply's own message is used
            // when it has one.
            if (resp == null || resp.error?.errorCode > 0)
            {
                throw new CustomException(15803, resp?.error?.errLogMessage ?? "Failed to fetch routing information for given cores");
            }

            List<string> foundCores = new List<string>();
            if (resp.routes?.routes?.Count > 0)
            {
                foundCores = resp.routes.routes.SelectMany(route => route.entries)
                                    .Where(entry => requestedCores.Contains(entry.coreName))
                                    .Select(entry => entry.coreName).Distinct().ToList();
            }

            // A core that appears in two route groups is counted once.
            if(requestedCores.Count != foundCores.Count)
            {
                // For example, requesting c1, c2 and c3 with routes only for c1 and c3 gives the
                // message [c2]. A request naming the same core twice also fails here, because the
                // found names are distinct while the requested ones are not.
                List<string> missingCores = requestedCores.Except(foundCores).ToList();
                throw new CustomException(15803, $"Routing information missing for the cores [{string.Join(",", missingCores)}]");
            }
            
            return resp.routes;
        }
    }
}
