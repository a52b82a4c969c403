/*
 * Fetches all CI server records from the IndexingGateway over HTTP, parses the XML reply into
 * CIServer objects and caches the list so later calls skip the request. getCIServersByCloudId
 * filters that list by cloud id. Exceptions are logged, not rethrown.
 */
using CVCoreHttpClient;
using DM2ContentIndexingMsg;
using DM2WebLib.DM2Cache;
using System;
using System.Collections.Generic;
using System.Linq;
using XmlManagedMsg;
using static CVCoreHttpClient.CvHttpClient;

namespace com.pelvevel.biz.dataService
{
    public class CIServerImpl
    {
        private const string GET_ALL_CI_SERVERS = "IndexingGateway/GetAllCIServers";

        /// <summary>
        /// Returns null when the full list is unavailable, and an empty list when nothing matches.
        /// </summary>
        public static List<CIServer> getCIServersByCloudId(int cloudId)
        {
            var allIServers = CIServerImpl.GetAllCIServers();
            if (allIServers == null)
            {
                return null;
            }
            var results = allIServers.Where(s => s.cloudID == cloudId);

            if (results == null)
            {
                return null;
            }

            return results.ToList();
        }

        public static List<CIServer> GetAllCIServers()
        {
            const string LogName = "dmClient:GetAllCIServers";
            List<CIServer> returnedCIServers = null;
            try
            {
                // Lookup and Add share this literal key, not the endpoint path.
                var cachedCIServers = CacheImpl.Get("GET_ALL_CI_SERVERS", CacheImpl.CacheEntity.CIServers);
                // A cache miss, or a cached object of another type, leads to a fresh request.
                if (cachedCIServers == null || (returnedCIServers = cachedCIServers as List<CIServer>) == null)
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(LogName, 0, "Request to get all CI servers");
                    string responseXml = CvHttpClient.Get(GET_ALL_CI_SERVERS, true);

                    // A null or empty reply returns null and caches nothing.
                    if (!string.IsNullOrEmpty(responseXml))
                    {
                        var listingCIServers = new CIServers();
                        XMLDecoder.ReadXml(responseXml, listingCIServers);
                        if (listingCIServers != null)
                        {
                            returnedCIServers = new List<CIServer>();
                            foreach (var ciServer in listingCIServers.listOfCIServer)
                            {
                                returnedCIServers.Add(ciServer);
                            }
                            // An empty list is returned but not cached, so the next call requests
                            // again.
                            if (returnedCIServers.Count > 0)
                            {
                                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(LogName, 10, "Adding xml[{0}] to cache: ", responseXml);
                                CacheImpl.Add("GET_ALL_CI_SERVERS", returnedCIServers, CacheImpl.CacheEntity.CIServers);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The caller gets whatever returnedCIServers held when the failure occurred, which
                // is null if the failure came before the list was built.
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().logException(LogName, e);
            }

            return returnedCIServers;
        }
    }
}
