/*
 * Keeps one process-wide map of every data source's details so that subclient lookups for the data
 * source, its id, name, plan id, cloud id, push-only flag, configuration arguments and literal
 * properties do not reload the full list on each call. The GlobalEngineMap getter builds the map
 * lazily under a static lock. A successful build registers the SubClientDataSources cache entry
 * with CacheCallBack as its removal callback, and that callback disposes the map so the next
 * access rebuilds it. Every per-subclient getter goes through
 * GetDataSourceDetailsForSubClientIdWitRetry, which on a miss removes that entry and looks up once
 * more. Most getters log exceptions and return null, 0 or false instead of throwing.
 */
using DM2ContentIndexingMsg;
using AppMsg;
using DM2DNX.Utils;
using DM2WebDB;
using DM2WebLib.Utils;
using DM2WebLib.DM2Cache;
using System;
using System.Collections.Generic;
using System.Linq;
using com.pelvevel.biz.legacy;
using XmlManagedMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.common
{
    public class DataSourceImpl
    {
        /// <summary>
        /// Guards both the build in GlobalEngineMap and the reset in DeInitialize, so a reset
        /// cannot interleave with a build.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Set to true only when a build's map reports IsDataSourceMapInitialized, and back to
        /// false by DeInitialize; the getter reads it outside the lock only as a hint and checks it
        /// again inside.
        /// </summary>
        private static bool _isDSMapInitialized = false;
        /// <summary>
        /// Null before the first access and after each reset; otherwise the map most recently built
        /// by GlobalEngineMap.
        /// </summary>
        private static FlattenDataSourceDetailsInfo _globalDataSourceMap;
        /// <summary>
        /// Lifetime given to the cache entry that stands for the map, so a built map is kept for at
        /// most this long before its removal triggers a rebuild on next use.
        /// </summary>
        private const int DEFAULT_CACHE_TIMEOUT_InSeconds = 5400; //90 MINUTES
        /// <summary>
        /// Runs when the cache removes the SubClientDataSources entry; key and reason are only
        /// logged, and the map is reset whatever the reason, so expiry and an explicit Remove have
        /// the same effect.
        /// </summary>
        public static void CacheCallBack(object key, object value, DM2WebLib.DM2Cache.CvCacheCallbackWrapper.CvCacheRemovedReason reason)
        {
            GlobalInitializer.getLogger().DebugLvl(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod().Name, DM2Log.DEBUG_LEVEL_TWO, " Key - [{0}] removed with [{1}] resetting flatten structure", key, reason.ToString());
            DataSourceImpl.DeInitialize();
        }
        /// <summary>
        /// Disposing the old map clears its dictionaries, so a caller still holding that instance
        /// gets null from its lookups rather than stale data; the next GlobalEngineMap access
        /// builds a new instance.
        /// </summary>
        private static void DeInitialize()
        {
            lock (_lock)
            {
                // The map may never have been built, or a previous reset may already have cleared
                // it.
                _globalDataSourceMap?.Dispose();
                _globalDataSourceMap = null;
                _isDSMapInitialized = false;
                GlobalInitializer.getLogger().DebugLvl(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod().Name, DM2Log.DEBUG_LEVEL_TWO, "Invoked reset module.");
            }
        }
        private static FlattenDataSourceDetailsInfo GlobalEngineMap
        {
            get
            {
                // Double-checked so the map is built once under the lock, while reads that find it
                // already built take no lock. The map is read once, so a reset by another thread
                // cannot make this return null.
                FlattenDataSourceDetailsInfo map = _globalDataSourceMap;
                // After a failed build the flag stays false, so every access takes the lock and
                // constructs a new FlattenDataSourceDetailsInfo, reloading from the source each
                // time until one succeeds.
                if (!_isDSMapInitialized || map == null)
                {
                    lock (_lock)
                    {
                        // Checked again under the lock so that when several threads find no map at
                        // once, only the first builds it and the rest reuse its result.
                        if (!_isDSMapInitialized)
                        {
                            _globalDataSourceMap = new FlattenDataSourceDetailsInfo();
                            // The cache entry is registered only after a successful build. After a
                            // failed build the flag stays false, so the next access tries again.
                            // Until then this getter returns a map whose lookups give null.
                            if (_globalDataSourceMap.IsDataSourceMapInitialized)
                            {
                                _isDSMapInitialized = true;
                                // The stored value true is not read in this class; the entry
                                // serves as a timer, and its removal, by timeout or by the
                                // explicit Remove in the retry lookup, resets the map through
                                // CacheCallBack.
                                CacheImpl.AddToCustomEntity("SubClientDataSources", true, null, DEFAULT_CACHE_TIMEOUT_InSeconds, 0, new CvCacheCallbackWrapper.CvCacheRemoveCallback(CacheCallBack));
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl("DataSourceImpl:GetFlattenMap", DM2Log.DEBUG_LEVEL_ONE, "Could not initialize data source information");
                            }
                        }
                        // Read under the lock so the caller receives the instance this thread
                        // built or found, even if it is a failed build whose lookups give null.
                        map = _globalDataSourceMap;
                    }
                }
                return map;
            }
        }
        /// <summary>
        /// Returns the details for a subclient, or null when it is still absent after one forced
        /// reload or when an exception occurs.
        /// </summary>
        public static DataSourceDetailsInfo GetDataSourceDetailsForSubClientIdWitRetry(int subClientId)
        {
            const string functionName = "DataSourceImpl:GetDataSourceDetailsForSubClientIdWitRetry()";
            DataSourceDetailsInfo dsInfo = null;
            try
            {
                // This access may itself build the map if it was never built or was reset.
                dsInfo = GlobalEngineMap.GetDataSourceDetailsForSubClientId(subClientId);

                if (dsInfo == null)
                {
                    // Example: subclient 42 is not in the map, so the entry is removed,
                    // CacheCallBack resets the map, and the next GlobalEngineMap access reloads
                    // every data source; if 42 is still absent, null is returned. Each miss for an
                    // unknown subclient therefore costs a full reload.
                    CacheImpl.Remove("SubClientDataSources");
                    //To avoid inifinite loop 
                    dsInfo = GlobalEngineMap.GetDataSourceDetailsForSubClientId(subClientId);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one during a rebuild, is logged and the caller gets null.
                LogUtil.getLogger().logException(functionName, ex);
            }

            return dsInfo;
        }

        /// <summary>
        /// Callers pass a non-null value; version and type are fixed values here and do not come
        /// from the data source.
        /// </summary>
        private static CIServer DataSourceDetailsInfoToCIServer(DataSourceDetailsInfo ds)
        {
            return new CIServer()
            {
                cloudID = ds.cloudID,
                cIServerURL = ds.cIServerURL,
                clientId = ds.clientId,
                clientName = ds.clientName,
                basePort = ds.basePort,
                hostName = ds.hostName,
                version = "",// Not Supported,
                type = SearchProvider.DNXSEARCH, // Hard-coded to DNXSEARCH,
                engineName = ds.engineName,
                serverType = ds.serverType,
                indexServerClientId = ds.indexServerClientId,
                internalCloudName = ds.internalCloudName,
                dataSourceId = ds.dataSourceId
            };
        }

        /// <summary>
        /// Retrieves the DataSource associated with the subclient
        /// </summary>
        /// <param name="subClientId"></param>
        /// <returns>DataSource info</returns>
        public static List<CIServer> GetDataSourceBySubClient(int subClientId)
        {
            // Returns a one-element list when the subclient has a data source and null, not an
            // empty list, when it has none.
            const string functionName = "DataSourceImpl:GetDataSourceBySubClient()";
            List<CIServer> ciSrvs = null;
            try
            {
                DataSourceDetailsInfo dsInfo = DataSourceImpl.GetDataSourceDetailsForSubClientIdWitRetry(subClientId);

                if (dsInfo != null)
                {
                    ciSrvs = new List<CIServer>();
                    ciSrvs.Add(DataSourceDetailsInfoToCIServer(dsInfo));
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is written, and at a debug level, unlike the other
                // getters that log the full exception.
                LogUtil.getLogger().DebugLvl(functionName, DM2Log.DEBUG_LEVEL_TWO, "Unable to get data source details for subclient {0}, error message [{1}]", subClientId, ex.Message);
            }
            return ciSrvs;
        }

        /// <summary>
        /// Parses the data source's CaConfig, a JSON array of objects with a task name and an
        /// arguments array, into task-to-arguments pairs and returns the entry for
        /// caconfigPropName. Example: [{"task":"t1","arguments":["a","b"]}] with name "t1" gives
        /// "a,b". The pairs are rebuilt on every call.
        /// </summary>
        public static string GetDataSourceCaConfigProperty(int subClientId, string caconfigPropName)
        {
            const string functionName = "DataSourceImpl:GetDataSourceCaConfigProperty()";
            string propValue = null;

            try
            {
                DataSourceDetailsInfo dsInfo = DataSourceImpl.GetDataSourceDetailsForSubClientIdWitRetry(subClientId);

                if (dsInfo != null && !String.IsNullOrWhiteSpace(caconfigPropName))
                {
                    string caconfigStr = dsInfo.CaConfig;
                    Dictionary<string, string> caConfigMap = null;
                    if (!String.IsNullOrWhiteSpace(caconfigStr))
                    {
                        // Invalid JSON, or a top-level value that is not an array, throws here and
                        // is caught below, giving null.
                        JArray caconfigJa = JArray.Parse(caconfigStr);
                        if (caconfigJa.Count > 0)
                        {
                            caConfigMap = new Dictionary<string, string>();
                            foreach (JToken jo in caconfigJa)
                            {
                                // An array element that is not an object fails this cast, and the
                                // whole call returns null through the catch.
                                JObject jop = (JObject)jo;
                                JToken jvalues = jop["arguments"];
                                // Entries whose arguments value is missing or not an array are
                                // skipped, so their task cannot be found.
                                if (jvalues is JArray)
                                {
                                    // A repeated task name keeps the later entry's arguments; a
                                    // missing task name throws, and the catch returns null for the
                                    // whole call.
                                    caConfigMap[(string)jop["task"]] = String.Join(",", ((JArray)jvalues).Select((jv) => ((string)jv)).ToArray());
                                }
                            }
                        }
                        else
                        {
                            // Reached when the configuration is an empty JSON array.
                            LogUtil.getLogger().DebugLvl("DataSourceImpl:GetDataSourceDetailsAndPopulateMaps()", DM2Log.DEBUG_LEVEL_ONE, "Failed to parse caconfig {0} for subclient {1}", caconfigStr, subClientId);
                        }
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl("DataSourceImpl:GetDataSourceDetailsAndPopulateMaps()", DM2Log.DEBUG_LEVEL_TWO, "Empty caconfig for subclient {0}", subClientId);
                    }
                    // With a blank or empty configuration the map is null and the result stays
                    // null; the lookup is case-sensitive.
                    caConfigMap?.TryGetValue(caconfigPropName, out propValue);
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(functionName, ex);
            }
            return propValue;
        }

        /// <summary>
        /// Returns the parsed literal properties of the subclient's data source, or null when there
        /// is no data source or nothing usable could be parsed.
        /// </summary>
        public static Dictionary<string, string> GetLiteralProperties(int subClientId)
        {
            DataSourceDetailsInfo dsInfo = DataSourceImpl.GetDataSourceDetailsForSubClientIdWitRetry(subClientId);
            Dictionary<string, string> propsMap = null;
            if (dsInfo != null)
            {
                propsMap = GetLiteralProperties(dsInfo.LiteralProperties);
            }
            if (propsMap == null)
            {
                LogUtil.getLogger().DebugLvl("DataSourceImpl:GetLiteralProperties(int)", DM2Log.DEBUG_LEVEL_FIVE, "Empty literalproperties for subclient {0}", subClientId);
            }
            return propsMap;
        }

        /// <summary>
        /// Decodes literalPropsStr as serialized XML and turns its name/value pairs into a
        /// dictionary. Returns null for blank input, for a decode failure, or when the decoded
        /// object's runtime type is not exactly NameValueMaps.
        /// </summary>
        public static Dictionary<string, string> GetLiteralProperties(string literalPropsStr)
        {
            Dictionary<string, string> propsMap = null;
            try
            {
                if (!String.IsNullOrWhiteSpace(literalPropsStr))
                {
                    Object ob = (new CVXMLDecoder()).UnserializeObject(literalPropsStr);
                    if (ob.GetType() == typeof(NameValueMaps))
                    {
                        propsMap = new Dictionary<string, string>();
                        foreach (NameValueMap nv in ((NameValueMaps)ob).nameValues)
                        {
                            // Pairs with a blank name or value are dropped, so the result can be
                            // an empty dictionary rather than null; a repeated name keeps the
                            // later value.
                            if (!String.IsNullOrWhiteSpace(nv.name) && !String.IsNullOrWhiteSpace(nv.value))
                            {
                                propsMap[nv.name] = nv.value;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("DataSourceImpl:GetLiteralProperties(string)", ex);
            }
            return propsMap;
        }
        /// <summary>
        /// Returns the dataSource for specified subClientId 
        /// </summary>
        /// <param name="subClientId"></param>
        /// <returns>dataSource for subClientId</returns>
        public static int GetDataSourceIdForSubClient(int subClientId)
        {
            const string functionName = "DataSourceImpl:GetDCPlanId()";
            int dsId = 0;
            try
            {
                DataSourceDetailsInfo dsInfo = DataSourceImpl.GetDataSourceDetailsForSubClientIdWitRetry(subClientId);

                if (dsInfo != null)
                {
                    dsId = dsInfo.dataSourceId;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(functionName, ex);
            }

            return dsId;
        }

        /// <summary>
        /// Returns the dataSource name for specified subClientId
        /// </summary>
        /// <param name="subClientId"></param>
        /// <returns>dataSource name for subClientId</returns>
        public static string GetDataSourceNameForSubClient(int subClientId)
        {
            string functionName = "DataSourceImpl:" + System.Reflection.MethodBase.GetCurrentMethod().Name + "()";
            string dsName = null;
            try
            {
                DataSourceDetailsInfo dsInfo = DataSourceImpl.GetDataSourceDetailsForSubClientIdWitRetry(subClientId);

                if (dsInfo != null)
                {
                    dsName = dsInfo.datasourceName;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(functionName, ex);
            }

            return dsName;
        }

        /// <summary>
        /// Returns the flag corresponding to metadata pushonly for specified subClientId
        /// </summary>
        /// <param name="subClientId"></param>
        /// <returns>flag of push only metadata for subClientId</returns>
        public static bool GetPushMetaDataOnlyForSubClient(int subClientId)
        {
            string functionName = "DataSourceImpl:" + System.Reflection.MethodBase.GetCurrentMethod().Name + "()";
            bool dsPushMetaFlag = false;
            try
            {
                DataSourceDetailsInfo dsInfo = DataSourceImpl.GetDataSourceDetailsForSubClientIdWitRetry(subClientId);

                if (dsInfo != null)
                {
                    dsPushMetaFlag = dsInfo.PushOnlyMetadata;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(functionName, ex);
            }

            return dsPushMetaFlag;
        }

        /// <summary>
        /// Returns 0 when the subclient has no data source or the lookup fails.
        /// </summary>
        public static int GetDCPlanId(int subClientId)
        {
            const string functionName = "DataSourceImpl:GetDCPlanId()";
            int dsDcPlanId = 0;
            try
            {
                DataSourceDetailsInfo dsInfo = DataSourceImpl.GetDataSourceDetailsForSubClientIdWitRetry(subClientId);

                if (dsInfo != null)
                {
                    dsDcPlanId = dsInfo.DCPlanId;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(functionName, ex);
            }

            return dsDcPlanId;
        }

        /// <summary>
        /// Returns 0 when the subclient has no data source or the lookup fails.
        /// </summary>
        public static int GetDCCloudId(int subClientId)
        {
            const string functionName = "DataSourceImpl:GetDCCloudId()";
            int dsCloudID = 0;
            try
            {
                DataSourceDetailsInfo dsInfo = DataSourceImpl.GetDataSourceDetailsForSubClientIdWitRetry(subClientId);

                if (dsInfo != null)
                {
                    dsCloudID = dsInfo.cloudID;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(functionName, ex);
            }

            return dsCloudID;
        }
        /// <summary>
        /// function to get all datasources
        /// </summary>
        public static DataSourceDetailsInfoList GetAllDataSources()
        {
            // Null when loading threw before the list was fetched. Dispose does not clear the
            // list, so a disposed instance still returns it.
            return DataSourceImpl.GlobalEngineMap.DsList;
        }
    }

    /// <summary>
    /// CALL Constructor to rebuild the maps!!!
    /// use DsList to retrieve the datasources whenever required
    /// </summary>
    internal class FlattenDataSourceDetailsInfo : IDisposable
    {
        /// <summary>
        /// Set only after both dictionaries have been filled, so an exception during loading leaves
        /// it false.
        /// </summary>
        private bool _isDSMapInitialized;
        // Map with subclientid as key and DataSource Details as value
        private Dictionary<int, DataSourceDetailsInfo> _appIdToDsInfoMap;
        // Map with software Datasource id as key and DataSource Details as value
        private Dictionary<int, DataSourceDetailsInfo> _dsIdToDsInfoMap;

        /// <summary>
        /// The list as loaded, kept so GetAllDataSources can return every data source, including
        /// ones left out of the dictionaries.
        /// </summary>
        private DataSourceDetailsInfoList _dsList;
        public bool IsDataSourceMapInitialized
        {
            get
            {
                return _isDSMapInitialized;
            }
        }
        /// <summary>
        /// Loads every data source in one call. If loading throws, the dictionaries are set to null
        /// and IsDataSourceMapInitialized stays false, so lookups on this instance give null.
        /// </summary>
        public FlattenDataSourceDetailsInfo()
        {
            const string funcName = "DataSourceImpl:FlattenDataSourceDetailsInfo()";
            try
            {
                if (!_isDSMapInitialized)
                {
                    _appIdToDsInfoMap = new Dictionary<int, DataSourceDetailsInfo>();
                    _dsIdToDsInfoMap = new Dictionary<int, DataSourceDetailsInfo>(); ;
                    // A null list or one without its entries set leaves both dictionaries empty,
                    // yet the instance still counts as initialized, so it is cached and every
                    // lookup misses until a reset.
                    GetDataSourceDetailsAndPopulateMaps();
                    _isDSMapInitialized = true;
                }
            }
            catch (Exception ex)
            {
                if (!_isDSMapInitialized)
                {
                    _appIdToDsInfoMap = null;
                    _dsIdToDsInfoMap = null;
                }
                LogUtil.getLogger().logException(funcName, ex);
            }
        }

        /// <summary>
        /// Loads every data source in one call and indexes each entry both by AppId, which serves
        /// as the subclient id, and by dataSourceId.
        /// </summary>
        private void GetDataSourceDetailsAndPopulateMaps()
        {
            _dsList = (new dmCloud()).GetDataSourceDetailsBySubclientId();

            if (_dsList != null)
            {
                if (_dsList.islistofDataSourceDetailsInfoSet == true)
                {
                    foreach (DataSourceDetailsInfo ld in _dsList.listofDataSourceDetailsInfo)
                    {
                        // Later entries with the same AppId overwrite earlier ones.
                        _appIdToDsInfoMap[ld.AppId] = ld;
                        // Later entries with the same dataSourceId overwrite earlier ones.
                        _dsIdToDsInfoMap[ld.dataSourceId] = ld;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the flag and both dictionaries so lookups on this instance give null; the list
        /// behind DsList is left in place.
        /// </summary>
        public void Dispose()
        {
            _isDSMapInitialized = false;
            _appIdToDsInfoMap = null;
            _dsIdToDsInfoMap = null;
            LogUtil.getLogger().DebugLvl("DataSourceImpl:~FlattenDataSourceDetailsInfo()", DM2Log.DEBUG_LEVEL_ONE, "Disposing module {0} ");
        }

        /// <summary>
        /// Retrieves the datasource properties by subclient id
        /// </summary>
        /// <param name="subClientId"></param>
        /// <returns></returns>
        public DataSourceDetailsInfo GetDataSourceDetailsForSubClientId(int subClientId)
        {
            DataSourceDetailsInfo dsInfo = null;
            // Gives null if the maps were cleared by Dispose or by a failed build.
            _appIdToDsInfoMap?.TryGetValue(subClientId, out dsInfo);
            return dsInfo;
        }

        /// <summary>
        /// Retrieves the datasource properties by software datasource id
        /// </summary>
        /// <param name="dsId"></param>
        /// <returns></returns>
        public DataSourceDetailsInfo GetDataSourceDetailsFor(int dsId)
        {
            // Null when the id is not present or the dictionaries have been cleared.
            DataSourceDetailsInfo dsInfo = null;
            _dsIdToDsInfoMap?.TryGetValue(dsId, out dsInfo);
            return dsInfo;
        }

        public DataSourceDetailsInfoList DsList { get { return _dsList; } }
    }
}
