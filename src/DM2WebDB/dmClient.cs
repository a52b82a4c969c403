/*
 * Looks up subclient, client, indexing and collection settings over HTTP and keeps most results in
 * the shared DM2Cache under string keys built from the ids passed in. Each lookup first reads the
 * cache and calls CvHttpClient only on a miss. The body that comes back is either parsed as plain
 * text (an int, a bool, an enum name) or decoded from XML into a message object, and most methods
 * store it only when the body is non-empty. A set of single-id getters share one static lock, and
 * many methods log exceptions and return a default. The client-detail helpers build on
 * FetchClientDetails and FetchSubclientDetails, throwing CustomException 1002 when those return
 * nothing. GetShardUrlsForMultinodeDatasources builds on GetDataSourceRoutes, and GetCIServer
 * builds its cache key with getKeyForCIServerLookup.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using AppMsg;
using CommonMsg;
using com.pelvevel.biz.common.utils;
using CVCoreHttpClient;
using CvEntitiesMsg;
using IdaMsg;
using DM2CollabLib;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2Cache = DM2WebLib.DM2Cache;
using DM2WebLib.DM2Cache;
using DM2WebLib.CustomGen;
using DM2WebLib.DM2TokenApi;
using DM2WebLib.IV2Cache;
using IV2Core;
using DM2IdxCliMsg;
using XmlManagedMsg;
using com.pelvevel.biz.legacy;
using DM2WebLib.Utils;
using System.Web;
using ntw;
using Newtonsoft.Json;
using SolrDNXConnector;
using System.Collections;
using System.Collections.Concurrent;
using System.Net.Http;
using Microsoft.AspNetCore.Http;
using System.Xml.Serialization;
using DM2Storage;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.IO.Compression;

namespace DM2WebDB
{
    #region 'Wrappers'
    /// <summary>
    /// The class declares no instance fields, so instances share state only through DM2Cache and
    /// the static lockObject. Any instance behaves the same, and the static members need no
    /// instance at all.
    /// </summary>
    public class dmClient
    {
        /// <summary>
        /// Relative endpoint paths handed to CvHttpClient. Each {n} placeholder is filled by
        /// string.Format with a subclient, user or client id, so if a placeholder is added or
        /// removed, every Format call that uses that constant must change with it.
        /// </summary>
        private const string GET_DELIMITER = "dblayer/GetDelimiter?subclientId={0}";
        private const string GET_BULK_DELETE_THREASHOLD = "dblayer/GetBulkDeleteThreshold?subclientId={0}";
        private const string GET_CASE_SENSITIVITY = "dblayer/GetCaseSensitivity?subclientId={0}";
        private const string GET_VM_DETAILS = "dblayer/VMDetails?subclientId={0}";
        private const string GET_ENABLE_PERMISSION = "dblayer/GetEnablePermissionCheck?subclientId={0}";
        private const string GET_EDGE_SUBCLIENT = "dblayer/GetEdgeDriveSubClient?userId={0}";
        private const string GET_INDEXING_CLIENT_TYPE = "dblayer/GetIndexingClientType?subclientId={0}";
        private const string GET_CI_SERVER = "dblayer/GetCIServer";
        /// <summary>
        /// {0} is the subclient id and {1} an operation code. The callers in this class pass 0 for
        /// the app type, 1 for data sources and 2 for the backup set id. For example, subclient 42
        /// with code 2 becomes IndexingGateway/SubClient/42/OperationType/2.
        /// </summary>
        private const string GET_OPERATION_TYPE_FOR_SUBCLIENT = "IndexingGateway/SubClient/{0}/OperationType/{1}";
        private const string GET_CIPREVIEWPATH_BY_SUBCLIENT_USER = "IndexingGateway/PreviewDetails/SubClient/{0}/userGuid/{1}";

        /// <summary>
        /// These collection endpoints receive an XML-encoded request in a POST, together with the
        /// UserId name-value parameter. The batch path takes a bulk request and returns a bulk
        /// response.
        /// </summary>
        private const string CREATE_COLLECTION = "indexing/uns/collection";
        private const string CREATE_COLLECTION_BATCH = "indexing/uns/collection/batch";
        private const string GET_SUBCLIENT_DETAILS = "IndexingGateway/GetSubclientDetails?subclientId={0}";
        private const string GET_CLIENT_DETAILS = "IndexingGateway/GetClientDetails?clientId={0}";
        private const string GET_IS_SUBCLIENT_VALID = "IndexingGateway/IsSubclientValid?subclientId={0}";
        private const string GET_DATASOURCE_ROUTES = "indexing/getdsroutes";
        /// <summary>
        /// {0} is the subclient id and {1} is the end time given to GetBkpJobCycleStartTime. Both
        /// values also go into that method's cache key.
        /// </summary>
        private const string GET_BKPJOB_CYCLE_START_TIME = "IndexingGateway/SubClient/{0}/BkpJobCycleStartTime/{1}";
        private const string GET_ENTITY_EXTRACTOR = "Entities/Action/Fetch";

        /// <summary>
        /// CreateDataSourceRoutes posts XML-encoded route definitions to this path.
        /// </summary>
        private const string CREATE_DATASOURCE_ROUTES = "indexing/CreateDataSourceRoutes";        

        /// <summary>
        /// Members take consecutive values starting from 0: r_name is 1, r_guid is 32 and
        /// r_instance is 33. Inserting or removing a member shifts the value of every member after
        /// it.
        /// </summary>
        public enum Columns
        {
            r_id = 0,
            r_name,
            r_desc,
            r_netHostName,
            r_OSId,
            r_OSName,
            r_hwId,
            r_hwName,
            r_licenses,
            r_bkpEnabled,
            r_rstEnabled,
            r_deleted,
            r_priority,
            r_clientFlag,
            r_isCommServer,
            r_encryption,
            r_rsaPubKey,
            r_rsaPriKeySF,
            r_releaseId,
            r_status,
            r_virtual,
            r_isLicensed,
            r_physClientId,
            r_physClientName,
            r_DCinstalled,
            r_evmgrcPort,
            r_commCellNumber,
            r_subClientId,
            r_clientId,
            r_bkpSetId,
            r_appTypeId,
            r_commcellId,
            r_guid,
            r_instance,
        };

        /// <summary>
        /// SubclientId is 0, DataType is 1 and CloudId is 2.
        /// </summary>
        public enum Columns_CloudSubClients
        {
            SubclientId = 0,
            DataType,
            CloudId
        };

        /// <summary>
        /// Name and value of the parameter added to both collection-create posts. The value is
        /// always the fixed string "1", whoever the caller is.
        /// </summary>
        public const string USERID = "UserId";
        public const string FAKE_USER_ID = "1";

        /// <summary>
        /// Returns the subclient's app type from the VirtualServers cache entity, or fetches it
        /// with operation code 0 on a miss. The result is 0 when the response is empty and nothing
        /// is cached in that case.
        /// </summary>
        public int GetAppTypeForSubClient(int subclientId)
        {
            int appType = 0;
            string cacheKey = string.Format("SubClientAppType_{0}", subclientId);

            object appTypeObject = DM2Cache.CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.VirtualServers);
            if (appTypeObject != null)
            {
                // Unboxing cast: it only works because the miss path stores a boxed int under this
                // key.
                appType = (int)appTypeObject;
            }
            else
            {
                string response = CVCoreHttpClient.CvHttpClient.Get(string.Format(GET_OPERATION_TYPE_FOR_SUBCLIENT, subclientId, 0 /* AppType */), true);
                if (!string.IsNullOrEmpty(response))
                {
                    // If the body is not numeric, TryParse leaves appType at 0, and that 0 is
                    // still cached on the next line. Later calls then return 0 from the cache
                    // without asking again.
                    Int32.TryParse(response, out appType);
                    GlobalInitializer.getLogger().DebugLvl("dmClient::GetAppTypeForSubClient", 4, "Adding to cache: {0}", response);
                    DM2Cache.CacheImpl.Add(cacheKey, appType, CacheImpl.CacheEntity.VirtualServers);
                }
            }

            LogUtil.getLogger().DebugLvl("dmClient::GetAppTypeForSubClient", 4, "Subclient [{0}] appType is {1}.", subclientId, appType);

            return appType;
        }

        /// <summary>
        /// Same cache-then-fetch pattern as GetAppTypeForSubClient, using operation code 2 and its
        /// own key prefix. For example, subclient 42 is cached under SubClientBackupSet_42.
        /// </summary>
        public int GetBackupSetIdForSubClient(int subclientId)
        {
            int backupSetId = 0;
            string cacheKey = string.Format("SubClientBackupSet_{0}", subclientId);

            object backupSetObject = DM2Cache.CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.VirtualServers);
            if (backupSetObject != null)
            {
                backupSetId = (int)backupSetObject;
            }
            else
            {
                // A non-numeric body is parsed to 0 and cached as 0, the same way as for the app
                // type.
                string response = CVCoreHttpClient.CvHttpClient.Get(string.Format(GET_OPERATION_TYPE_FOR_SUBCLIENT, subclientId, 2 /* BackupSetId */), true);
                if (!string.IsNullOrEmpty(response))
                {
                    Int32.TryParse(response, out backupSetId);
                    GlobalInitializer.getLogger().DebugLvl("dmClient::GetBackupSetIdForSubClient", 4, "Adding to cache: {0}", response);
                    DM2Cache.CacheImpl.Add(cacheKey, backupSetId, CacheImpl.CacheEntity.VirtualServers);
                }
            }
            LogUtil.getLogger().DebugLvl("dmClient::GetBackupSetIdForSubClient", 4, "Subclient [{0}] backupSetId is {1}.", subclientId, backupSetId);

            return backupSetId;
        }

        /// <summary>
        /// The cache key puts the user GUID before the app id with no separator after the prefix.
        /// For example, GUID abc and appID 7 give PreviewLocationabc_7. The HTTP path takes them in
        /// the opposite order.
        /// </summary>
        public string GetCIPreviewLocDetails(int appID, string userGuid)
        {
            string ciLocation = null;
            string cacheKey = string.Format("PreviewLocation{0}_{1}", userGuid, appID);

            object ciLocObj = DM2Cache.CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.VirtualServers);
            if (ciLocObj != null)
            {
                // A cached object that is not a string comes back as null here, and the method
                // returns it without calling the server.
                ciLocation = ciLocObj as string;
                LogUtil.getLogger().DebugLvl("dmClient::GetCIPreviewLocDetails", 4, "Reading from cache [{0}]", ciLocation);
            }
            else
            {
                // A null or empty result is returned to the caller as it is and is not cached, so
                // the next call asks the server again.
                ciLocation = CvHttpClient.Get(string.Format(GET_CIPREVIEWPATH_BY_SUBCLIENT_USER, appID, userGuid), true);

                if (!string.IsNullOrEmpty(ciLocation))
                {
                    DM2Cache.CacheImpl.Add(cacheKey, ciLocation, CacheImpl.CacheEntity.VirtualServers);
                }
            }

            return ciLocation;
        }
        /// <summary>
        /// Static, so it is shared by every dmClient instance. GetDelimiter, GetCaseSensitivity,
        /// GetVMDetails, GetIndexingClientType and GetCIServer hold it across their cache check,
        /// HTTP call and cache add. While one of these waits on the network, the others wait too.
        /// </summary>
        private static readonly object lockObject = new object();

        /// <summary>
        /// Gets the de-limiter for a given sub clientId with the preceding \
        /// </summary>
        /// <param name="subClientId"></param>
        /// <returns></returns>
        public string GetDelimiter(int subClientId)
        {            
            const string method = "dmClient:GetDelimiter";

            // A single backslash, returned when the cache misses and the server gives an empty
            // body, or when an exception is caught after this assignment.
            string requestHolder = "\\";
			
            try
            {
                // Holding the lock through check, fetch and add means a caller blocked here sees
                // the value the previous holder added, as long as the cache returns it.
                lock (lockObject)
                {
                    object cachedValue = DM2Cache.CacheImpl.Get(String.Format("GET_DELIMITER_SUBCLIENT_{0}", subClientId), CacheImpl.CacheEntity.DM2BasicInfo);
                    // A cached value that is null, empty or only whitespace counts as a miss, so a
                    // blank delimiter is never served from the cache.
                    if (cachedValue == null || string.IsNullOrWhiteSpace(cachedValue.ToString()))
                    {

                        string response = CvHttpClient.Get(string.Format(GET_DELIMITER, subClientId), false);

                        if (!string.IsNullOrEmpty(response))
                        {
                            requestHolder = response;

                            GlobalInitializer.getLogger().DebugLvl(method, 10, "Adding to cache: {0}", requestHolder);
                            // The raw response string is cached, and a hit returns it through
                            // ToString without further checks.
                            DM2Cache.CacheImpl.Add(String.Format("GET_DELIMITER_SUBCLIENT_{0}", subClientId), response, CacheImpl.CacheEntity.DM2BasicInfo);

                        }
                    }
                    else
                    {
                        requestHolder = cachedValue.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(method, e);
            }

            return requestHolder;
        }
        /// <summary>
        /// Gets the BulkDeleteThreshold for a given subclient
        /// </summary>
        /// <param name="subClientId"></param>
        /// <returns></returns>
        public int GetBulkDeleteThreshold(int subClientId)
        {
            const string method = "dmClient:GetBulkDeleteThreshold";

            int requestHolder = 0;

            try
            {
                object cachedValue = DM2Cache.CacheImpl.Get(String.Format("GET_BULK_DELETE_THREASHOLD_SUBCLIENT_{0}", subClientId), CacheImpl.CacheEntity.DM2BasicInfo);
                // A cached value that does not parse as an int is treated as a miss, so the server
                // is asked again even though the entry exists.
                if (cachedValue == null || !Int32.TryParse(cachedValue.ToString(), out requestHolder))
                {
                    string response = CvHttpClient.Get(string.Format(GET_BULK_DELETE_THREASHOLD, subClientId), false);

                    if (!string.IsNullOrEmpty(response))
                    {
                        // A non-numeric body leaves the threshold at 0. The raw string is still
                        // cached on the following line, and because it fails the parse above,
                        // every later call fetches again.
                        Int32.TryParse(response, out requestHolder);

                        GlobalInitializer.getLogger().DebugLvl(method, 10, "Adding to cache: {0}", requestHolder);
                        DM2Cache.CacheImpl.Add(String.Format("GET_BULK_DELETE_THREASHOLD_SUBCLIENT_{0}", subClientId), response, CacheImpl.CacheEntity.DM2BasicInfo);
                    }
                }
            }
            catch (Exception e) 
            {
                GlobalInitializer.getLogger().logException(method, e);
            }


            return requestHolder;
        }

        /// <summary>
        /// Gets the edge drive sub client Id for a given user
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int GetEdgeDriveSubClient(int userId)
        {
            // Same pattern as GetBulkDeleteThreshold but keyed by user id. This path takes no
            // lock, so two concurrent misses can both call the server and both add an entry.
            const string method = "dmClient:GetEdgeDriveSubClient";

            int requestHolder = 0;

            try
            {
                object cachedValue = DM2Cache.CacheImpl.Get(String.Format("GET_EDGE_SUBCLIENT_{0}", userId), CacheImpl.CacheEntity.DM2BasicInfo);
                if (cachedValue == null || !Int32.TryParse(cachedValue.ToString(), out requestHolder))
                {
                    string response = CvHttpClient.Get(string.Format(GET_EDGE_SUBCLIENT, userId), false);

                    if (!string.IsNullOrEmpty(response))
                    {
                        Int32.TryParse(response, out requestHolder);

                        GlobalInitializer.getLogger().DebugLvl(method, 10, "Adding to cache: {0}", requestHolder);
                        DM2Cache.CacheImpl.Add(String.Format("GET_EDGE_SUBCLIENT_{0}", userId), response, CacheImpl.CacheEntity.DM2BasicInfo);
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(method, e);
            }


            return requestHolder;
        }

        /// <summary>
        /// Gets the CaseSentivity for a given sub clientId true if case is insensitive 
        /// </summary>
        /// <param name="subClientId"></param>
        /// <returns></returns>
        public bool GetCaseSensitivity(int subClientId)
        {
            const string method = "dmClient:GetEdgeDriveSubClient";

            // Starts as false, which is also what a failed bool.TryParse of the cached value or of
            // the response leaves behind.
            bool requestHolder = false;
			
            try
            {
                lock (lockObject)
                {
                    object cachedValue = DM2Cache.CacheImpl.Get(String.Format("GET_CASE_SENSITIVITY_SUBCLIENT_{0}", subClientId), CacheImpl.CacheEntity.DM2BasicInfo);
                    // Only strings bool.TryParse accepts, such as True or false, count as a cache
                    // hit. For example, a cached "1" is treated as a miss and triggers a fetch.
                    if (cachedValue == null || !bool.TryParse(cachedValue.ToString(), out requestHolder))
                    {
                        string response = CvHttpClient.Get(string.Format(GET_CASE_SENSITIVITY, subClientId), false);

                        if (!string.IsNullOrEmpty(response))
                        {
                            bool.TryParse(response, out requestHolder);

                            GlobalInitializer.getLogger().DebugLvl(method, 10, "Adding to cache: {0}", requestHolder);
                            DM2Cache.CacheImpl.Add(String.Format("GET_CASE_SENSITIVITY_SUBCLIENT_{0}", subClientId), response, CacheImpl.CacheEntity.DM2BasicInfo);

                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(method, e);
            }


            return requestHolder;
        }



        /// <summary>
        /// Gets the VMDetails for a given sub clientId
        /// </summary>
        /// <param name="subClientId"></param>
        /// <returns></returns>
        public VMDetails GetVMDetails(int subClientId)
        {
            const string method = "dmClient:GetVMDetails";

            VMDetails requestHolder = null;

            try
            {
                lock (lockObject)
                {
                    object cachedValue = DM2Cache.CacheImpl.Get(String.Format("GET_VM_DETAILS_SUBCLIENT_{0}", subClientId), CacheImpl.CacheEntity.DM2BasicInfo);

                    // Any non-null cached object is taken as a hit. Unlike the string-based
                    // getters, this one caches the decoded object and not the response text.
                    if (cachedValue == null)
                    {
                        string response = CvHttpClient.Get(string.Format(GET_VM_DETAILS, subClientId), false);

                        if (!string.IsNullOrEmpty(response))
                        {
                            requestHolder = new VMDetails();
                            // The XML body is decoded into a fresh VMDetails, and that same
                            // instance is stored in the cache. Callers that change the returned
                            // object therefore change the cached copy.
                            XmlManagedMsg.XMLDecoder.Unserialize(response, requestHolder);

                            GlobalInitializer.getLogger().DebugLvl(method, 10, "Adding to cache: {0}", response);
                            DM2Cache.CacheImpl.Add(String.Format("GET_VM_DETAILS_SUBCLIENT_{0}", subClientId), requestHolder, CacheImpl.CacheEntity.DM2BasicInfo);
                        }
                    }
                    else
                    {
                        // If the cached object is not a VMDetails, this cast throws. The catch
                        // below logs the exception and the method returns null.
                        requestHolder = (VMDetails)cachedValue;
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(method, e);
            }


            return requestHolder;
        }
        /// <summary>
        /// Gets the Boolean value for permission check and it is cached
        /// </summary>
        /// <param name="subClientId"></param>
        /// <returns></returns>
        public bool GetEnablePermissionCheck(int subClientId)
        {
            const string method = "dmClient:GetEnablePermissionCheck";

            // Same pattern as the other bool getters, but without the lock. The cached value is
            // the raw response text, and false is returned when nothing parses.
            bool requestHolder = false;

            try
            {
                object cachedValue = DM2Cache.CacheImpl.Get(String.Format("GET_ENABLE_PERMISSION_SUBCLIENT_{0}", subClientId), CacheImpl.CacheEntity.DM2BasicInfo);
                if (cachedValue == null || !bool.TryParse(cachedValue.ToString(), out requestHolder))
                {
                    string response = CvHttpClient.Get(string.Format(GET_ENABLE_PERMISSION, subClientId), false);

                    if (!string.IsNullOrEmpty(response))
                    {
                        bool.TryParse(response, out requestHolder);

                        GlobalInitializer.getLogger().DebugLvl(method, 10, "Adding to cache: {0}", requestHolder);
                        DM2Cache.CacheImpl.Add(String.Format("GET_ENABLE_PERMISSION_SUBCLIENT_{0}", subClientId), response, CacheImpl.CacheEntity.DM2BasicInfo);

                    }
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(method, e);
            }


            return requestHolder;
        }


        /// <summary>
        /// Gets the cachedindex type for a given sub clientId
        /// </summary>
        /// <param name="subClientId"></param>
        /// <returns></returns>
        public IndexingClientType GetIndexingClientType(int subClientId)
        {
            const string method = "dmClient:GetIndexingClientType";

            IndexingClientType requestHolder = IndexingClientType.NotFound;
			
            try
            {
                lock (lockObject)
                {
                    object cachedValue = DM2Cache.CacheImpl.Get(String.Format("GET_INDEXING_CLIENT_TYPE_SUBCLIENT_{0}", subClientId), CacheImpl.CacheEntity.DM2BasicInfo);
                    // The cached value is the enum name or number as text. Enum parsing turns it
                    // back into IndexingClientType, and a failed parse counts as a miss.
                    if (cachedValue == null || !IndexingClientType.TryParse(cachedValue.ToString(), out requestHolder))
                    {
                        string response = CvHttpClient.Get(string.Format(GET_INDEXING_CLIENT_TYPE, subClientId), false);

                        if (!string.IsNullOrEmpty(response))
                        {
                            // Enum.Parse throws on a body that does not name a member. The
                            // exception is logged below, nothing is cached, and the value returned
                            // is whatever requestHolder held before the call.
                            requestHolder = (IndexingClientType)Enum.Parse(typeof(IndexingClientType), response);

                            GlobalInitializer.getLogger().DebugLvl(method, 10, "Adding to cache: {0}", requestHolder);
                            DM2Cache.CacheImpl.Add(String.Format("GET_INDEXING_CLIENT_TYPE_SUBCLIENT_{0}", subClientId), response, CacheImpl.CacheEntity.DM2BasicInfo);

                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(method, e);
            }


            return requestHolder;
        }

        public DataRow GetPreviewSecFieldsForSubClient(int subClientId, string subClientGUID, int cloudId = 0)
        {
            // Always returns null whatever the arguments, so callers must handle a null row.
            return null;
        }

        #region 'getCIServer'

        /// <summary>
        /// Gets the ci server details for a given subclient id
        /// </summary>
        /// <param name="subclientid">subclientid</param>
        /// <param name="cloudId">federated dsid if multinode</param>
        /// <param name="coreType">the core to pass</param>
        /// <param name="ciServers">ciServers input list, optional</param>
        /// <param name="includeSearchEngine">include search engine information, optional</param>
        /// <param name="role">role to get the core for(ItemIndex/Search/Stats)</param>
        public List<CIServer> GetCIServer(int subclientid, int cloudId, IndexCoreType coreType, CIServers ciServers = null, int? includeSearchEngine = null, string role = "")
        {
            // Looks up the index servers for a subclient and core type. The lookup runs under the
            // shared lock and is cached only when getKeyForCIServerLookup produces a key. The
            // result is null when the server returns no CIServer entries or when an exception is
            // caught.
            const string method = "dmClient:GetCIServer";
            List<CIServer> requestHolder = null;

            try
            {
                lock (lockObject)
                {
                    // The key depends on the optional ciServers input. A null key, which happens
                    // for a null input or for two or more entries, turns off both the cache read
                    // and the cache write for this call.
                    string cacheKey = getKeyForCIServerLookup(subclientid, cloudId, ciServers, includeSearchEngine, role, coreType.ToString());

                    GlobalInitializer.getLogger().DebugLvl(method, 10, "Request with subclientid[{0}], cloudId[{1}], coreType[{2}], role[{3}, key{4}] ",
                        subclientid, cloudId, coreType, role, string.IsNullOrEmpty(cacheKey) ? "" : cacheKey);

                    object cachedValue = null;
                    if (!string.IsNullOrEmpty(cacheKey))
                    {
                        cachedValue = DM2Cache.CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.DM2BasicInfo);
                    }

                    // A cached object that is not a List<CIServer> leaves requestHolder null and
                    // forces a new request.
                    if (cachedValue == null || (requestHolder = cachedValue as List<CIServer>) == null)
                    {
                        // The request carries all of the lookup inputs. A null includeSearchEngine
                        // is sent as 0, the same default the cache key uses, so the key and the
                        // request agree.
                        CIServerReq ciServerReq = new CIServerReq()
                        {
                            subclientId = subclientid,
                            cloudId = cloudId,
                            coreType = coreType.ToString(),
                            role = role,
                            ciServers = ciServers,
                            includeSearchEngine = includeSearchEngine ?? 0
                        };
                      
                        string req = XMLEncoder.encode(ciServerReq);
                        string response = CvHttpClient.Post(GET_CI_SERVER, req, false);

                        if (!string.IsNullOrEmpty(response))
                        {
                            CIServers ciServersTemp = new CIServers();

                            XMLDecoder.ReadXml(response, ciServersTemp);

                            // If the body decodes to no CIServer entries, requestHolder stays null
                            // and nothing is cached.
                            if (ciServersTemp?.listOfCIServer?.Count > 0)
                            {
                                requestHolder = new List<CIServer>();
                                // Entries are copied into a new list, so the cached list is
                                // separate from the decoded CIServers object but shares the same
                                // CIServer instances.
                                foreach (CIServer ciServerTem in ciServersTemp.listOfCIServer)
                                {                                   
                                    requestHolder.Add(ciServerTem);
                                }

                                // The list is cached only when the HasCollectionName extension on
                                // the list passes and a key exists. Otherwise the same lookup goes
                                // to the server on every call.
                                if (requestHolder.HasCollectionName() && !string.IsNullOrEmpty(cacheKey))
                                {
                                    GlobalInitializer.getLogger().DebugLvl(method, 10, "Adding xml[{0}] to cache: scid {1}",
                                        response, subclientid);
                                    DM2Cache.CacheImpl.Add(cacheKey, requestHolder, CacheImpl.CacheEntity.DM2BasicInfo);
                                }                                
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(method, e);
            }

            return requestHolder;
        }

        #endregion 'getCIServer'

        #region 'createCollectionUns'

        /// <summary>
        /// Create collection
        /// </summary>
        /// <returns></returns>
        public static CloudCollectionResp CreateCollectionUns(CloudCollectionReq inputReq)
        {
            // Posts the XML-encoded request with the UserId parameter and decodes the response. An
            // empty body returns null. Any exception instead returns a response whose error has
            // code 12601, so callers that only check the error field do not see an exception.
            const string method = "dmClient:CreateCollectionUns";
            CloudCollectionResp response = null;
            try
            {
                string request = XMLEncoder.encode(inputReq);

                NameValueCollection parameters = new NameValueCollection();

                // add additional default name-value pairs to request
                parameters.Add(USERID, FAKE_USER_ID);

                // This Post overload takes the name-value parameters and not the boolean flag that
                // the other calls pass.
                string responseStr = CvHttpClient.Post(CREATE_COLLECTION, request, parameters);

                if (!string.IsNullOrEmpty(responseStr))
                {
                    response = new CloudCollectionResp();
                    XMLDecoder.ReadXml(responseStr, response);
                    GlobalInitializer.getLogger().DebugLvl(method, 10, "Response: {0}", responseStr);
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(method, e);
                response = new CloudCollectionResp()
                {
                    error = new DM2ContentIndexingMsg.Error()
                    {
                        errorCode = 12601,
                        errLogMessage = "Failed to create collection"
                    }
                };
            }
            finally
            {
                // Runs on every path, including the null and error results, and logs both the
                // request and the response in encoded form.
                GlobalInitializer.getLogger().DebugLvl(method, 1, "Creation collection response [" + SerializationUtil.EncodeWrapper(inputReq)
                + "] for request [" + SerializationUtil.EncodeWrapper(response) + "]");
            }

            return response;
        }

        /// <summary>
        /// Batch form of CreateCollectionUns with the same rules: null on an empty body, an error
        /// response with code 12601 on an exception, and a log entry in finally. The raw body is
        /// also logged before it is decoded.
        /// </summary>
        public static CloudCollectionBulkResp CreateBatchCollectionUns(CloudCollectionBulkReq inputReq)
        {
            const string method = "dmClient:CreateBatchCollectionUns";
            CloudCollectionBulkResp response = null;
            try
            {
                string request = XMLEncoder.encode(inputReq);

                NameValueCollection parameters = new NameValueCollection();

                // add additional default name-value pairs to request
                parameters.Add(USERID, FAKE_USER_ID);

                string responseStr = CvHttpClient.Post(CREATE_COLLECTION_BATCH, request, parameters);
                GlobalInitializer.getLogger().DebugLvl(method, 1, "Response received from post call [" + responseStr + "]");

                if (!string.IsNullOrEmpty(responseStr))
                {
                    response = new CloudCollectionBulkResp();
                    XMLDecoder.ReadXml(responseStr, response);
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(method, e);
                response = new CloudCollectionBulkResp()
                {
                    error = new DM2ContentIndexingMsg.Error()
                    {
                        errorCode = 12601,
                        errLogMessage = "Failed to create collection"
                    }
                };
            }
            finally
            {
                GlobalInitializer.getLogger().DebugLvl(method, 1, "Creation batch collection response [" + SerializationUtil.EncodeWrapper(inputReq)
                + "] for request [" + SerializationUtil.EncodeWrapper(response) + "]");
            }

            return response;
        }

        #endregion 'createCollectionUns' 

        #region 'getDataSourceBySubClient'

        /// <summary>
        /// Gets the data sources for a given sub clientId
        /// </summary>
        /// <param name="subclientid"></param>
        /// <returns></returns>
        public List<CIServer> GetDataSourceBySubClient(int subclientid)
        {
            // Fetches the subclient's CIServer list with operation code 1 and caches it per
            // subclient in DM2BasicInfo. A list that is empty or missing is returned but not
            // cached.
            const string method = "dmClient:GetDataSourceBySubClient";

            List<CIServer> requestHolder = null;

            try
            {
                GlobalInitializer.getLogger().DebugLvl(method, 10, "Request with subclientid[{0}]", subclientid);

                object cachedValue = DM2Cache.CacheImpl.Get(String.Format("GET_DATASOURCE_BY_SUBCLIENT_{0}", subclientid), CacheImpl.CacheEntity.DM2BasicInfo);
                // A cached object of the wrong type leaves requestHolder null, which forces a new
                // fetch.
                if (cachedValue == null || (requestHolder = cachedValue as List<CIServer>) == null)
                {
                    string response = CvHttpClient.Get(string.Format(GET_OPERATION_TYPE_FOR_SUBCLIENT, subclientid, 1 /* DataSource */), true);

                    if (!string.IsNullOrEmpty(response))
                    {
                        CIServers ciServers = new CIServers();

                        XMLDecoder.ReadXml(response, ciServers);

                        // Returns the decoded list itself, which may be null or empty if the body
                        // held no servers.
                        requestHolder = ciServers.listOfCIServer;
                        if (requestHolder != null && requestHolder.Count > 0)
                        {
                            GlobalInitializer.getLogger().DebugLvl(method, 10, "Adding xml to cache: scid {0}", subclientid);
                            DM2Cache.CacheImpl.Add(String.Format("GET_DATASOURCE_BY_SUBCLIENT_{0}", subclientid), requestHolder, CacheImpl.CacheEntity.DM2BasicInfo);
                        }
                            
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged at debug level with the message only. The method returns
                // whatever requestHolder held, which is null if the exception came before the list
                // was assigned.
                GlobalInitializer.getLogger().DebugLvl(method, 10,"No datasource returned for the client {0} , Error {1}", subclientid,e.Message.ToString());
            }
            return requestHolder;
        }

        #endregion 'getDataSourceBySubClient'

        #region 'getDataSourceRoutes', 'createRoutes'

        /// <summary>
        /// Posts the XML-encoded route request and decodes the reply. The result is null on an
        /// empty body or on any exception, and GetShardUrlsForMultinodeDatasources relies on that
        /// to treat every requested id as unresolved.
        /// </summary>
        public static SEGetDataSourceRoutesResp GetDataSourceRoutes(SEGetDataSourceRoutesReq request)
        {
            const string method = "dmClient:GetDataSourceRoutes";
            SEGetDataSourceRoutesResp res = null;
            try
            {
                string req = XMLEncoder.encode(request);
                string resStr = CvHttpClient.Post(GET_DATASOURCE_ROUTES, req, true);

                if (!string.IsNullOrEmpty(resStr))
                {
                    res = new SEGetDataSourceRoutesResp();
                    XMLDecoder.ReadXml(resStr, res);
                    GlobalInitializer.getLogger().DebugLvl(method, 5, "Response: [" + resStr + "]");
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(method, e);
            }
            return res;
        }

        /// <summary>
        /// Posts route definitions and decodes the reply into name-value maps. The result is null
        /// on an empty body or on a caught exception.
        /// </summary>
        public static AppMsg.NameValueMaps CreateDataSourceRoutes(SEDataSourceRoutes routes)
        {
            const string method = "dmClient:CreateRoutes";
            AppMsg.NameValueMaps res = null;
            try
            {
                string req = XMLEncoder.encode(routes);
                string resStr = CvHttpClient.Post(CREATE_DATASOURCE_ROUTES, req, true);

                if (!string.IsNullOrEmpty(resStr))
                {
                    res = new AppMsg.NameValueMaps();
                    XMLDecoder.ReadXml(resStr, res);
                    GlobalInitializer.getLogger().DebugLvl(method, 5, "Response: [" + resStr + "]");
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(method, e);
            }
            return res;
        }
        #endregion 'getDataSourceRoutes', 'createRoutes'

        #region 'getShardsForMultinodeDS'

        ///<summary>
        /// Gets the shard urls for multiple multinode datasources ,usages : Bulk price
        ///</summary>
        public Dictionary<int, List<string>> GetShardUrlsForMultinodeDatasources(IEnumerable<int> multinodeDsIds)
        {
            // Resolves shard core URLs for each multinode data source id. Cached ids are answered
            // from the custom cache entity, and all the misses are resolved with one
            // GetDataSourceRoutes call. Either every id ends up resolved or a CustomException is
            // thrown.
            const string method = "dmClient:GetShardUrlsForMultinodeDatasources";
            Dictionary<int, List<string>> shardUrlsDict = new Dictionary<int, List<string>>();
            // A set, so duplicate ids in the input lead to a single request entry and a single
            // removal.
            HashSet<int> newDsIds = new HashSet<int>();

            foreach (int fedDsId in multinodeDsIds)
            {
                object cachedValue = DM2Cache.CacheImpl.Get(String.Format("SHARD_SOLR_URLS_FOR_MULTINODEDSID_{0}", fedDsId), "SHARD_SOLR_URLS_FOR_MULTINODEDSID");
                // Only a cached List<string> counts as a hit. Anything else under the key is
                // refetched.
                if (cachedValue != null && cachedValue is List<string>)
                {
                    shardUrlsDict[fedDsId] = cachedValue as List<string>;
                }
                else
                {
                    newDsIds.Add(fedDsId);
                }
            }

            // If not all multinode datasources are cached, fetch SE to get the routes for remaining datasources
            if (newDsIds.Count > 0)
            {
                GlobalInitializer.getLogger().DebugLvl(method, 3, "Request to get routes for multinode datasources[" + string.Join(",", newDsIds) + "]");
                SEGetDataSourceRoutesReq req = new SEGetDataSourceRoutesReq();
                req.federatedDataSourceIds = new List<int>(newDsIds);
                // One request covers every uncached id. A null response or null routes list falls
                // through to the throw below with all of those ids still pending.
                SEGetDataSourceRoutesResp seRes = dmClient.GetDataSourceRoutes(req);

                SEDataSourceRoutes routes = seRes?.routes;
                foreach (SEDataSourceRoutesFDS route in routes?.routes ?? Enumerable.Empty<SEDataSourceRoutesFDS>())
                {
                    string cacheKey = string.Format("SHARD_SOLR_URLS_FOR_MULTINODEDSID_{0}", route.federatedDataSourceId);
                    List<string> shardUrls = new List<string>();
                    foreach (SEDataSourceRouteEntry entry in route.entries)
                    {
                        // Each URL is host, colon, port, /solr, slash, core. For example, host
                        // idx1, port 20000 and core coreA give idx1:20000/solr/coreA.
                        shardUrls.Add(string.Format("{0}{1}{2}/{3}", entry.routeNode.clientEntity.hostName, ":" + entry.routeNode.portNumber, "/solr", entry.coreName));
                    }

                    if (shardUrls.Count > 0)
                    {
                        // Stored under a separate custom entity with the expiry arguments 1200 and
                        // 0, unlike the DM2BasicInfo entries elsewhere in this class.
                        DM2Cache.CacheImpl.AddToCustomEntityWithExpiry(cacheKey, shardUrls, "SHARD_SOLR_URLS_FOR_MULTINODEDSID", 1200, 0);
                        GlobalInitializer.getLogger().DebugLvl(method, 3,
                            string.Format("Cached Shard list [{0}] for multinode datasource [{1}]", string.Join(",", shardUrls), route.federatedDataSourceId));
                        shardUrlsDict[route.federatedDataSourceId] = shardUrls;
                        // An id is removed from the pending set only when its route yields at
                        // least one URL. Routes with no entries leave their id pending, and that
                        // id triggers the throw below.
                        newDsIds.Remove(route.federatedDataSourceId);
                    }
                }
            }

            // If we couldn't get any shards for remaining multinode datasources, throw a custom exception with this error code to appropriate result
            if (newDsIds.Count > 0)
            {
                // All or nothing: the URLs that were resolved are discarded if even one id is
                // still unresolved.
                throw new CustomException(1002, "Failed to get shards for multinode datasources[" + string.Join(",", newDsIds) + "]");
            }

            return shardUrlsDict;
        }

        #endregion 'getShardsForMultinodeDS'

        #region 'getEntityExtratorDetails'
        /// <summary>
        /// Posts the XML-encoded request and decodes the reply into a response object created up
        /// front. The result is never null; it is empty when the body is empty or an exception is
        /// caught.
        /// </summary>
        public EntityDetailsResp GetEntityExtractorInfo(EntityDetailsReq inputReq)
        {
            const string method = "dmClient:GetEntityExtractorInfo";

            EntityDetailsResp responseHolder = new EntityDetailsResp();

            try
            {
                string requestXml = XMLEncoder.encode(inputReq);
                GlobalInitializer.getLogger().DebugLvl(method, 10, "Request with input[" + requestXml + "]");

                // The request XML is both formatted into the path and sent as the body. The path
                // constant has no placeholder, so the Format call returns it unchanged.
                string response = CvHttpClient.Post(string.Format(GET_ENTITY_EXTRACTOR, requestXml), requestXml, true);

                if (!string.IsNullOrEmpty(response))
                {
                    XMLDecoder.ReadXml(response, responseHolder);
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, at debug level, and the empty response is
                // still returned.
                GlobalInitializer.getLogger().DebugLvl(method, 10, "Exception " + e.Message.ToString());
            }

            return responseHolder;
        }
        #endregion 'getEntityExtratorDetails'



        #region HealthCareEdgeScanWorkFlow
        /// <summary>
        /// Checks to see if a subclient is health care OS
        /// </summary>
        /// <param name="subclientId">The subclientid that is to be classified</param>
        public bool IsHealthCareObjectStore(int subclientId)
        {
            // Always returns false, whatever the subclient id.
            return false;
        }
        #endregion

        /// <summary>
        /// Always returns false with all three out values set to String.Empty, so callers see no
        /// cache location.
        /// </summary>
        public bool GetDm2CacheInfo(int ClientId, out string LocationRoot, out string Username, out string Password)
        {
            LocationRoot = String.Empty;
            Username = String.Empty;
            Password = String.Empty;

            return false;
        }
        #region MetallicEdgeScaleout

        public bool IsEdgeAuditNotificationFeaturedDisbled()
        {
            // Always returns true.
            return true;
        }

        #endregion MetallicEdgeScaleout


        #region 'getSubclientDetailsBySubclient'

        /// <summary>
        /// Fetches details for given subclientId from IG
        /// </summary>
        /// <param name="subclientId">The subclientId</param>
        public SubClientDetails FetchSubclientDetails(int subclientId)
        {
            // Cached in the VirtualServers entity under GET_SUBCLIENT_DETAILS_{id}. The helpers
            // below that call this method throw when it returns null.
            SubClientDetails details = null;
            string cacheKey = String.Format("GET_SUBCLIENT_DETAILS_{0}", subclientId);

            object cachedValue = DM2Cache.CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.VirtualServers);
            // A cached object that is not a SubClientDetails forces a new fetch instead of being
            // returned.
            if (cachedValue == null || (details = cachedValue as SubClientDetails) == null)
            {
                GlobalInitializer.getLogger().DebugLvl("dmClient::FetchSubclientDetails", 3, string.Format("Request to get details for subclient subclientid[{0}]", subclientId));
                string response = CvHttpClient.Get(string.Format(GET_SUBCLIENT_DETAILS, subclientId), true);

                if (!string.IsNullOrEmpty(response))
                {
                    // ReadXml decodes into the target it is given, and its return value is kept
                    // here. A null result skips caching and is returned as null.
                    details = XMLDecoder.ReadXml(response, details);
                    if (details != null)
                    {
                        GlobalInitializer.getLogger().DebugLvl("dmClient::FetchSubclientDetails", 4, "Adding to cache: {0}", response);
                        DM2Cache.CacheImpl.Add(cacheKey, details, CacheImpl.CacheEntity.VirtualServers);
                    }
                }
            }
            return details;
        }

        public bool IsSubclientValid(int subclientId)
        {
            // Defaults to true, so an empty response means the subclient is treated as valid. A
            // non-empty body that is not a bool, for example "1", makes TryParse set false.
            // Nothing here is cached, so every call goes to the server.
            bool isValid = true;
            GlobalInitializer.getLogger().DebugLvl("dmClient::FetchSubclientDetails", 3, string.Format("Request to check if subclient is valid [{0}]", subclientId));
            string response = CvHttpClient.Get(string.Format(GET_IS_SUBCLIENT_VALID, subclientId), true);

            if (!string.IsNullOrEmpty(response))
            {
                Boolean.TryParse(response, out isValid);
            }

            GlobalInitializer.getLogger().DebugLvl("dmClient::FetchSubclientDetails", 3, string.Format("IsSubclientValid [{0}] returns : [{1}]", subclientId, isValid));
            return isValid;
        }
        #endregion

        #region 'getClientDetailsByClient'

        /// <summary>
        /// Fetches client details for given clientId from IG
        /// </summary>
        /// <param name="clientId">The clientId</param>
        public ClientEntity FetchClientDetails(int clientId)
        {
            // Same pattern as FetchSubclientDetails: a VirtualServers cache keyed
            // GET_CLIENT_DETAILS_{id}, with caching only for a non-null decoded result.
            ClientEntity details = null;
            string cacheKey = String.Format("GET_CLIENT_DETAILS_{0}", clientId);

            object cachedValue = DM2Cache.CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.VirtualServers);
            if (cachedValue == null || (details = cachedValue as ClientEntity) == null)
            {
                GlobalInitializer.getLogger().DebugLvl("dmClient::FetchclientDetails", 3, string.Format("Request to get details for client clientid[{0}]", clientId));
                string response = CvHttpClient.Get(string.Format(GET_CLIENT_DETAILS, clientId), true);

                if (!string.IsNullOrEmpty(response))
                {
                    details = XMLDecoder.ReadXml(response, details);
                    if (details != null)
                    {
                        GlobalInitializer.getLogger().DebugLvl("dmClient::FetchclientDetails", 4, "Adding to cache: {0}", response);
                        DM2Cache.CacheImpl.Add(cacheKey, details, CacheImpl.CacheEntity.VirtualServers);
                    }
                }
            }
            return details;
        }

        public string GetClientName(int clientId)
        {
            // Throws CustomException 1002 when the client details cannot be obtained, instead of
            // returning null.
            ClientEntity clientEntity = FetchClientDetails(clientId);
            if (clientEntity == null)
            {
                throw new CustomException(1002, string.Format("Failed to get client name for client {0}", clientId));
            }

            return clientEntity.clientName;
        }

        public string GetClientGUID(int clientId)
        {
            ClientEntity clientEntity = FetchClientDetails(clientId);
            if (clientEntity == null)
            {
                throw new CustomException(1002, string.Format("Failed to get client guid for client {0}", clientId));
            }

            return clientEntity.clientGUID;
        }

        public int GetClientIdBySubclient(int subclientId)
        {
            // A client id of 0 is rejected the same way as missing details, so a caller never gets
            // 0 back from this method.
            SubClientDetails clientDetails = FetchSubclientDetails(subclientId);
            if (clientDetails == null || clientDetails.clientId == 0)
            {
                throw new CustomException(1002, string.Format("Failed to get client id for subclient {0}", subclientId));
            }

            return clientDetails.clientId;
        }

        public bool IsJournal(int subclientId)
        {
            // Throws CustomException 1002 when the details are missing. Otherwise it returns the
            // flag from the cached or fetched SubClientDetails.
            SubClientDetails details = FetchSubclientDetails(subclientId);
            if (details == null)
            {
                throw new CustomException(1002, string.Format("Failed to get isJournal for subclient {0}", subclientId));
            }
            return details.isJournal;
        }

        public MailboxType? GetVirtualExchangeMailBoxType(int subclientId)
        {
            SubClientDetails details = FetchSubclientDetails(subclientId);
            if (details == null)
            {
                throw new CustomException(1002, string.Format("Failed to get mailbox type for subclient {0}", subclientId));
            }
            // backupsetType is converted to a nullable MailboxType; no check is made that the
            // value names a defined member.
            return (MailboxType?)(details.backupsetType);
        }

        public bool IsCaseMgrSubclient(int subclientId)
        {
            // Throws CustomException 1002 when the details are missing, the same as IsJournal.
            SubClientDetails details = FetchSubclientDetails(subclientId);
            if (details == null)
            {
                throw new CustomException(1002, string.Format("Failed to get isCaseMgr for subclient {0}", subclientId));
            }
            return details.isCaseMgrSubclient;
        }

        public int GetBkpJobCycleStartTime(int subclientId, int endTime)
        {
            // The end time is part of the key, so each subclient and end-time pair is cached
            // separately. For example, subclient 5 and end time 100 give
            // GET_BKPJOB_STARTTIME_FOR_SUBCLIENT_5_100.
            int starttime = 0;
            string cacheKey = String.Format("GET_BKPJOB_STARTTIME_FOR_SUBCLIENT_{0}_{1}", subclientId, endTime);

            object cachedValue = DM2Cache.CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.VirtualServers);
            // A cached 0 is treated as a miss, so a start time of 0 is always fetched again.
            if (cachedValue == null || (starttime = Convert.ToInt32(cachedValue)) == 0)
            {
                GlobalInitializer.getLogger().DebugLvl("dmClient::GetBkpJobCycleStartTime", 3, string.Format("Request to get bkp job cycle start time for subclient [{0}] with endTime [{1}]", subclientId, endTime));
                string response = CvHttpClient.Get(string.Format(GET_BKPJOB_CYCLE_START_TIME, subclientId, endTime), true);

                if (!string.IsNullOrEmpty(response))
                {
                    // Only a numeric body is cached. An empty or non-numeric body returns 0.
                    if(Int32.TryParse(response, out starttime)){
                        DM2Cache.CacheImpl.Add(cacheKey, starttime, CacheImpl.CacheEntity.VirtualServers);
                    }
                }
                GlobalInitializer.getLogger().DebugLvl("dmClient::GetBkpJobCycleStartTime", 5, string.Format("BkpJobCycleStartTime for [{0}] with endTime [{1}] returns : [{2}]", subclientId, endTime, starttime));
            }

            return starttime;
        }

        #endregion

        #region 'getLastActivePreviewPath'

        /// <summary>
        /// Gets the last active preview path
        /// </summary>
        /// <param name="inputList">The preview path details</param>
        public static AppMsg.NameValueMapsList GetLastActivePreviewPath(AppMsg.NameValueMaps inputList)
        {
            // output holder
            AppMsg.NameValueMapsList pathDetail = new AppMsg.NameValueMapsList();
            // Runs a stored procedure through DbHelper with the caller's name-value maps. The
            // result is never null; an empty response gives an empty list. No exception handling
            // is done here.
            GlobalInitializer.getLogger().DebugLvl("dmClient::GetLastActivePreviewPath", 3, "Request to get last active preview path ");

            // send request to server
            string response = DbHelper.ExecuteDBHandler(PROCEDURE.GET_LAST_ACTIVE_PREVIEW_PATH, inputList);

            // convert xml response to NameValueMapsList
            if (!string.IsNullOrEmpty(response))
            {
                // The XML body is decoded into the list object created at the top of the method.
                XMLDecoder.ReadXml(response, pathDetail);
            }
            GlobalInitializer.getLogger().DebugLvl("dmClient::GetLastActivePreviewPath", 5, "Last active preview path response: [" + response + "]");

            return pathDetail;
        }
        #endregion 'getLastActivePreviewPath'

        #region 'getMailboxesByPreviewStatus'

        /// <summary>
        /// Gets mailboxes with "active" preview status
        /// </summary>
        /// <param name="inputList">The mailbox Id and active preview path</param>
        public static AppMsg.NameValueMapsList GetMailboxesByPreviewStatus(AppMsg.NameValueMaps inputList)
        {
            // output holder
            AppMsg.NameValueMapsList mailboxes = new AppMsg.NameValueMapsList();
            // Same pattern as GetLastActivePreviewPath, with a different procedure: an empty list
            // on an empty response and no exception handling.
            GlobalInitializer.getLogger().DebugLvl("dmClient::GetMailboxesByPreviewStatus", 3, "Request to get mailboxes by preview status");

            // send request to server
            string response = DbHelper.ExecuteDBHandler(PROCEDURE.GET_MAILBOXES_BY_PREVIEW_STATUS, inputList);

            // convert xml response to NameValueMapsList
            if (!string.IsNullOrEmpty(response))
            {
                // The decoded rows are written into the list created above, which is returned even
                // if the response was empty.
                XMLDecoder.ReadXml(response, mailboxes);
            }
            GlobalInitializer.getLogger().DebugLvl("dmClient::GetMailboxesByPreviewStatus", 5, "Mailboxes by preview status response: [" + response + "]");

            return mailboxes;
        }
        #endregion getMailboxesByPreviewStatus.
        #region Util functions
        /// <summary>
        /// Builds the GetCIServer cache key, or returns null to turn caching off for that call. A
        /// null ciServers or a null inner list gives null, because a null count does not equal 0.
        /// An empty list gives the short key. A single entry gives the long key only if it has a
        /// GUID, an index server client id or a recovery point id. Two or more entries give null.
        /// </summary>
        public static string getKeyForCIServerLookup(int subClientId, int cloudId, CIServers ciServers, int? includeSearchEngine, string roleName, string corePrefix)
        {
            string cacheKey = null;

            // return default key if input list does not have any free context.
            if (ciServers?.listOfCIServer?.Count == 0)
            {
                // For example, subclient 5, role Search, core prefix X, cloud 0 and no search
                // engine flag give GET_CI_SERVER_SUBCLIENT_5_Search_X_0_0.
                cacheKey = string.Format("GET_CI_SERVER_SUBCLIENT_{0}_{1}_{2}_{3}_{4}", subClientId, roleName ?? "", corePrefix ?? "", cloudId, includeSearchEngine ?? 0);
            }
            else if (ciServers != null)
            {
                // return key with entity Id if it is only item using free context to maintain stickyness.
                // In this case clients would be available for free context
                if (ciServers?.listOfCIServer?.Count == 1)
                {
                    // A null GUID is treated as empty so the length test and ToLower below cannot
                    // fail on it.
                    string guid = ciServers.listOfCIServer[0].entityGUID ?? "";
                    if (guid.Length > 0 || ciServers.listOfCIServer[0].indexServerClientId > 0 || ciServers.listOfCIServer[0].recoveryPointId > 0)
                    {
                        // The GUID is lowercased so that inputs differing only in case share a
                        // cache entry. For example, ABC and abc both add _abc_ to the key.
                        cacheKey = string.Format("GET_CI_SERVER_SUBCLIENT_{0}_{1}_{2}_{3}_{4}_{5}_{6}_{7}_{8}",
                            subClientId, roleName ?? "", corePrefix ?? "", cloudId, includeSearchEngine ?? 0,
                            ciServers.listOfCIServer[0].entityType, guid.ToLower(), ciServers.listOfCIServer[0].indexServerClientId, ciServers.listOfCIServer[0].recoveryPointId);
                    }
                }
            }

            // Null for a null input, for two or more entries, or for a single entry with no GUID
            // and zero ids. GetCIServer then neither reads nor writes the cache.
            return cacheKey;
        }

        #endregion

        #region 'vsVendor'
        /// <summary>
        /// Get the VS vendor id from the instancetype id.
        /// </summary>
        /// <param name="vmInstanceType">The virtual machine instance type</param>
        public static CommonMsg.VSVendor GetVSVendorFromInstanceType(int vmInstanceType)
        {
            VirtualServerInstanceType instanceType = 0;
            // The int is turned into its text form and parsed back to the enum. An integer that
            // matches no member still parses, but it reaches no case below.
            Enum.TryParse(vmInstanceType.ToString(), out instanceType);

            switch (instanceType)
            {
                case DM2WebLib.VirtualServerInstanceType.VMWARE_VCENTER:
                    return CommonMsg.VSVendor.VSP_SubclientPropType_VMWare;

                case DM2WebLib.VirtualServerInstanceType.VMWARE_HOST:
                    return CommonMsg.VSVendor.VSP_SubclientPropType_ESX;

                case DM2WebLib.VirtualServerInstanceType.XEN_SERVER:
                    return CommonMsg.VSVendor.VSP_Redirected_XenServer;

                case DM2WebLib.VirtualServerInstanceType.MS_HYPERV:
                    return CommonMsg.VSVendor.VSP_Redirected_MSHyperV;

                case DM2WebLib.VirtualServerInstanceType.AZURE_VM:
                    return CommonMsg.VSVendor.VSP_Redirected_Azure;

                case DM2WebLib.VirtualServerInstanceType.VIRTUAL_CENTER:
                    return CommonMsg.VSVendor.VSP_SubclientPropType_VirtualCenter;

                case DM2WebLib.VirtualServerInstanceType.AMAZON_EC2:
                    return CommonMsg.VSVendor.VSP_Redirected_Ec2;

                case DM2WebLib.VirtualServerInstanceType.DFC_MGMT_POINT:
                    return CommonMsg.VSVendor.VSP_Redirected_DataFabricConsole;

                case DM2WebLib.VirtualServerInstanceType.AMAZON_S3:
                    return CommonMsg.VSVendor.VSP_Redirected_AmazonS3;

                case DM2WebLib.VirtualServerInstanceType.AZURE_RM:
                    return CommonMsg.VSVendor.VSP_Redirected_AzureResourceManager;

                case DM2WebLib.VirtualServerInstanceType.ORACLE_OCI:
                    return CommonMsg.VSVendor.VSP_Redirected_OracleCloud;

                case DM2WebLib.VirtualServerInstanceType.GOOGLE_COMPUTE_ENGINE:
                    return CommonMsg.VSVendor.VSP_Redirected_GoogleCloud;

                case DM2WebLib.VirtualServerInstanceType.ALIBABA_ECS:
                    return CommonMsg.VSVendor.VSP_Redirected_Alibaba;

                case DM2WebLib.VirtualServerInstanceType.MDS:
                    return CommonMsg.VSVendor.VSP_Redirected_MDS;

                case DM2WebLib.VirtualServerInstanceType.ORACLE_SHARED_INFRASTRUCTURE:
                    return CommonMsg.VSVendor.VSP_Subclient_Cloud;

                case DM2WebLib.VirtualServerInstanceType.ONEDRIVE_BP:
                    return CommonMsg.VSVendor.VSP_Redirected_OneDrive;

                case DM2WebLib.VirtualServerInstanceType.GOOGLE_WORKSPACE:
                    return CommonMsg.VSVendor.VSP_Redirected_GoogleWorkspace;

                case DM2WebLib.VirtualServerInstanceType.KUBERNETES:
                    return CommonMsg.VSVendor.VSP_Redirected_Kubernetes;

                default:
                    // Any instance type without a case, including values outside the enum, maps to
                    // VSP_Subclient_Undefined.
                    return CommonMsg.VSVendor.VSP_Subclient_Undefined;
            }
        }

        #endregion
    }
    #endregion 'Wrappers'
}
