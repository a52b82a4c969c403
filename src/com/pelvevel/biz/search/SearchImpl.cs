/*
 * Handles central index item writes (insert, fetch GUID, update, move, delete, erase, prune,
 * restore), collect batches, search, export, point-in-time compare, import and retention requests.
 * Each request becomes calls on CentralIndexSearchCriteria or a helper, and every exception is
 * folded into an error code on the reply. Subclient write operations run inside a MethodDiag built
 * with the central index lock prefix and fill in default indexing options when none are given.
 * Item requests find servers through GetIndexServer and GetCIServer. Search requests go through
 * ensureCIServer or ensureSearchServer, which fill listOfCIServer and record solrRole for
 * GetSearchCriteria to read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Web;
using AppMsg;
using IndexingMsg;
using com.pelvevel.biz.common;
using com.pelvevel.biz.common.utils;
using com.pelvevel.biz.CustomExtension;
using com.pelvevel.biz.exchange.vsa;
using com.pelvevel.biz.export;
using com.pelvevel.biz.export.SolrIndexSimulationExportCriteria;
using com.pelvevel.biz.Scale;
using DM2ContentIndexingMsg;
using DM2DNXWebBusiness;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Proxy;
using DM2WebLib.Utils;
using Microsoft.AspNetCore.Http;
using Pelvevel;
using Pelvevel.ExternalOperators;
using Pelvevel.InfoRetrieval;
using Pelvevel.InfoRetrieval.Constants;
using Pelvevel.InfoRetrieval.Exceptions;
using Pelvevel.InfoRetrieval.Utils;
using Pelvevel.Utils;
using DM2WebLib.CentralIndex;
using DM2WebLib.CustomGen;
using DM2WebLib.DM2Cache;
using DM2WebLib.ExportSearchResponse;
using CommonScale = com.pelvevel.biz.common.Scale;
using CVObjectTransformation = DM2WebLib.ObjectTransformation;
using GlobalInitializer = com.pelvevel.biz.legacy.GlobalInitializer;
using OneDriveFmt = Pelvevel.OneDrive.container;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// An instance holds per-request search state. ciServerType, engineid and solrRole are written
    /// while servers are resolved and read when criteria are built. QueryParams is set by the
    /// caller. Server resolution must therefore run on the same instance before GetSearchCriteria
    /// or CompareResults uses that state.
    /// </summary>
    public class SearchImpl : IndexingService
    {
        /// <summary>
        /// Matches both ensureCIServer and ensureSearchServer, so prepareForSearch can take either.
        /// The optional client id list is not read by the bodies shown here.
        /// </summary>
        protected delegate bool EnsureSearchServer(CVSearchReq searchReq, List<int> clientIdList = null);

        protected SearchReqType requestType;
        /// <summary>
        /// Filled from the cloudID of the first resolved server, and only while it is still empty.
        /// A reused instance therefore keeps the value from its first successful resolution.
        /// </summary>
        private string engineid;

        /// <summary>
        /// Set by the caller before Export, PITCompareResults or GetAllParents. Those methods read
        /// the "writer" key and the three tree-walk flags from it.
        /// </summary>
        public Dictionary<string, string> QueryParams { get; set; }

        /// <summary>
        /// The runtime runs a static constructor once, before the first instance is created or any
        /// static member such as GetCIServer or ProcessPendingCollects is used.
        /// </summary>
        static SearchImpl()
        {
            DM2WebLib.Utils.EdgeIndexUtil.EnsureEdgeOperationMonitorLogPath();
        }

        /// <summary>
        /// Computed once per instance when it is constructed. A later change of log level does not
        /// affect an existing instance, though it does affect instances such as those created
        /// inside the export and compare methods.
        /// </summary>
        protected bool VERBOSE = GlobalInitializer.getLogger().GetLogLevel() >= LevelOfLogging.DEBUG_LEVEL_5;
        /// <summary>
        /// Starts as SOLR and is overwritten with the type of the first resolved server in
        /// ensureCIServer. GetSearchCriteria throws for any value other than SOLR.
        /// </summary>
        private SearchProvider ciServerType = SearchProvider.SOLR;

        /// <summary>
        /// Starts as CIEngineRole.None. It is set by getCIServerForRole on success and by
        /// GetSearchServer for index-server clouds. While it stays None, GetSearchCriteria builds a
        /// plain SolrBaseSearchCriteria.
        /// </summary>
        protected string solrRole = CIEngineRole.None;

        /// <summary>
        /// Get the Content Indexing server
        /// </summary>
        /// <param name="subclientid">Subclient id</param>
        /// <param name="role">It can have the value Edge,VM,VA and FS based on the operation</param>
        /// <param name="coreType">The core type will indicate whether the operation is read or write.</param>
        /// <param name="ciServers">A custom wrapper containing CIServer object containing information like subclientid, SearchEngine[UserId]</param>
        public static List<CIServer> GetCIServer(int subclientid, int cloudId, string role, IndexCoreType coreType, CIServers ciServers = null, int? includeSearchEngine = null)
        {
            // Forwards to dmClient and moves role into the last argument. coreType selects the
            // core to address. A null ciServers or includeSearchEngine is passed through
            // unchanged.
            return new dmClient().GetCIServer(subclientid, cloudId, coreType, ciServers, includeSearchEngine, role);
        }

        public static List<CIServer> GetCIServer(int subclientid, int cloudId, CIServers ciServers = null, bool forceLocalHost = true, int? includeSearchEngine = null)
        {
            // Derives the role from the subclient and always asks for CI_READ_WRITE_CORE, so
            // callers of this overload cannot choose a core. GetIndexServer(int, CIServers),
            // GetAllNodes, GetSearchServer and the import destination lookup all go through here.
            string role = SearchUtils.GetRoleName(subclientid);
            return GetCIServer(subclientid, cloudId, role, IndexCoreType.CI_READ_WRITE_CORE, ciServers, includeSearchEngine);

        }

        #region Central Index Methods


        /// <summary>
        /// API to insert central index items
        /// </summary>
        /// <param name="insertReq">Core request object to be populated for each item being indexed</param>
        /// <returns>Returns the final status of the operation on success or failure</returns>
        public GenericResp InsertNewItems(CVCentralIndexItemReq insertReq)
        {
            // Passes skipNonBackupMetadata as true. The two-argument overload still forces the
            // flag to false for ADHOC_RESTORE and LIVE_REDIRECT_RESTORE.
            return InsertNewItems(insertReq, true);
        }

        /// <summary>
        /// Returns GUIDs for item paths and creates index documents for any file or folder not
        /// found yet, including each ancestor folder of items without a parent GUID. Items that
        /// already carry a guid are echoed back and appended after the fetched ones. Nothing
        /// escapes to the caller. Bad or repeated paths become CI_ERROR_INVALID_ITEM_PATH,
        /// collisions become CI_ERROR_ITEM_ALREADY_EXISTS, and other failures become 3001, all on
        /// idxItemResp.error.
        /// </summary>
        public CVCentralIndexItemResp FetchGUID(CVCentralIndexItemReq itemReq)
        {
            string taskName = "SearchImpl:FetchGUID";
            CVCentralIndexItemResp idxItemResp = new CVCentralIndexItemResp();
            // Only its indexItems list is used. It collects the items that arrived with a guid and
            // is merged into idxItemResp at the very end.
            CVCentralIndexItemResp orgResp = new CVCentralIndexItemResp();
            try
            {
                //Create a diag trace and if there is no response for 30 mins then timeout occurs
                // This ensures that operations on the same sub-client will be serialized in this box.
                using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(taskName, EdgeOperationType.CreateGUID,
                    itemReq.appId.subclientId, itemReq, idxItemResp, Constants.CentralIndexLockPrefix,
                    ServerConstants.MutextTimeOut))
                {
                    try
                    {
                        // The defaults are written onto the caller's request object.
                        // AdjustProperties and GetIndexServer later read these same options.
                        if (itemReq.indexingOptions == null)
                        {
                            itemReq.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                        }

                        // Picks the comparer for every set and map below from the first item path
                        // with a separator. A backslash keeps case-insensitive ordinal matching; a
                        // forward slash switches to case-sensitive CurrentCulture matching. For
                        // example, C:\Data\a.txt keeps a.txt and A.txt as one key, while
                        // /home/a.txt makes /home/A.txt a separate key. The backslash test comes
                        // first, so a path containing both separators keeps OrdinalIgnoreCase. If
                        // no path has a separator, the default stays.
                        StringComparer comparer = StringComparer.OrdinalIgnoreCase;
                        foreach (CVCentralIndexItem item in itemReq.indexItems)
                        {
                            if (item.itemPath.Contains(@"\") == true)
                            {
                                break;
                            }
                            if (item.itemPath.Contains("/") == true)
                            {
                                comparer = StringComparer.CurrentCulture;
                                break;
                            }
                        }
                        // Holds the ancestor paths of items without a parent GUID. A file's own
                        // path is removed again after extraction, so only real folders remain to
                        // be looked up or created.
                        HashSet<string> parentFolders = new HashSet<string>(comparer);
                        HashSet<string> files = new HashSet<string>(comparer);
                        // Folders that arrived with a parent GUID. They are not looked up by
                        // ancestor path, but are added to the creation list unless found.
                        List<string> foldersWithParentGuid = new List<string>();
                        // Keyed by the trimmed path and filled only when includeAllParents is
                        // false. PopulateAllDocuments reads it later to decide which documents go
                        // into the reply.
                        Dictionary<string, ResponseItem> responseItems =
                            new Dictionary<string, ResponseItem>(comparer);
                        Dictionary<string, IndexItem> itemsWithParentGuid = new Dictionary<string, IndexItem>(comparer);
                        Dictionary<string, AppMsg.NameValueMaps> customProperties = new Dictionary<string, AppMsg.NameValueMaps>(comparer);
                        // Path splitting and directory names use the delimiter configured for this
                        // subclient, not a fixed separator. The parent-folder examples below
                        // assume a backslash delimiter.
                        PathImpl pathImpl =
                            new PathImpl(new dmClient().GetDelimiter(itemReq.appId.subclientId));
                        // Only files without a parent GUID land here. Add throws ArgumentException
                        // for a path that is already present under the active comparer, and the
                        // catch below reports that as an invalid item path.
                        Dictionary<string, string> path2externalGuidPair = new Dictionary<string, string>(comparer);

                        // Runs before the main loop. Items with a known parent GUID get their path
                        // rebuilt under the parent's stored folder (fixPath is true) and their
                        // inherited permissions copied in. The trimmed paths used below therefore
                        // come from those rewritten values.
                        AdjustProperties(itemReq, true);
                        foreach (CVCentralIndexItem item in itemReq.indexItems)
                        {
                            // Rejects empty paths and doubled separators. For example, a\\b or
                            // a//b throws, and the whole request fails with
                            // CI_ERROR_INVALID_ITEM_PATH, even after earlier items in the loop
                            // were accepted.
                            if (string.IsNullOrEmpty(item.itemPath) == true
                                || item.itemPath.Contains(@"\\") == true || item.itemPath.Contains("//") == true)
                            {
                                throw new ArgumentException($"Invalid path:{item.itemPath}");
                            }

                            // Trailing separators are dropped first, then trailing whitespace. For
                            // example, a\b\ becomes a\b, so one folder sent with and without a
                            // trailing separator maps to one key.
                            string currentpath = item.itemPath.TrimEnd(new char[] { '\\', '/' })
                                .TrimEnd();
                            if (string.IsNullOrEmpty(item.guid) == false)
                            {
                                // Item has guid already, then no need to fetch.
                                // Add this item in the response and return back.
                                if (orgResp.indexItems == null)
                                {
                                    orgResp.indexItems = new List<CVCentralIndexItem>();
                                }
                                orgResp.indexItems.Add(item);
                                continue;
                            }

                            // Add, not indexer assignment: a second item with the same path and
                            // its own properties throws ArgumentException and ends as
                            // CI_ERROR_INVALID_ITEM_PATH.
                            if (item.customProperties != null)
                            {
                                customProperties.Add(currentpath, item.customProperties);
                            }

                            // With includeAllParents true, nothing is added to responseItems. The
                            // reply then holds whatever PopulateAllDocuments produces from an
                            // empty map, plus the guid-bearing items.
                            if (itemReq.includeAllParents == false)
                            {
                                responseItems[currentpath] =
                                    new ResponseItem(currentpath, item.processingInfo);
                            }
                            // An item with a parent GUID is located through that GUID, so no
                            // ancestor folders are extracted for it. Files go to files and every
                            // other data type goes to foldersWithParentGuid.
                            if (string.IsNullOrWhiteSpace(item.parentGuid) == false)
                            {
                                itemsWithParentGuid[currentpath] = new IndexItem(item.parentGuid, item.datatype, false, false, null);
                                if (item.datatype == (int)DataType.FILE)
                                {
                                    files.Add(currentpath);
                                }
                                else
                                {
                                    foldersWithParentGuid.Add(currentpath);
                                }
                            }
                            else
                            {
                                // Without a parent GUID, each ancestor prefix goes into
                                // parentFolders. For the file a\b\c.txt that adds a, a\b and
                                // a\b\c.txt, and the Remove call below takes a\b\c.txt out again.
                                if (item.datatype == (int)DataType.FILE)
                                {
                                    ExtractParentFolders(currentpath, ref parentFolders, pathImpl);
                                    files.Add(currentpath);
                                    if (string.IsNullOrEmpty(item.externalGuid) == false)
                                    {
                                        path2externalGuidPair.Add(currentpath, item.externalGuid);
                                    }
                                    // Remove parentFolders that is also file, else it will be created
                                    // as folder later.
                                    parentFolders.Remove(currentpath);
                                    continue;
                                }
                                // A folder keeps its own path in parentFolders, so it is looked
                                // up, and created if absent, together with its ancestors. Data
                                // types other than FILE and FOLDER add nothing here.
                                if (item.datatype == (int)DataType.FOLDER)
                                {
                                    ExtractParentFolders(currentpath, ref parentFolders, pathImpl);
                                }
                            }
                        }

                        // Each parent folder without caller-supplied properties gets MODIFIEDTIME
                        // set to the current Unix time and SIZEINKB set to 0. After this loop
                        // every entry of parentFolders has a property map, which matters for the
                        // METADATA_ONLY filter below.
                        foreach (string item in parentFolders)
                        {
                            if (customProperties.ContainsKey(item) == false)
                            {
                                AppMsg.NameValueMaps prop = new AppMsg.NameValueMaps();
                                prop.nameValues = new List<AppMsg.NameValueMap>();
                                AppMsg.NameValueMap modifiedTime = new AppMsg.NameValueMap();
                                modifiedTime.name = "MODIFIEDTIME";
                                modifiedTime.value = Pelvevel.Utils.Helpers
                                    .DateTimeToUnixTime(DateTime.Now).ToString();
                                prop.nameValues.Add(modifiedTime);
                                AppMsg.NameValueMap sizeinKb = new AppMsg.NameValueMap();
                                sizeinKb.name = "SIZEINKB";
                                sizeinKb.value = "0";
                                prop.nameValues.Add(sizeinKb);
                                customProperties[item] = prop;
                            }
                        }
                        CentralIndexSearchCriteria indexCriteria = CentralIndexSearchCriteria.Create(itemReq.appId.subclientId, GetIndexServer(itemReq));
                        Dictionary<string, IndexItem> validItems =
                            new Dictionary<string, IndexItem>(comparer);

                        // A single SearchGUIDs call checks the ancestor paths together with the
                        // items that carry a parent GUID. Its result, validItems, is what decides
                        // which folders and files already exist and which parent DocumentIDs are
                        // known.
                        GlobalInitializer.getLogger().DebugLvl(taskName,
                            LogLevel.DETAIL, "Checking presence of the parent folders");
                        //Verify if parent folders still exist.
                        validItems = indexCriteria.SearchGUIDs(parentFolders.ToList(),
                            itemsWithParentGuid);
                        // Starts from every ancestor plus every folder with a parent GUID. In
                        // METADATA_ONLY mode a found folder is dropped only when it has no
                        // property map. Every parent folder got one above, so only found folders
                        // from foldersWithParentGuid without properties are dropped; found
                        // ancestors are sent again.
                        List<string> foldersToBeCreated = parentFolders.ToList();

                        //Add the items without parent GUID into the list
                        foldersToBeCreated.AddRange(foldersWithParentGuid);

                        //Remove the valid items
                        if (itemReq.indexingOptions.updateType == IndexUpdateType.METADATA_ONLY)
                        {//We need to make sure the folder provided suitable properties for folders. 
                         //Otherwise, they become folders without any fields
                            foldersToBeCreated.RemoveAll(x => validItems.ContainsKey(x) && (customProperties == null || !customProperties.ContainsKey(x)));
                        }
                        else
                        {
                            // All other update types skip every folder already found, whatever its
                            // properties.
                            foldersToBeCreated.RemoveAll(x => validItems.ContainsKey(x));
                        }


                        // Maps each file whose directory was found, and that did not bring its own
                        // parent GUID, to the found folder's DocumentID, so the file can be looked
                        // up under that parent. This map always ignores case, whichever comparer
                        // was chosen above.
                        Dictionary<string, IndexItem>
                            parentItemsWithParentGuid = new Dictionary<string, IndexItem>(StringComparer.OrdinalIgnoreCase);

                        foreach (string file in files)
                        {
                            string folder = pathImpl
                                .GetDirectoryName(file);
                            if ((validItems.ContainsKey(folder)
                                 && (itemsWithParentGuid.ContainsKey(file) == false)))
                            {
                                parentItemsWithParentGuid[file] = new IndexItem(validItems[folder].DocumentID, (int)DataType.FILE, false, false, null);
                            }
                        }
                        List<string> filesToBeInserted = files.ToList();
                        //Check if the URL exists on solr already
                        if (parentItemsWithParentGuid != null && parentItemsWithParentGuid.Count > 0)
                        {
                            GlobalInitializer.getLogger().DebugLvl(taskName,
                           LogLevel.DETAIL, "Checking presence of the files");
                            indexCriteria.SearchGUIDs(null, parentItemsWithParentGuid);
                        }

                        // A file that is already found is skipped unless it brings custom
                        // properties, in which case it is sent again with them. Default property
                        // maps were only given to parent folders, so they never keep a file here.
                        filesToBeInserted.RemoveAll(x => validItems.ContainsKey(x)
                                                         && (customProperties == null ||
                                                             !customProperties.ContainsKey(x)));

                        // Files and folders are written in one call. Commit is the inverse of
                        // noCommit, the restore flag is true only for ADHOC_RESTORE, and
                        // externalGuid pairs go along for the files that had them.
                        indexCriteria.InsertDocuments(filesToBeInserted, foldersToBeCreated,
                            customProperties,
                            itemReq.tranClientId.ToString(), !itemReq.noCommit,
                            itemReq.opType == IndexOperationType.ADHOC_RESTORE, itemReq.indexingOptions, itemReq.opType,
                            path2externalGuidPair);

                        // Item already exist when not expected to
                        if (indexCriteria.PopulateAllDocuments(responseItems, idxItemResp) && itemReq.opType == IndexOperationType.DEFAULT)
                        {
                            // The error is set on top of whatever PopulateAllDocuments has already
                            // placed in idxItemResp. For operation types other than DEFAULT, the
                            // returned flag is ignored.
                            idxItemResp.error = new GenericResp();
                            idxItemResp.error.errorCode = CVResponse.CI_ERROR_ITEM_ALREADY_EXISTS;
                            idxItemResp.error.errorMessage = "Existing item found with this path";
                        }
                        //Merge the response from original response
                        if (orgResp.indexItems != null && orgResp.indexItems.Count > 0)
                        {
                            // Items that arrived with a guid are appended after the fetched ones,
                            // in request order.
                            idxItemResp.indexItems.AddRange(orgResp.indexItems);
                        }
                    }
                    catch (ArgumentException ex)
                    {
                        // Catches both the explicit path check and Dictionary.Add on a repeated
                        // path, and reports both as CI_ERROR_INVALID_ITEM_PATH with the exception
                        // message.
                        GlobalInitializer.getLogger()
                            .Error(taskName, ex.Message);

                        idxItemResp.error = new GenericResp();
                        idxItemResp.error.errorCode = CVResponse.CI_ERROR_INVALID_ITEM_PATH;
                        idxItemResp.error.errorMessage = ex.Message;
                    }
                    //Mutex trace timeout
                    catch (TimeoutException)
                    {
                        // Only a TimeoutException thrown inside the locked body lands here. One
                        // thrown while the MethodDiag is being created reaches the outer catch and
                        // is reported as 3001. The same split applies to every lock-holding method
                        // in this class.
                        GlobalInitializer.getLogger().Error(taskName,
                            "Mutex timeout for subclient:{0}",
                            itemReq.appId.subclientId);
                        idxItemResp.error = new GenericResp();
                        idxItemResp.error.errorCode = CVResponse.MutexSubclientTimeout;
                        idxItemResp.error.errorMessage =
                            "Another operation is in process for this subclient";
                    }
                    //Item with same path different paths
                    catch (Pelvevel.InfoRetrieval.ExistingFilePathException)
                    {
                        // The exception message is replaced by a fixed text. The code matches the
                        // duplicate-item error used after PopulateAllDocuments, so callers cannot
                        // tell the two cases apart by code alone.
                        GlobalInitializer.getLogger().Error(taskName,
                            "Path already exists for subclient:{0}",
                            itemReq.appId.subclientId);
                        idxItemResp.error = new GenericResp();
                        idxItemResp.error.errorCode = CVResponse.CI_ERROR_ITEM_ALREADY_EXISTS;
                        idxItemResp.error.errorMessage =
                            "Another item found with similar path, but different datatype";
                    }
                    catch (CustomException cex)
                    {
                        // A CustomException keeps its own error code and message. Only exceptions
                        // that are neither this type nor one of the earlier ones fall through to
                        // 3001.
                        idxItemResp.error = new GenericResp
                        { errorCode = cex.ErrorCode, errorMessage = cex.Message };
                        GlobalInitializer.getLogger().logException(taskName, cex);
                    }
                    catch (Exception ex)
                    {
                        idxItemResp.error = new GenericResp();
                        idxItemResp.error.errorMessage = ex.Message;
                        idxItemResp.error.errorCode = 3001;
                        GlobalInitializer.getLogger().logException(taskName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Also catches failures raised while the MethodDiag is created or disposed, which
                // the inner catches cannot see.
                idxItemResp.error = new GenericResp();
                idxItemResp.error.errorMessage = ex.Message;
                idxItemResp.error.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }
            return idxItemResp;
        }
        /// <summary>
        /// Reads INHERIT_FROM_PARENT with "true" as the default and compares ignoring case. An item
        /// without the property, or with "TRUE", inherits; only an explicit different value such as
        /// "false" turns inheritance off.
        /// </summary>
        private bool IsInheritFromParent(CVCentralIndexItem item)
        {
            return String.Compare(DM2WebLib.CentralIndexHelper.getProp(item, Constants.INHERIT_FROM_PARENT, "true"), "true", true) == 0;
        }
        /// <summary>
        /// Marks every item to inherit, lets AdjustProperties copy the parent's permissions with
        /// resetPermission set, then writes the result with UpdateIndex.
        /// </summary>
        public GenericResp EnableInheritance(CVCentralIndexItemReq req)
        {
            GenericResp response = new GenericResp();
            string taskName = "SearchImpl:EnableInheritance";
            try
            {
                //Create a diag trace and if there is no response for 30 mins then timeout occurs
                // This ensures that operations on the same sub-client will be serialized in this box.
                using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(taskName, EdgeOperationType.UpdateMetadata,
                    req.appId.subclientId, req, response, Constants.CentralIndexLockPrefix,
                    ServerConstants.MutextTimeOut))
                {
                    try
                    {
                        if (req.indexingOptions == null)
                        {
                            req.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                        }
                        // The change is made on the caller's indexingOptions object, so a caller
                        // that reuses the request sees increaseTicks false afterwards.
                        req.indexingOptions.increaseTicks = false;
                        foreach (CVCentralIndexItem item in req.indexItems)
                        {
                            // Written before AdjustProperties because that method copies parent
                            // permissions only for items for which IsInheritFromParent is true.
                            CentralIndexHelper.setProp(item, Constants.INHERIT_FROM_PARENT, bool.TrueString.ToLower());
                        }
                        AdjustProperties(req, resetPermission: true);
                        CentralIndexSearchCriteria indexCriteria = CentralIndexSearchCriteria.Create(req.appId.subclientId, GetIndexServer(req));
                        indexCriteria.UpdateIndex(req, true);
                    }
                    //Mutex trace timeout
                    catch (TimeoutException)
                    {
                        GlobalInitializer.getLogger().Error(taskName,
                            "Mutex timeout for subclient:{0}", req.appId.subclientId);
                        response = new GenericResp();
                        response.errorCode = CVResponse.MutexSubclientTimeout;
                        response.errorMessage =
                            "Another operation is in process for this subclient";
                    }
                    catch (CustomException cex)
                    {
                        response = new GenericResp
                        { errorCode = cex.ErrorCode, errorMessage = cex.Message };
                        GlobalInitializer.getLogger().logException(taskName, cex);
                    }
                    catch (Exception ex)
                    {
                        response = new GenericResp();
                        response.errorMessage = ex.Message;
                        response.errorCode = 3001;
                        GlobalInitializer.getLogger().logException(taskName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                response = new GenericResp();
                response.errorMessage = ex.Message;
                response.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }
            return response;
        }
        /// <summary>
        /// Enriches the request items in place from their parents. fixPath rewrites paths under the
        /// parent's stored folder, and permissions stored on the parent are copied when the
        /// subclient has permissions enabled. Items flagged with cvflags "3" are also restored
        /// through RestoreDeletedItems. FetchGUID calls it with fixPath, EnableInheritance with
        /// resetPermission.
        /// </summary>
        private void AdjustProperties(CVCentralIndexItemReq req, bool fixPath = false, bool resetPermission = false)
        {
            PathImpl pathImpl =
                        new PathImpl(new dmClient().GetDelimiter(req.appId.subclientId));
            List<string> parentFoldersWithGuid = new List<string>();
            List<string> parentFolders = new List<string>();
            // Shares appId and indexingOptions with req and gathers only the guids of items
            // flagged "3". It is sent to RestoreDeletedItems after the permission pass.
            CVCentralIndexItemReq orgReq = new CVCentralIndexItemReq()
            {
                appId = req.appId,
                indexingOptions = req.indexingOptions
            };
            // CONTENTID, FILE_FOLDER and CI_URL are always fetched for the parents. The permission
            // fields are added only when permissions are enabled for the subclient.
            List<string> fields = new List<string>();
            fields.Add("CONTENTID");
            fields.Add("FILE_FOLDER");
            fields.Add("CI_URL");

            bool isPermissionsEnabled = PermissionHelper.IsPermissionsEnabled(req.appId.subclientId);
            if (isPermissionsEnabled)
            {
                fields.AddRange(PermissionHelper.PermissionFields);
            }
            // Items with a parent GUID are looked up by that GUID, and other items only when they
            // inherit, by their directory path. For example, an item with parentGuid g1 and path
            // a\b\c.txt queries g1; the same item without a GUID queries a\b.
            foreach (CVCentralIndexItem item in req.indexItems)
            {
                if (string.IsNullOrEmpty(item.parentGuid) == false)
                {
                    parentFoldersWithGuid.Add(item.parentGuid);

                }
                else if (IsInheritFromParent(item))
                {
                    parentFolders.Add(pathImpl.GetDirectoryName(item.itemPath));
                }
                // This flag is set by Viewer when it is trying to simulate an operation as "PhyscialFileOperation" flag is not enough
                // because this flag is generic and viewer require index simulation for backup /quota index only.
                if (item.cvflags == "3")//CVFLAGS_SIMULATE_OPERATION_BASE_ON_PHYSFILE_STATE
                {
                    // Only the guid is copied, so the restore request names the item and nothing
                    // else. The flag check compares cvflags with the exact string "3".
                    CVCentralIndexItem orgItem = new CVCentralIndexItem();
                    orgItem.guid = item.guid;
                    if (orgReq.indexItems == null)
                    {
                        orgReq.indexItems = new List<CVCentralIndexItem>();
                    }
                    GlobalInitializer.getLogger().Error("SearchImpl:FixPath", "Found item which was deleted and recreated:{0}", item.itemPath);
                    orgReq.indexItems.Add(orgItem);
                }
            }
            // One lookup covers all parents. The loop below probes the result by parent GUID first
            // and by directory path second.
            CentralIndexSearchCriteria indexCriteria = CentralIndexSearchCriteria.Create(req.appId.subclientId, GetIndexServer(req));
            Dictionary<string, DM2ContentIndexingMsg.GResultItem> validItems = indexCriteria.RetrieveCurrentMetadata(parentFoldersWithGuid, parentFolders, fields);
            foreach (CVCentralIndexItem item in req.indexItems)
            {
                // An item whose parent GUID was not found falls to the path branch. That branch
                // finds a folder only if some item without a parent GUID requested the same
                // directory in the first pass.
                if (string.IsNullOrEmpty(item.parentGuid) == false && validItems.ContainsKey(item.parentGuid))
                {
                    if (fixPath)
                    {
                        // Rebuilds the path from the parent's stored folderPath plus the item's
                        // file name. For example, old\x.txt under a parent stored at new becomes
                        // new\x.txt with a backslash delimiter.
                        item.itemPath = pathImpl.CombinePath(validItems[item.parentGuid].folderPath, pathImpl.GetFileName(item.itemPath));
                    }
                    if (isPermissionsEnabled && IsInheritFromParent(item) && validItems[item.parentGuid] != null)
                    {
                        // Set the permission which are stored against folder item
                        PopulatePermissions(item, validItems[item.parentGuid].shareDetails, resetPermission);
                    }
                }
                else if (string.IsNullOrEmpty(item.itemPath) == false)
                {
                    string folderPath = pathImpl.GetDirectoryName(item.itemPath);
                    if (isPermissionsEnabled && IsInheritFromParent(item) && validItems.ContainsKey(folderPath) && validItems[folderPath] != null)
                    {
                        PopulatePermissions(item, validItems[folderPath].shareDetails, resetPermission);
                    }
                }
            }

            // Runs only when at least one item had cvflags "3". That is after permissions were
            // applied to the request and before the caller goes on to its own write.
            if (orgReq != null && orgReq.indexItems != null)
            {
                indexCriteria.RestoreDeletedItems(orgReq);

            }
        }

        /// <summary>
        /// Copies the parent's share details onto an inheriting item. The IS_PERMISSION_SET flag
        /// goes first, then the allow and deny blocks; each null level is skipped. With
        /// resetPermission, permission fields the item does not carry afterwards are cleared.
        /// </summary>
        private void PopulatePermissions(CVCentralIndexItem item, DM2ContentIndexingMsg.ShareDetails shareDetails, bool resetPermission = false)
        {
            GlobalInitializer.getLogger().DebugLvl("SearchImpl:PopulatePermissions", LogLevel.DETAIL, "PopulatePermissions entered with   resetPermissions:{0}", resetPermission);

            if (!this.IsInheritFromParent(item))
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:PopulatePermissions", LogLevel.DETAIL, "InheritFromParent is false. Not populating permission from parent..");
                return;
            }

            if (shareDetails != null)  //  Protect in case the archtype of document or folder shared details doesn't havd any information about the shared permissions
            {
                // The flag is written whenever share details exist, even when no allow or deny
                // block follows, so an item can carry the parent's flag without any user or group
                // lists.
                DM2WebLib.CentralIndexHelper.setProp(item, PermissionHelper.IS_PERMISSION_SET_FIELD, shareDetails.isPermissionSet.ToString());   //  Set the permissions flag before going to individual allow/deny permissions
                if (shareDetails.permissions != null)
                {
                    if (shareDetails.permissions.allow != null)
                    {
                        PopulateShareControl(item, shareDetails.permissions.allow, true);
                    }
                    if (shareDetails.permissions.deny != null)
                    {
                        PopulateShareControl(item, shareDetails.permissions.deny, false);
                    }
                }
            }
            // The check runs after the parent's values were copied in, so permissionsAdded holds
            // both request and inherited fields. For example, with permission fields A, B and C,
            // the parent giving A and the request giving B, only C is cleared. Items whose
            // customProperties or nameValues are null are left alone.
            if (resetPermission && item.customProperties != null && item.customProperties.nameValues != null)
            {
                //user does not want to preserve permissions,
                //this happens when user changes ACL explicitly
                //erase any permission told in request
                List<string> permissionsAdded = item.customProperties.nameValues.FindAll(prop =>
                    PermissionHelper.PermissionFields.Contains(prop.name))
                    .Select(p => p.name).ToList();
                var permissionsToBeRemoved = PermissionHelper.PermissionFields.Where
                    (field => !permissionsAdded.Contains(field));
                foreach (string field in permissionsToBeRemoved.ToList())
                {
                    DM2WebLib.CentralIndexHelper.clearProp(item, field);
                }
            }
        }

        /// <summary>
        /// Splits one allow or deny block into its view and edit parts. With PopulateShareEntity
        /// that gives up to eight target fields: allow or deny, view or edit, users or groups.
        /// </summary>
        private void PopulateShareControl(CVCentralIndexItem item, DM2ContentIndexingMsg.ShareControl control, bool allow)
        {
            if (control.view != null)
            {
                PopulateShareEntity(item, control.view, allow, true);
            }

            if (control.edit != null)
            {
                PopulateShareEntity(item, control.edit, allow, false);
            }
        }

        /// <summary>
        /// Writes users and groups under the field chosen for this allow/view pair. A null list
        /// leaves that field untouched by this call, so a value copied earlier survives.
        /// </summary>
        private void PopulateShareEntity(CVCentralIndexItem item, DM2ContentIndexingMsg.ShareEntity entity, bool allow, bool view)
        {
            if (entity.users != null)
            {
                DM2WebLib.CentralIndexHelper.setProp(item, PermissionHelper.GetUserPermissionField(allow, view), entity.users);
            }
            if (entity.groups != null)
            {
                DM2WebLib.CentralIndexHelper.setProp(item, PermissionHelper.GetGroupPermissionField(allow, view), entity.groups);
            }
        }
        /// <summary>
        /// Walks nodes from CONTENTID toward PARENT_GUID, with three optional flags read from
        /// QueryParams. An absent key, or a value that does not parse as a boolean, gives false. So
        /// by default the current item and deleted items are left out and the order flag passed is
        /// false.
        /// </summary>
        public CVCentralIndexItemResp GetAllParents(CVCentralIndexItemReq itemReq)
        {
            bool includeDeletedItems = false;
            bool includeCurrentItem = false;
            bool retFromTopToBottom = false;
            if (QueryParams?.Count > 0)
            {
                // Boolean.TryParse accepts "True" or "false" in any letter case. Values such as
                // "1" or "yes" fail and yield false.
                includeDeletedItems = (QueryParams.ContainsKey(DM2ContentIndexingMsg.Constants.QueryParameter.INCLUDE_DELETED_ITEMS) == true && Boolean.TryParse(QueryParams[DM2ContentIndexingMsg.Constants.QueryParameter.INCLUDE_DELETED_ITEMS], out bool includeDeletedFlag) == true ? includeDeletedFlag : false);
                includeCurrentItem = (QueryParams.ContainsKey(DM2ContentIndexingMsg.Constants.QueryParameter.INCLUDE_CURRENT_ITEM) == true && Boolean.TryParse(QueryParams[DM2ContentIndexingMsg.Constants.QueryParameter.INCLUDE_CURRENT_ITEM], out bool includeCurrentItemFlag) == true ? includeCurrentItemFlag : false);
                retFromTopToBottom = (QueryParams.ContainsKey(DM2ContentIndexingMsg.Constants.QueryParameter.RETURN_FROM_TOP_TO_BOTTOM) == true && Boolean.TryParse(QueryParams[DM2ContentIndexingMsg.Constants.QueryParameter.RETURN_FROM_TOP_TO_BOTTOM], out bool retFromTopToBottomFlag) == true ? retFromTopToBottomFlag : false);
            }
            return GetAllNodes(itemReq, SolrMetaField.CONTENTID, SolrMetaField.PARENT_GUID, includeCurrentItem, retFromTopToBottom, includeDeletedItems);
        }
        /// <summary>
        /// Chooses servers through GetCIServer(subclient, cloudId), so server selection does not
        /// use indexingOptions.coreType. Unlike the write methods, this read runs without the
        /// MethodDiag lock, and any exception becomes error 3001 on the reply.
        /// </summary>
        private CVCentralIndexItemResp GetAllNodes(CVCentralIndexItemReq itemReq, string fromField, string toField, bool includeCurrentItem = false, bool topToBottom = true, bool includeDeletedItems = false)
        {
            CVCentralIndexItemResp idxItemResp = new CVCentralIndexItemResp();
            string taskName = "SearchImpl:GetAllNodes";
            try
            {
                if (GlobalInitializer.IsVerbose)
                {
                    // The request is serialized only when verbose logging is on, which keeps the
                    // encoding cost off the normal path.
                    GlobalInitializer.getLogger().DebugLvl(taskName, LogLevel.VERBOSE, "Request: {0}", EncodeWrapper.ToEncodedXml(itemReq));
                }
                if (itemReq.indexingOptions == null)
                {
                    itemReq.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                }

                idxItemResp =
                    CentralIndexSearchCriteria.Create(itemReq.appId.subclientId,
                        GetCIServer(itemReq.appId.subclientId, itemReq.cloudId)).GetAllNodes(itemReq, fromField, toField, includeCurrentItem, topToBottom, includeDeletedItems);
            }
            catch (Exception ex)
            {
                idxItemResp.error = new GenericResp();
                idxItemResp.error.errorMessage = ex.Message;
                idxItemResp.error.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }

            return idxItemResp;
        }

        /// <summary>
        /// Undeletes items under the subclient lock. An ExistingFilePathException is reported as
        /// CI_ERROR_ITEM_ALREADY_EXISTS on the original response object rather than a new one.
        /// </summary>
        public GenericResp RestoreDeletedItems(CVCentralIndexItemReq undeleteReq)
        {
            GenericResp response = new GenericResp();
            string taskName = "SearchImpl:RestoreDeletedItems";
            try
            {
                //Create a diag trace and if there is no response for 30 mins then timeout occurs
                // This ensures that operations on the same sub-client will be serialized in this box.
                using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(taskName,
                    EdgeOperationType.Undelete, undeleteReq.appId.subclientId, undeleteReq, response,
                    Constants.CentralIndexLockPrefix, ServerConstants.MutextTimeOut))
                {
                    try
                    {
                        if (undeleteReq.indexingOptions == null)
                        {
                            undeleteReq.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                        }
                        CentralIndexSearchCriteria indexSearchCriteria =
                            CentralIndexSearchCriteria.Create(undeleteReq.appId.subclientId,
                                GetIndexServer(undeleteReq));
                        indexSearchCriteria.RestoreDeletedItems(undeleteReq);
                    }
                    catch (Pelvevel.InfoRetrieval.ExistingFilePathException ex)
                    {
                        response.errorMessage = ex.Message;
                        response.errorCode = CVResponse.CI_ERROR_ITEM_ALREADY_EXISTS;
                        GlobalInitializer.getLogger().Error(taskName, ex.Message);
                    }
                    catch (TimeoutException)
                    {
                        GlobalInitializer.getLogger().Error(taskName,
                            "Mutex timeout for subclient:{0}", undeleteReq.appId.subclientId);

                        response = new GenericResp();
                        response.errorCode = CVResponse.MutexSubclientTimeout;
                        response.errorMessage =
                            "Another operation is in process for this subclient";
                    }
                    catch (CustomException cex)
                    {
                        response = new GenericResp
                        { errorCode = cex.ErrorCode, errorMessage = cex.Message };
                        GlobalInitializer.getLogger().logException(taskName, cex);
                    }
                    catch (Exception ex)
                    {
                        response = new GenericResp();
                        response.errorMessage = ex.Message;
                        response.errorCode = 3001;
                        GlobalInitializer.getLogger().logException(taskName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                response = new GenericResp();
                response.errorMessage = ex.Message;
                response.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }
            return response;
        }

        /// <summary>
        /// Sends the delete request to DeleteItems of the criteria under the subclient lock, with
        /// default indexing options when none are given.
        /// </summary>
        public GenericResp DeleteItems(CVCentralIndexItemReq deleteReq)
        {
            GenericResp response = new GenericResp();

            string taskName = "SearchImpl:DeleteItems";
            try
            {
                //Create a diag trace and if there is no response for 30 mins then timeout occurs
                // This ensures that operations on the same sub-client will be serialized in this box.
                using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(taskName,
                    EdgeOperationType.Delete, deleteReq.appId.subclientId, deleteReq, response,
                    Constants.CentralIndexLockPrefix, ServerConstants.MutextTimeOut))
                {
                    try
                    {
                        if (deleteReq.indexingOptions == null)
                        {
                            deleteReq.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                        }
                        CentralIndexSearchCriteria indexSearchCriteria =
                            CentralIndexSearchCriteria.Create(deleteReq.appId.subclientId,
                                GetIndexServer(deleteReq));
                        indexSearchCriteria.DeleteItems(deleteReq);
                    }
                    catch (TimeoutException)
                    {
                        GlobalInitializer.getLogger().Error(taskName,
                            "Mutex timeout for subclient:{0}", deleteReq.appId.subclientId);

                        response = new GenericResp();
                        response.errorCode = CVResponse.MutexSubclientTimeout;
                        response.errorMessage =
                            "Another operation is in process for this subclient";
                    }
                    catch (CustomException cex)
                    {
                        response = new GenericResp
                        { errorCode = cex.ErrorCode, errorMessage = cex.Message };
                        GlobalInitializer.getLogger().logException(taskName, cex);
                    }
                    catch (Exception ex)
                    {
                        response = new GenericResp();
                        response.errorMessage = ex.Message;
                        response.errorCode = 3001;
                        GlobalInitializer.getLogger().logException(taskName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                response = new GenericResp();
                response.errorMessage = ex.Message;
                response.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }
            return response;
        }

        /// <summary>
        /// API to update metadata for an existing backed up item(i.e. guid based addressing).  
        /// For rename of path, UpdatePath() should be used. Update() is not used for renames.
        /// </summary>
        /// <param name="updateReq">Core request object to be populated for each item being updated</param>
        /// <returns>Final status after the operation either successful or in error</returns>
        public GenericResp UpdateItems(CVCentralIndexItemReq updateReq)
        {
            string taskName = "SearchImpl:UpdateItems";
            GenericResp response = new GenericResp();
            try
            {
                //Create a diag trace and if there is no response for 30 mins then timeout occurs
                // This ensures that operations on the same sub-client will be serialized in this box.
                using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(taskName, EdgeOperationType.Update,
                    updateReq.appId.subclientId, updateReq, response, Constants.CentralIndexLockPrefix,
                    ServerConstants.MutextTimeOut))
                {
                    try
                    {
                        if (updateReq.indexingOptions == null)
                        {
                            updateReq.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                        }
                        CVCentralIndexItemReq updateItemReq = new CVCentralIndexItemReq
                        {
                            appId = updateReq.appId,
                            noCommit = updateReq.noCommit,
                            opType = updateReq.opType,
                            indexingOptions = updateReq.indexingOptions
                        };
                        CVCentralIndexItemReq updatePathReq = new CVCentralIndexItemReq
                        {
                            appId = updateReq.appId,
                            noCommit = updateReq.noCommit,
                            opType = updateReq.opType,
                            indexingOptions = updateReq.indexingOptions
                        };
                        if (updateReq.indexItems != null)
                        {
                            updateItemReq.indexItems = new List<CVCentralIndexItem>();
                            updatePathReq.indexItems = new List<CVCentralIndexItem>();

                            // For example, an item with guid g and oldProperties null goes to the
                            // path request. The same item with oldProperties set, or one with no
                            // guid, goes to the metadata request.
                            foreach (CVCentralIndexItem item in updateReq.indexItems)
                            {
                                if (string.IsNullOrEmpty(item.guid) == false
                                    && item.oldProperties == null)
                                {
                                    updatePathReq.indexItems.Add(item);
                                }
                                else
                                {
                                    GlobalInitializer.getLogger().Error(taskName,
                                        "This is update index request");
                                    updateItemReq.indexItems.Add(item);
                                }
                            }
                        }
                        if (updatePathReq != null
                            && updatePathReq.indexItems != null
                            && updatePathReq.indexItems.Count > 0)
                        {
                            // Path changes run first, so an exception there skips the metadata
                            // updates. Both run under the one lock taken above, since
                            // MoveOrRenameItems takes none of its own.
                            MoveOrRenameItems(updatePathReq);
                        }
                        CentralIndexSearchCriteria indexSearchCriteria =
                            CentralIndexSearchCriteria.Create(updateReq.appId.subclientId,
                                GetIndexServer(updateReq));
                        if (updateItemReq != null && updateItemReq.indexItems != null
                            && updateItemReq.indexItems.Count > 0)
                        {
                            // updateItemReq shares the indexingOptions object, so this also sets
                            // increaseTicks to false on the caller's request.
                            updateItemReq.indexingOptions.increaseTicks = false;
                            indexSearchCriteria.UpdateIndex(updateItemReq, true);
                        }
                    }
                    catch (TimeoutException)
                    {
                        GlobalInitializer.getLogger().Error(taskName,
                            "Mutex timeout for subclient:{0}", updateReq.appId.subclientId);

                        response = new GenericResp();
                        response.errorCode = CVResponse.MutexSubclientTimeout;
                        response.errorMessage =
                            "Another operation is in process for this subclient";
                    }
                    // Item already exists when not supposed to
                    catch (Pelvevel.InfoRetrieval.ExistingFilePathException ex)
                    {
                        response.errorMessage = ex.Message;
                        response.errorCode = CVResponse.CI_ERROR_ITEM_ALREADY_EXISTS;
                        GlobalInitializer.getLogger().Error(taskName, ex.Message);
                    }
                    catch (CustomException cex)
                    {
                        response = new GenericResp
                        { errorCode = cex.ErrorCode, errorMessage = cex.Message };
                        GlobalInitializer.getLogger().logException(taskName, cex);
                    }
                    catch (Exception ex)
                    {
                        response.errorMessage = ex.Message;
                        response.errorCode = 3001;
                        GlobalInitializer.getLogger().logException(taskName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                response.errorMessage = ex.Message;
                response.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }
            return response;
        }
        /// <summary>
        /// API to update the path name of an existing backed up item.
        /// Rename of any level of folder or a file or both are supported 
        /// as part of this API.
        /// This api may also be used to do a move of file or folder(s) from one
        /// location to another. Moving multiple level of folders is not supported 
        /// as part of this API.
        /// Path rename is supported only for file system type, where path has some meaning.
        /// In case of exchange, rename of any item is not supported.
        /// </summary>
        /// <param name="updateReq">Core request object to be populated for each item being updated</param>
        /// <returns>Final status after the operation either successful or in error</returns>
        public GenericResp UpdatePath(CVCentralIndexItemReq updateReq)
        {
            string taskName = "SearchImpl:UpdatePath";
            GenericResp response = new GenericResp();
            try
            {
                //Create a diag trace and if there is no response for 30 mins then timeout occurs
                // This ensures that operations on the same sub-client will be serialized in this box.
                using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(taskName, EdgeOperationType.Update,
                    updateReq.appId.subclientId, updateReq, response, Constants.CentralIndexLockPrefix,
                    ServerConstants.MutextTimeOut))
                {
                    try
                    {
                        MoveOrRenameItems(updateReq);
                    }
                    //Mutex trace timeout
                    catch (TimeoutException)
                    {
                        GlobalInitializer.getLogger().Error(taskName,
                            "Mutex timeout for subclient:{0}", updateReq.appId.subclientId);

                        response = new GenericResp();
                        response.errorCode = CVResponse.MutexSubclientTimeout;
                        response.errorMessage =
                            "Another operation is in process for this subclient";
                    }
                    // Item already exists when not supposed to
                    catch (Pelvevel.InfoRetrieval.ExistingFilePathException ex)
                    {
                        response.errorMessage = ex.Message;
                        response.errorCode = CVResponse.CI_ERROR_ITEM_ALREADY_EXISTS;
                        GlobalInitializer.getLogger().Error(taskName, ex.Message);
                    }
                    catch (CustomException cex)
                    {
                        response = new GenericResp
                        { errorCode = cex.ErrorCode, errorMessage = cex.Message };
                        GlobalInitializer.getLogger().logException(taskName, cex);
                    }
                    catch (Exception ex)
                    {
                        response.errorMessage = ex.Message;
                        response.errorCode = 3001;
                        GlobalInitializer.getLogger().logException(taskName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                response.errorMessage = ex.Message;
                response.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }
            return response;
        }

        /// <summary>
        /// API to insert extents into index
        /// </summary>
        /// <param name="insertReq">Core request object to be populated every extent to be populated</param>
        /// <returns>Final status after the operation either successful or in error</returns>
        public GenericResp InsertExtents(CVCentralIndexItemReq insertReq)
        {
            string taskName = "SearchImpl:InsertExtents";
            GenericResp response = new GenericResp();
            try
            {
                //Create a diag trace and if there is no response for 30 mins then timeout occurs
                // This ensures that operations on the same sub-client will be serialized in this box.
                using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(
                    taskName,
                    EdgeOperationType.InsertExtent,
                    insertReq.appId.subclientId,
                    insertReq,
                    response, Constants.CentralIndexLockPrefix, ServerConstants.MutextTimeOut))
                {
                    try
                    {
                        if (insertReq.indexingOptions == null)
                        {
                            insertReq.indexingOptions = new IndexingOptions
                            {
                                versionFlag = VersionFlags.NONE,
                                increaseTicks = false,
                                coreType = IndexCoreType.CI_READ_WRITE_CACHING_CORE
                            };
                        }

                        CentralIndexSearchCriteria indexSearchCriteria =
                            CentralIndexSearchCriteria.Create(insertReq.appId.subclientId,
                                GetIndexServer(insertReq));
                        indexSearchCriteria.InsertNewItems(insertReq, false, true);
                    }
                    catch (TimeoutException)
                    {
                        GlobalInitializer.getLogger().Error(taskName,
                            "Mutex timeout for subclient:{0}", insertReq.appId.subclientId);

                        response = new GenericResp();
                        response.errorCode = CVResponse.MutexSubclientTimeout;
                        response.errorMessage =
                            "Another operation is in process for this subclient";
                    }
                    catch (CustomException cex)
                    {
                        response = new GenericResp
                        { errorCode = cex.ErrorCode, errorMessage = cex.Message };
                        GlobalInitializer.getLogger().logException(taskName, cex);
                    }
                    catch (Exception ex)
                    {
                        response.errorMessage = ex.Message;
                        response.errorCode = 3001;
                        GlobalInitializer.getLogger().logException(taskName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                response.errorMessage = ex.Message;
                response.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }
            return response;
        }

        /// <summary>
        /// API to insert central index items
        /// </summary>
        /// <param name="insertReq">Core request object to be populated for each item being indexed</param>
        ///<param name="skipNonBackupMetadata">
        ///When customer use these APIs in a backup job scenario, these APIs should not be used to ingest
        ///extended metadata as part of backup. Hence, this validation is put forth to avoid that scenario.
        ///This must be set to false in specific use cases like HC into Edge etc.
        /// </param>
        /// <returns>Returns the final status of the operation on success or failure</returns>
        public GenericResp InsertNewItems(CVCentralIndexItemReq insertReq, bool skipNonBackupMetadata = true)
        {
            string taskName = "SearchImpl:InsertNewItems";
            GenericResp genericResp = new GenericResp();
            try
            {
                // A null request gives job id 0, which leaves the logger's job id unchanged. The
                // request then fails on appId and is reported as 3001 by the outer catch.
                this.SetJobIdForLogging(insertReq?.jobId ?? 0);
                //Create a diag trace and if there is no response for 30 mins then timeout occurs
                // This ensures that operations on the same sub-client will be serialized in this box.
                using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(taskName, EdgeOperationType.Backup,
                    insertReq.appId.subclientId, insertReq, genericResp, Constants.CentralIndexLockPrefix,
                    ServerConstants.MutextTimeOut))
                {
                    try
                    {
                        // BFSDIAG_APPLY_IDX_COMPACTION is rejected. This method has no
                        // ArgumentException catch, so the rejection is reported as 3001 with its
                        // message.
                        if (insertReq != null && insertReq.opType == IndexOperationType.BFSDIAG_APPLY_IDX_COMPACTION)
                        {
                            throw new ArgumentException("This API is not supported for Synthetic full, use SubmitTransaction instead!");
                        }

                        if (insertReq.indexingOptions == null)
                        {
                            // Defaults for a plain insert: read-write core, ticks increased, and
                            // VersionFlags.ADD.
                            insertReq.indexingOptions = new IndexingOptions
                            {
                                coreType = IndexCoreType.CI_READ_WRITE_CORE,
                                increaseTicks = true,
                                versionFlag = VersionFlags.ADD,
                            };
                        }
                        // A recovery point is used only when both set flags are true and the id is
                        // positive. For example, isrecoveryPointSet true with recoveryPointId 0
                        // falls back to the normal server lookup.
                        int recordId = 0;
                        //If recoveryPointId is passed, set the server type accordingly
                        if (insertReq.isrecoveryPointSet == true &&
                            insertReq.recoveryPoint.isrecoveryPointIdSet == true &&
                            insertReq.recoveryPoint.recoveryPointId > 0)
                        {
                            recordId = insertReq.recoveryPoint.recoveryPointId;
                        }
                        // Pins the target by recovery point through GetIndexServer(int,
                        // CIServers). That overload asks for the read-write core by subclient role
                        // with cloudId 0, ignoring the request's coreType, cloudId and userGUID.
                        if (recordId > 0)
                        {
                            // Update the correct record deterministically.
                            CIServers entities = new CIServers
                            {
                                listOfCIServer = new List<CIServer>
                                {
                                    new CIServer
                                    {
                                        recoveryPointId = recordId,
                                    }
                                }
                            };
                            // skipNonBackupMetadata is honored except for ADHOC_RESTORE and
                            // LIVE_REDIRECT_RESTORE, which always pass false. DEFAULT with the
                            // flag true passes true.
                            CentralIndexSearchCriteria.Create(insertReq.appId.subclientId, GetIndexServer(insertReq.appId.subclientId, entities))
                                .InsertNewItems(insertReq, (insertReq.opType != IndexOperationType.ADHOC_RESTORE && insertReq.opType != IndexOperationType.LIVE_REDIRECT_RESTORE) ? skipNonBackupMetadata : false, true);
                        }
                        else
                        {
                            // Fallback mechanism
                            CentralIndexSearchCriteria.Create(insertReq.appId.subclientId,
                                    GetIndexServer(insertReq))
                                .InsertNewItems(insertReq, (insertReq.opType != IndexOperationType.ADHOC_RESTORE && insertReq.opType != IndexOperationType.LIVE_REDIRECT_RESTORE) ? skipNonBackupMetadata : false, true);
                        }
                    }
                    catch (TimeoutException)
                    {
                        // Timeout of this thread while waiting for a mutex
                        GlobalInitializer.getLogger().Error(taskName,
                            "Mutex timeout for subclient:{0}", insertReq.appId.subclientId);

                        genericResp = new GenericResp();
                        genericResp.errorCode = CVResponse.MutexSubclientTimeout;
                        genericResp.errorMessage =
                            "Another operation is in process for this subclient";
                    }
                    catch (CustomException cex)
                    {
                        genericResp = new GenericResp
                        { errorCode = cex.ErrorCode, errorMessage = cex.Message };
                        GlobalInitializer.getLogger().logException(taskName, cex);
                    }
                    catch (Exception ex)
                    {
                        genericResp.errorMessage = ex.Message;
                        genericResp.errorCode = 3001;
                        GlobalInitializer.getLogger().logException(taskName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                genericResp.errorMessage = ex.Message;
                genericResp.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }
            return genericResp;
        }

        /// <summary>
        /// API to submit a transaction for a given appId/ClientId(tran) and transactionId
        ///     Each transaction id will have 1 collect folder and 1/more collect message files 
        /// </summary>
        /// <param name="insertReq">Holds the appId, ClientId, TransactionId, CollectMessage</param>
        /// <returns>Final status after the operation either successful or in error</returns>
        public GenericResp SubmitTransaction(CVCentralIndexItemReq insertReq)
        {
            string taskName = "SearchImpl:SubmitTransaction";
            GenericResp response = new GenericResp();
            try
            {
                string lockPrefix = "Transaction_" + insertReq.transactionID;
                //Create a diag trace and if there is no response for 30 mins then timeout occurs
                // This ensures that operations on the same transaction will be serialized in this box.
                using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(taskName, EdgeOperationType.Transaction,
                    insertReq.appId.subclientId, insertReq, response, lockPrefix, ServerConstants.MutextTimeOut))
                {
                    try
                    {
                        if (insertReq.indexingOptions == null)
                        {
                            insertReq.indexingOptions = new IndexingOptions
                            {
                                coreType = IndexCoreType.CI_READ_WRITE_CORE,
                                increaseTicks = true,
                                versionFlag = VersionFlags.ADD,
                            };
                        }
                        CentralIndexSearchCriteria indexSearchCriteria =
                        CentralIndexSearchCriteria.Create(insertReq.appId.subclientId, GetIndexServer(insertReq));
                        indexSearchCriteria.SubmitTransaction(insertReq);
                    }
                    catch (TimeoutException)
                    {
                        GlobalInitializer.getLogger().Error(taskName,
                            "Mutex timeout for subclient:{0}", insertReq.appId.subclientId);

                        response = new GenericResp();
                        response.errorCode = CVResponse.MutexSubclientTimeout;
                        response.errorMessage =
                            "Another operation is in process for this subclient";
                    }
                    catch (Exception ex)
                    {
                        response.errorMessage = ex.Message;
                        response.errorCode = 3001;
                        GlobalInitializer.getLogger().logException(taskName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                response.errorMessage = ex.Message;
                response.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }
            return response;
        }

        /// <summary>
        /// API to Erase central index items
        /// </summary>
        /// <param name="eraseReq">Core request object to be populated for each item being erased</param>
        /// <returns>Returns back a status of operation success or failure</returns>
        public GenericResp EraseItems(CVCentralIndexItemReq eraseReq)
        {
            GenericResp response = new GenericResp();

            string taskName = "SearchImpl:EraseItems";
            try
            {
                //Create a diag trace and if there is no response for 30 mins then timeout occurs
                // This ensures that operations on the same sub-client will be serialized in this box.
                using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(taskName, EdgeOperationType.Delete,
                    eraseReq.appId.subclientId, eraseReq, response, Constants.CentralIndexLockPrefix,
                    ServerConstants.MutextTimeOut))
                {
                    try
                    {
                        if (eraseReq.indexingOptions == null)
                        {
                            eraseReq.indexingOptions = new IndexingOptions
                            {
                                coreType = IndexCoreType.CI_READ_WRITE_CORE,
                                increaseTicks = true,
                                versionFlag = VersionFlags.HIDE
                            };
                        }
                        CentralIndexSearchCriteria indexSearchCriteria =
                            CentralIndexSearchCriteria.Create(eraseReq.appId.subclientId,
                                GetIndexServer(eraseReq));
                        indexSearchCriteria.HideItems(eraseReq);
                    }
                    catch (TimeoutException)
                    {
                        GlobalInitializer.getLogger().Error(taskName,
                            "Mutex timeout for subclient:{0}", eraseReq.appId.subclientId);

                        response = new GenericResp();
                        response.errorCode = CVResponse.MutexSubclientTimeout;
                        response.errorMessage =
                            "Another operation is in process for this subclient";
                    }
                    catch (Exception ex)
                    {
                        response = new GenericResp();
                        response.errorMessage = ex.Message;
                        response.errorCode = 3001;
                        GlobalInitializer.getLogger().logException(taskName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                response = new GenericResp();
                response.errorMessage = ex.Message;
                response.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }
            return response;
        }

        /// <summary>
        /// API used to delete specific metadata for an indexed item.
        /// This is used for central index items that are already backed up.
        /// </summary>
        /// <param name="updateReq">Core request object to be used</param>
        /// <returns>Returns back a status of operation success or failure</returns>
        public GenericResp DeleteProperties(CVCentralIndexItemReq updateReq)
        {
            GenericResp response = new GenericResp();

            string taskName = "SearchImpl:DeleteProperties";
            try
            {
                //Create a diag trace and if there is no response for 30 mins then timeout occurs
                // This ensures that operations on the same sub-client will be serialized in this box.
                using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(taskName,
                    EdgeOperationType.DeleteProperties, updateReq.appId.subclientId, updateReq, response,
                    Constants.CentralIndexLockPrefix, ServerConstants.MutextTimeOut))
                {
                    try
                    {
                        if (updateReq.indexingOptions == null)
                        {
                            updateReq.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                        }
                        CentralIndexSearchCriteria indexSearchCriteria =
                            CentralIndexSearchCriteria.Create(updateReq.appId.subclientId,
                                GetIndexServer(updateReq));
                        indexSearchCriteria.DeleteProperties(updateReq);
                    }
                    catch (TimeoutException)
                    {
                        GlobalInitializer.getLogger().Error(taskName,
                            "Mutex timeout for subclient:{0}", updateReq.appId.subclientId);

                        response = new GenericResp();
                        response.errorCode = CVResponse.MutexSubclientTimeout;
                        response.errorMessage =
                            "Another operation is in process for this subclient";
                    }
                    catch (CustomException cex)
                    {
                        response = new GenericResp
                        { errorCode = cex.ErrorCode, errorMessage = cex.Message };
                        GlobalInitializer.getLogger().logException(taskName, cex);
                    }
                    catch (Exception ex)
                    {
                        response = new GenericResp();
                        response.errorMessage = ex.Message;
                        response.errorCode = 3001;
                        GlobalInitializer.getLogger().logException(taskName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                response = new GenericResp();
                response.errorMessage = ex.Message;
                response.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }
            return response;
        }

        /// <summary>
        /// API to remove the central index items which are marked as deleted.
        /// Clients may call this API in a small time window to free up storage
        /// on the index server residing on their cluster.
        /// </summary>
        /// <param name="eraseReq">Request object providing source cloudId</param>
        /// <returns>Generic response carrying back final status of operation </returns>
        public GenericResp PruneDeletedItems(CVCentralIndexItemReq eraseReq)
        {
            GenericResp response = new GenericResp();
            string taskName = "SearchImpl:PruneDeletedItems";
            try
            {
                //Create a diag trace and if there is no response for 30 mins then timeout occurs
                // This ensures that operations on the same sub-client will be serialized in this box.
                using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(taskName, EdgeOperationType.Delete,
                    eraseReq.appId.subclientId, eraseReq, response, Constants.CentralIndexLockPrefix,
                    ServerConstants.MutextTimeOut))
                {
                    try
                    {
                        if (eraseReq.indexingOptions == null)
                        {
                            eraseReq.indexingOptions = new IndexingOptions
                            {
                                coreType = IndexCoreType.CI_READ_WRITE_CORE,
                                increaseTicks = true,
                                versionFlag = VersionFlags.HIDE
                            };
                        }
                        CentralIndexSearchCriteria indexSearchCriteria =
                            CentralIndexSearchCriteria.Create(eraseReq.appId.subclientId,
                                GetIndexServer(eraseReq));
                        indexSearchCriteria.PruneDeletedItems(eraseReq);
                    }
                    catch (TimeoutException)
                    {
                        GlobalInitializer.getLogger().Error(taskName,
                            "Mutex timeout for subclient:{0}", eraseReq.appId.subclientId);

                        response = new GenericResp();
                        response.errorCode = CVResponse.MutexSubclientTimeout;
                        response.errorMessage =
                            "Another operation is in process for this subclient";
                    }
                    catch (Exception ex)
                    {
                        response = new GenericResp();
                        response.errorMessage = ex.Message;
                        response.errorCode = 3001;
                        GlobalInitializer.getLogger().logException(taskName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                response = new GenericResp();
                response.errorMessage = ex.Message;
                response.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }
            return response;
        }

        /// <summary>
        /// API to accept the collect message in an incremental fashion from a source client.
        /// This allows the source client to send in batches of Collect messages.
        /// </summary>
        /// <param name="collectReq">CollectMessage containing the items with metadata</param>
        /// <returns>Accepts/Process the collect request for asynchronous processing</returns>
        public CVCentralIndexItemResp ProcessCollect(CVCentralIndexItemReq collectReq)
        {
            string taskName = "SearchImpl:ProcessCollect";
            CVCentralIndexItemResp response = new CVCentralIndexItemResp();
            try
            {
                // Subclient id 0 counts as missing. The thrown Exception becomes error 3001 with
                // status FAILED.
                if (collectReq == null || collectReq.appId == null || collectReq.appId.subclientId == 0)
                {
                    throw new Exception("Invalid subclient ID");
                }

                // The collect path is checked with File.Exists on the host running this code, so
                // the file must be reachable from here.
                if (string.IsNullOrEmpty(collectReq.collectPath) || System.IO.File.Exists(collectReq.collectPath) == false)
                {
                    throw new Exception(string.Format("Collect file does not exist:{0}", collectReq.collectPath));
                }

                if (GlobalInitializer.getLogger().GetLogLevel() >= LevelOfLogging.DEBUG_LEVEL_2)
                {
                    GlobalInitializer.getLogger().DebugLvl(taskName, LogLevel.DETAIL, "Collect Request  : [{0}]", EncodeWrapper.ToEncodedXml(collectReq));
                }
                // A missing id is replaced by a new GUID on the request itself, so the caller
                // learns it only from response.transactionID.
                if (string.IsNullOrEmpty(collectReq.transactionID))
                {
                    collectReq.transactionID = Guid.NewGuid().ToString();
                }
                // The processor returned by AddRequest supplies both the transaction id and the
                // status placed in the reply.
                var edgeProcessor = IndexBatchProcessor.AddRequest(collectReq);

                response.transactionID = edgeProcessor.TransactionID;
                response.progressStatus = edgeProcessor.Status;
            }
            catch (Pelvevel.InfoRetrieval.ExistingFilePathException ex)
            {
                // Path collisions get CI_ERROR_COLLIDING_ITEMS_ON_PATH, not the
                // ITEM_ALREADY_EXISTS code used by the item methods, and status FAILED.
                GlobalInitializer.getLogger().logException(taskName, ex);
                response.progressStatus = new ProgressStatus();
                response.progressStatus.status = ProcessingStatus.FAILED;
                response.error = new GenericResp();
                response.error.errorMessage = ex.Message;
                response.error.errorCode = CVResponse.CI_ERROR_COLLIDING_ITEMS_ON_PATH;
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(taskName, e);
                response.progressStatus = new ProgressStatus();
                response.progressStatus.status = ProcessingStatus.FAILED;
                response.error = new GenericResp();
                response.error.errorMessage = e.Message;
                response.error.errorCode = 3001;
            }
            if (GlobalInitializer.getLogger().GetLogLevel() >= LevelOfLogging.DEBUG_LEVEL_2)
            {
                GlobalInitializer.getLogger().DebugLvl(taskName, LogLevel.DETAIL, "Collect Response  : [{0}]", EncodeWrapper.ToEncodedXml(response));
            }
            return response;
        }

        /// <summary>
        /// API to delete the batch collect message request
        /// </summary>
        /// <param name="req">Request message with the transaction id etc.</param>
        /// <returns>Response indicating success or error</returns>
        public CVCentralIndexItemResp DeleteCollectResponse(CVCentralIndexItemReq req)
        {
            string taskName = "SearchImpl:DeleteCollectResponse";
            CVCentralIndexItemResp response = new CVCentralIndexItemResp();
            try
            {
                if (req == null || req.appId == null || req.appId.subclientId == 0)
                {
                    throw new Exception("Invalid subclient ID");
                }

                if (string.IsNullOrEmpty(req.transactionID))
                {
                    throw new Exception(string.Format("Invalid transaction ID:{0}", req.transactionID));
                }

                if (GlobalInitializer.getLogger().GetLogLevel() >= LevelOfLogging.DEBUG_LEVEL_2)
                {
                    GlobalInitializer.getLogger().DebugLvl(taskName, LogLevel.DETAIL, "Delete Request  : [{0}]", EncodeWrapper.ToEncodedXml(req));
                }
                var edgeProcessor = EdgeProcessor.Create(req.tranClientId, req.appId.subclientId, req.transactionID);

                // Directory.GetFiles throws DirectoryNotFoundException when the transaction folder
                // does not exist, which ends as error 3001. Files in subfolders are not passed to
                // the processor and go with the recursive Directory.Delete.
                var files = System.IO.Directory.GetFiles(edgeProcessor.TransactionPath);
                foreach (var file in files)
                {
                    edgeProcessor.Delete(file, true);
                }
                System.IO.Directory.Delete(edgeProcessor.TransactionPath, true);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(taskName, ex);
                response.error = new GenericResp();
                response.error.errorMessage = ex.Message;
                response.error.errorCode = 3001;
            }
            if (GlobalInitializer.getLogger().GetLogLevel() >= LevelOfLogging.DEBUG_LEVEL_2)
            {
                GlobalInitializer.getLogger().DebugLvl(taskName, LogLevel.DETAIL, "Delete Response  : [{0}]", EncodeWrapper.ToEncodedXml(response));
            }
            return response;
        }

        /// <summary>
        /// This has to be called at the end of the transaction to wait for its completion.
        /// </summary>
        /// <param name="req">along with subclient id and transaction id, this call will also provide the new out collect path when transaction is complete.</param>
        /// <returns></returns>
        public CVCentralIndexItemResp PollCollectStatus(CVCentralIndexItemReq req)
        {
            string taskName = "SearchImpl:PollCollectStatus";
            CVCentralIndexItemResp response = new CVCentralIndexItemResp();
            try
            {
                if (req == null || req.appId == null || req.appId.subclientId == 0)
                {
                    throw new Exception("Invalid subclient ID");
                }

                if (GlobalInitializer.getLogger().GetLogLevel() >= LevelOfLogging.DEBUG_LEVEL_2)
                {
                    GlobalInitializer.getLogger().DebugLvl(taskName, LogLevel.DETAIL,
                        $"Poll Request  : [{EncodeWrapper.ToEncodedXml(req)}], Time: [{DateTime.Now.ToString(System.DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss:ffff"))}]");
                }

                var edgeProcessor = EdgeProcessor.Create(req.tranClientId, req.appId.subclientId, req.transactionID);

                response.progressStatus = edgeProcessor.Status;
                response.transactionID = edgeProcessor.TransactionID;
                response.modifiedCollectPath = edgeProcessor.OutputFilePath;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(taskName, ex);
                response.error = new GenericResp();
                response.error.errorMessage = ex.Message;
                response.error.errorCode = 3001;
            }
            if (GlobalInitializer.getLogger().GetLogLevel() >= LevelOfLogging.DEBUG_LEVEL_2)
            {
                GlobalInitializer.getLogger().DebugLvl(taskName, LogLevel.DETAIL, "Poll Response  : [{0}]", EncodeWrapper.ToEncodedXml(response));
            }

            return response;
        }
        #endregion

        #region Search Methods

        /// <summary>
        /// <see cref="ISearch.Export"/>
        /// </summary>
        public virtual Stream Export(CVSearchReq req)
        {
            // With QueryParams null the writer is 0, because Convert.ToInt32 of a null string
            // returns 0. A missing "writer" key throws KeyNotFoundException. Value 0 then passes
            // only if CVExportSearchWriter defines it.
            int outType = Convert.ToInt32(QueryParams?["writer"]);
            return ExportSearchResults(req, outType);
        }

        /// <summary>
        /// Resolves index servers for the request, builds search criteria for the role found, and
        /// runs the search. Exceptions are turned into an errList on the reply. A CustomException
        /// keeps its code; anything else gets UnknownError.
        /// </summary>
        public CVSearchResp Search(CVSearchReq searchReq)
        {
            string methodName = "SearchImpl:Search";
            CVSearchResp searchResp = null;
            List<Error> errList = new List<Error>();
            try
            {
                if (searchReq == null)
                {
                    throw new Exception("Searchrequest is null");
                }
                Stopwatch sw = new Stopwatch();
                sw.Start();

                if (VERBOSE == true)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, LogLevel.VERBOSE,
                        "Search Request  : [{0}]",
                        EncodeWrapper.ToEncodedXml(searchReq));
                }

                // Calls ensureCIServer directly rather than prepareForSearch, so overrides of
                // prepareForSearch do not affect Search. It fills listOfCIServer and sets
                // ciServerType, engineid and solrRole, which GetSearchCriteria reads next.
                if (ensureCIServer(searchReq) == false)
                {
                    throw new CustomException(CVResponse.SearchPreperationFailed,
                        "Search preparation failed");
                }
                if (VERBOSE == true)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, LogLevel.VERBOSE,
                        "Search Request after processing : [{0}]",
                        EncodeWrapper.ToEncodedXml(searchReq));
                }
                SolrBaseSearchCriteria criteria = GetSearchCriteria(searchReq.mode);
                GlobalInitializer.getLogger().DebugLvl(methodName, LogLevel.DETAIL, "Initializing Base Search Criteria..");
                criteria.init(searchReq);
                // InitiateSearch runs only when init left no errors. Otherwise init's errors are
                // returned as they are in the criteria's response.
                if (criteria.SearchResponse.errList == null || criteria.SearchResponse.errList.Count == 0)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, LogLevel.VERBOSE, "Initializing Base Search Criteria completed..");
                    GlobalInitializer.getLogger().DebugLvl(methodName, LogLevel.DETAIL, "Initiating Search...");
                    criteria.InitiateSearch();
                    GlobalInitializer.getLogger().DebugLvl(methodName, LogLevel.VERBOSE, "Search Initiation completed...");
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, LogLevel.DETAIL, "BaseCriteria returned with error..");
                }
                searchResp = criteria.SearchResponse;
                sw.Stop();
                GlobalInitializer.getLogger().DebugLvl(methodName, LogLevel.DETAIL,
                    "Total Search time :[{0}]ms", sw.ElapsedMilliseconds);
            }
            catch (CustomException cex)
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, LogLevel.BRIEF, "Error in proccessing search result {0} [{1}]", cex.ErrorCode, cex.Message);
                errList.Add(new Error
                {
                    errLogMessage = cex.Message,
                    errorCode = cex.ErrorCode
                });
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(methodName, ex);
                errList.Add(new Error
                {
                    errLogMessage = ex.Message,
                    errorCode = CVResponse.UnknownError
                });
            }
            // When an exception ended the call before searchResp was set, a new response carries
            // only the error list.
            if (errList != null && errList.Count > 0)
            {
                if (searchResp == null)
                {
                    searchResp = new CVSearchResp();
                }
                searchResp.errList = errList;
            }
            if (VERBOSE == true)
            {
                // The literal 20 is passed as the log level here, while the condition uses
                // VERBOSE.
                GlobalInitializer.getLogger().DebugLvl(methodName, 20,
                    "Search response  : [{0}]", EncodeWrapper.ToEncodedXml(searchResp));
            }

            return searchResp;
        }

        private bool supportSolrOnlyCheckFailed(CVSearchReq req)
        {
            return false;
        }

        /// <summary>
        /// The one-argument form uses ensureCIServer. GetImportIndexSourceSearchCriteria passes
        /// ensureSearchServer to the two-argument form instead.
        /// </summary>
        protected virtual bool prepareForSearch(CVSearchReq req)
        {
            return prepareForSearch(req, ensureCIServer);
        }

        protected virtual bool prepareForSearch(CVSearchReq req, EnsureSearchServer ensureCIServer)
        {
            return ensureCIServer(req);
        }

        /// <summary>
        /// Returns true only when the request's role is one of the ten handled roles and a
        /// non-empty server list was built for it. On success it also records ciServerType and
        /// engineid. Exceptions other than NoResultsException are logged and turned into false.
        /// </summary>
        protected virtual bool ensureCIServer(CVSearchReq req, List<int> clientIdList = null)
        {
            try
            {
                // A null detail object, or a role outside the listed ten, throws here; the catch
                // below logs it and returns false.
                var engineRoleDetails = SearchUtils.GetCIEngineRoleDetails(req);
                if (engineRoleDetails != null &&
                    (engineRoleDetails.Role == CIEngineRole.EdgeRole ||
                     engineRoleDetails.Role == CIEngineRole.NFSRole ||
                     engineRoleDetails.Role == CIEngineRole.FSRole ||
                     engineRoleDetails.Role == CIEngineRole.VirtualMachineRole ||
                     engineRoleDetails.Role == CIEngineRole.ExchangeRole ||
                     engineRoleDetails.Role == CIEngineRole.ActiveDirectoryRole ||
                     engineRoleDetails.Role == CIEngineRole.OneDriveRole ||
                     engineRoleDetails.Role == CIEngineRole.SharePointRole ||
                     engineRoleDetails.Role == CIEngineRole.Dynamic365Role ||
                     engineRoleDetails.Role == CIEngineRole.TeamsRole))
                {
                    // Fails when getCIServerForRole cannot build a list for the role, or when the
                    // list ends up empty.
                    if (getCIServerForRole(engineRoleDetails, req) == false
                        || (req.listOfCIServer == null || req.listOfCIServer.Count == 0))
                    {
                        return false;
                    }
                }
                else
                {
                    throw new Exception("Role " + engineRoleDetails?.Role + " not found.");
                }

                if (req.listOfCIServer != null && req.listOfCIServer.Count > 0)
                {
                    // ciServerType follows only the first server in the list; later servers of
                    // another type do not change it.
                    ciServerType = req.listOfCIServer[0].type;
                    if (string.IsNullOrEmpty(engineid))
                    {
                        engineid = req.listOfCIServer[0].cloudID.ToString();
                    }
                }
            }
            catch (NoResultsException)
            {
                // NoResultsException reaches the caller instead of becoming false. When reached
                // from GetImportIndexSourceSearchCriteria, it is mapped to SearchPreperationFailed
                // there.
                throw;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SearchImpl::ensureCIServer()", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the role-specific CentralIndexSearchCriteria when solrRole is one of the ten
        /// handled roles, and a plain SolrBaseSearchCriteria otherwise. A ciServerType other than
        /// SOLR throws. The mode argument is not consulted.
        /// </summary>
        protected virtual SolrBaseSearchCriteria GetSearchCriteria(SiteMode mode)
        {
            SolrBaseSearchCriteria searchCriteria = null;
            if (ciServerType == SearchProvider.SOLR)
            {
                if (solrRole == CIEngineRole.EdgeRole
                        || solrRole == CIEngineRole.NFSRole
                        || solrRole == CIEngineRole.FSRole
                        || solrRole == CIEngineRole.VirtualMachineRole
                        || solrRole == CIEngineRole.ExchangeRole
                        || solrRole == CIEngineRole.ActiveDirectoryRole
                        || solrRole == CIEngineRole.OneDriveRole
                        || solrRole == CIEngineRole.SharePointRole
                        || solrRole == CIEngineRole.Dynamic365Role
                        || solrRole == CIEngineRole.TeamsRole
                        )
                {
                    searchCriteria = CentralIndexSearchCriteria.Create(solrRole);
                }
                else
                {
                    searchCriteria = new SolrBaseSearchCriteria();
                }
            }
            else
            {
                throw new Exception("Invalid ciServerType in search req");
            }

            return searchCriteria;
        }

        /// <summary>
        /// Walks the collect processing root as subclient, then transaction client, then
        /// transaction folders. Each pending batch that its processor allows is marked FAILED. Any
        /// exception stops the whole walk and is only logged.
        /// </summary>
        public static void ProcessPendingCollects()
        {
            var method = "SearchImpl:ProcessPendingCollects";
            try
            {
                var rootPath =
                    EdgeProcessor.GetProcessingRoot(DM2WebLib.dmConf.getRestoreFolderPath());
                if (Directory.Exists(rootPath) == false)
                {
                    return;
                }
                foreach (var subclientFolder in Directory.GetDirectories(rootPath))
                {
                    // Folder names must parse as positive integers. For example, root\123\45\abc
                    // gives subclient 123, client 45 and transaction abc, while a folder named tmp
                    // parses to 0 and is skipped.
                    int.TryParse(Path.GetFileName(subclientFolder), out int subclientid);
                    if (subclientid <= 0)
                    {
                        continue;
                    }
                    foreach (var cidFolder in Directory.GetDirectories(subclientFolder))
                    {
                        int.TryParse(Path.GetFileName(cidFolder), out int tranclientId);
                        if (tranclientId <= 0)
                        {
                            continue;
                        }
                        foreach (var tranFolder in Directory.GetDirectories(cidFolder))
                        {
                            string transaction = Path.GetFileName(tranFolder);
                            if (string.IsNullOrEmpty(transaction))
                            {
                                continue;
                            }
                            EdgeProcessor processor =
                                EdgeProcessor.Create(tranclientId, subclientid, transaction);
                            // Only batches that report AllowProcessingPendingBatch are marked; the
                            // status object is changed on the processor and nothing is returned.
                            if (processor.AllowProcessingPendingBatch == false)
                            {
                                continue;
                            }
                            processor.Status.status = ProcessingStatus.FAILED;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(method, e);
            }
        }

        /// <summary>
        /// A job id of 0 leaves whatever job id the logger already holds. The null-conditional call
        /// skips the update when getLogger returns null.
        /// </summary>
        private void SetJobIdForLogging(ulong jobid)
        {
            if (jobid > 0)
            {
                GlobalInitializer.getLogger()?.setJobId(jobid);
            }
        }

        /// <summary>
        /// Adds each cumulative prefix of the path to uniqueItems. With separator \, a\b\c.txt adds
        /// a, a\b and a\b\c.txt. A leading separator gives an empty first token that is skipped, so
        /// \a\b adds \a and \a\b. Split treats every character of PathSeparator as a separator.
        /// </summary>
        private void ExtractParentFolders(string item, ref HashSet<string> uniqueItems,
            PathImpl pathImpl)
        {
            string parentDirectory = String.Empty;
            var tokens = item.Split(pathImpl.PathSeparator.ToCharArray());
            foreach (var token in tokens)
            {
                parentDirectory = parentDirectory + token;
                // Empty tokens and a lone space are not added but still extend the prefix. For
                // example, a\\b would add a and a\\b, which FetchGUID prevents by rejecting
                // doubled separators first.
                if (!IsNullOrWhitespaceA(token) && token != "/" && token != @"\")
                {
                    uniqueItems.Add(parentDirectory);
                }

                parentDirectory = parentDirectory + pathImpl.PathSeparator;
            }
        }

        /// <summary>
        /// True only for null, empty or exactly one space. For example, two spaces or a tab return
        /// false.
        /// </summary>
        private bool IsNullOrWhitespaceA(string s)
        {
            return string.IsNullOrEmpty(s) || s == " ";
        }

        /// <summary>
        /// The three task methods set the job id for logging from centralIndex.jobId, or 0, and
        /// pass the request to ContentIndexingTasks unchanged.
        /// </summary>
        public CITaskMsgResp CreateCITask(CITaskMsgReq taskReq)
        {
            SetJobIdForLogging(taskReq?.centralIndex?.jobId ?? 0);
            return com.pelvevel.biz.CentralIndex.ContentIndexingTasks.CreateCITask(taskReq);
        }

        public CITaskMsgResp DoCITask(CITaskMsgReq taskReq)
        {
            SetJobIdForLogging(taskReq?.centralIndex?.jobId ?? 0);
            return com.pelvevel.biz.CentralIndex.ContentIndexingTasks.DoCITask(taskReq);
        }

        public CITaskMsgResp EndCITask(CITaskMsgReq taskReq)
        {
            SetJobIdForLogging(taskReq?.centralIndex?.jobId ?? 0);
            return com.pelvevel.biz.CentralIndex.ContentIndexingTasks.EndCITask(taskReq);
        }

        public CloudCollectionResp CreateCollectionUns(CloudCollectionReq req)
        {
            // Static dmClient calls, while GetEntityExtractorInfo below goes through a new
            // dmClient instance.
            return dmClient.CreateCollectionUns(req);
        }

        public CloudCollectionBulkResp CreateBatchCollectionUns(CloudCollectionBulkReq req)
        {
            return dmClient.CreateBatchCollectionUns(req);
        }

        public EntityDetailsResp GetEntityExtractorInfo(EntityDetailsReq req)
        {
            return new dmClient().GetEntityExtractorInfo(req);
        }

        /// <summary>
        /// The jobId of a null request becomes 0, which leaves the logger's job id unchanged;
        /// PerformImportIndexOperation then rejects the null request with BadParameters.
        /// </summary>
        public CVImportIndexResp ImportIndex(CVImportIndexReq importReq)
        {
            //Pass jobid from the request for logging purpose
            SetJobIdForLogging(Convert.ToUInt64(importReq?.jobId ?? 0));
            return PerformImportIndexOperation(importReq);
        }

        public GenericResp DropSubclientItems(SubClientIdxServerInfo subclientInfo)
        {
            return DropSubclientItemsFromIndex(subclientInfo);
        }

        /// <summary>
        ///     Get the list of virtual servers of type data source proxy or dcpe for a cloudId or subclientid
        /// </summary>
        public SEGetDataSourceRoutesResp GetDataSourceRoutes(SEGetDataSourceRoutesReq request)
        {
            return dmClient.GetDataSourceRoutes(request);
        }

        /// <summary>
        ///     <see cref="ISearch.PITCompareResults" />
        /// </summary>
        public Stream PITCompareResults(PITCompareSearchReq req)
        {
            // The writer value is read exactly as in Export; a null QueryParams gives 0 and a
            // missing key throws.
            int outType = Convert.ToInt32(QueryParams?["writer"]);
            return CompareResults(req, outType);
        }

        public ScaleIndexResp ScaleIndex(ScaleIndexReq req)
        {
            //Pass jobid from the request for logging purpose
            SetJobIdForLogging(Convert.ToUInt64(req?.jobId ?? 0));

            // A new IndexScaling is created for every request, so no scaling state is kept on this
            // instance.
            return new IndexScaling().ProcessScalingRequest(req);
        }

        /// <summary>
        /// Builds the server list for the role and sets solrRole when the list is non-empty. An
        /// empty galaxy filter fails at once. A fresh lookup happens only with exactly one galaxy
        /// filter that has app ids; otherwise the list already on the request is used.
        /// </summary>
        private bool getCIServerForRole(CIEngineRoleDetails roleDetails, CVSearchReq req)
        {
            if (req.advSearchGrp.galaxyFilter.Count == 0)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:getCIServerForRole", LogLevel.BRIEF,
                    "Edge:Galaxy security is empty. Search cannot continue.");
                return false;
            }

            // The cloud id of the first server already on the request narrows the lookup; 0 when
            // the request has none.
            int searchEngineCloudId = 0;
            if (req.listOfCIServer != null && req.listOfCIServer.Count > 0)
            {
                searchEngineCloudId = req.listOfCIServer[0].cloudID;
            }

            CVGalaxySecurityGroup galaxyFilter = null;
            // With more than one galaxy filter, no lookup happens and success depends on the list
            // the caller already supplied.
            if (req.advSearchGrp != null && req.advSearchGrp.galaxyFilter != null && req.advSearchGrp.galaxyFilter.Count == 1)
            {
                galaxyFilter = req.advSearchGrp.galaxyFilter[0];
                if (galaxyFilter.appIdList != null && galaxyFilter.appIdList.Count > 0)
                {
                    CIServers cIServers = null;
                    if (req.listOfCIServer != null)
                    {
                        cIServers = new CIServers();
                        cIServers.listOfCIServer = req.listOfCIServer;
                    }

                    // INCLUDE_SEARCH_ENGINE is matched ignoring case. For example, param
                    // include_search_engine with value 1 gives 1, while value abc fails TryParse
                    // and keeps 0.
                    int includeSearchEngine = 0;
                    if (req.searchProcessingInfo != null && req.searchProcessingInfo.queryParams != null)
                    {
                        int includeSearchEngineParamIndex = req.searchProcessingInfo.queryParams.FindIndex(param => param.param.Equals("INCLUDE_SEARCH_ENGINE", StringComparison.OrdinalIgnoreCase));
                        if (includeSearchEngineParamIndex != -1 && !string.IsNullOrEmpty(req.searchProcessingInfo.queryParams[includeSearchEngineParamIndex].value))
                        {
                            int includeSearchEngineVal = 0;
                            if (Int32.TryParse(req.searchProcessingInfo.queryParams[includeSearchEngineParamIndex].value, out includeSearchEngineVal))
                            {
                                includeSearchEngine = includeSearchEngineVal;
                            }
                        }
                    }
                    // Only the first app id of the filter chooses the servers, and the caller's
                    // existing list is passed along as a hint.
                    req.listOfCIServer = GetCIServer(galaxyFilter.appIdList[0], searchEngineCloudId, roleDetails.Role, roleDetails.CoreType, cIServers, includeSearchEngine);
                }
            }

            if (req.listOfCIServer == null || req.listOfCIServer.Count == 0)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:getCIServerForRole", LogLevel.BRIEF,
                    $"List of CIServer empty. Search cannot continue for subclient: [{galaxyFilter?.appIdList?.FirstOrDefault()}] and role: [{roleDetails?.Role}]");
                return false;
            }
            // solrRole changes only on success, so a failed lookup leaves the previous role on the
            // instance.
            solrRole = roleDetails.Role;

            return true;
        }

        /// <summary>
        /// Uses cloudId 0 and excludes search engines (0). Through GetCIServer the role comes from
        /// the subclient and the core is read-write.
        /// </summary>
        public static List<CIServer> GetIndexServer(int subclientid, CIServers ciServers = null)
        {
            return GetCIServer(subclientid, 0, ciServers, true, 0);
        }

        /// <summary>
        /// Returns the next page of search results from the result stream.
        /// When finished, call EndReadSearchResults
        /// </summary>
        /// <param name="id">This is set as streamresultid attribute of CVSearchResp received from Search Api</param>
        /// <returns></returns>
        public virtual CVSearchResp GetNextSearchResults(string id)
        {
            object cachedObject = CacheImpl.Get($@"StreamResultsId_{id}", CacheImpl.CacheEntity.SEARCHRESULTSTREAMREADER);
            CVSearchResp searchResp = null;
            List<Error> errList = new List<Error>();
            try
            {
                if (cachedObject == null)
                {
                    throw new CustomException(CVResponse.NoStreamResultsId, $@"Unable to retrieve results. Cannot find StreamResultId {id} in cache");
                }
                CvSearchResponseStreamReader streamReader = cachedObject as CvSearchResponseStreamReader;
                if (streamReader == null)
                {
                    throw new CustomException(CVResponse.NoStreamResultsId, $"Unable to retrieve results. invalid type of object found in cache for id {id}");
                }
                searchResp = streamReader.ReadNext();
                // End of stream is checked after reading, so the call that reaches the end returns
                // the page it read with an EmptyPageError attached.
                if (streamReader.EndOfStream)
                {
                    throw new CustomException(CVResponse.EmptyPageError, streamReader.LastErrorMsg);
                }
                if (searchResp == null)
                {
                    throw new CustomException(CVResponse.NoStreamResultsId, streamReader.LastErrorMsg);
                }
            }
            catch (CustomException ex)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:GetNextSearchResults", LogLevel.BRIEF, "Failed to read stream results: {0}", ex.Message);
                errList.Add(new Error { errorCode = ex.ErrorCode, errLogMessage = ex.Message });
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SearchImpl:GetNextSearchResults", ex);
                errList.Add(new Error { errorCode = CVResponse.UnknownError, errLogMessage = ex.Message });
            }
            if (errList != null && errList.Count > 0)
            {
                if (searchResp == null)
                {
                    searchResp = new CVSearchResp();
                }
                searchResp.errList = errList;
            }
            if (GlobalInitializer.getLogger().GetLogLevel() >= LevelOfLogging.DEBUG_LEVEL_10)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:GetNextSearchResults", LogLevel.DEBUG_LEVEL_10, "Search response  : [{0}]", EncodeWrapper.ToEncodedXml(searchResp));
            }
            return searchResp;
        }

        /// <summary>
        /// This method should be called to close stream after stream reading is done.
        /// This call is mandatory and must be called after finished reading from stream
        /// </summary>
        /// <param name="id">This is set as streamresultid attribute of CVSearchResp received from Search Api</param>
        /// <returns></returns>
        public virtual GenericResp EndReadSearchResults(string id)
        {
            GenericResp response = new GenericResp();
            try
            {
                string cacheKey = $@"StreamResultsId_{id}";
                object cachedObject = CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.SEARCHRESULTSTREAMREADER);
                if (cachedObject == null)
                {
                    throw new CustomException(CVResponse.NoStreamResultsId, $@"Unable to retrieve results. Cannot find StreamResultId {id} in cache");
                }
                CvSearchResponseStreamReader streamReader = cachedObject as CvSearchResponseStreamReader;
                if (streamReader == null)
                {
                    throw new CustomException(CVResponse.NoStreamResultsId, $"Unable to retrieve results. invalid type of object found in cache for id {id}");
                }
                streamReader.Close();
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:EndReadSearchResults", 4, "Removing streamreader from cache");
                CacheImpl.Remove(cacheKey, CacheImpl.CacheEntity.SEARCHRESULTSTREAMREADER);
            }
            catch (CustomException cex)
            {
                response.errorCode = cex.ErrorCode;
                response.errorMessage = cex.Message;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SearchImpl:EndReadSearchResults", ex);
                response.errorCode = CVResponse.UnknownError;
                response.errorMessage = ex.Message;
            }
            return response;
        }

        #endregion

        #region Export Methods

        /// <summary>
        /// Maps client ids to names from the first galaxy filter only, registers a converter for
        /// CLIENT_ID, and lists the names in summaryInfo.clients. When no clients are listed,
        /// exportInput is left unchanged.
        /// </summary>
        protected void FillExportInputBeforeSearchPreparation(ExportResultsInput exportInput, CVSearchReq searchReq)
        {
            //Populate required input information to execute export workflow
            if (searchReq.advSearchGrp != null && searchReq.advSearchGrp.galaxyFilter != null
                && searchReq.advSearchGrp.galaxyFilter.Count > 0
                && searchReq.advSearchGrp.galaxyFilter[0].clients != null
                && searchReq.advSearchGrp.galaxyFilter[0].clients.Count > 0)
            {
                Dictionary<int, string> clientId2Names = new Dictionary<int, string>();
                foreach (CVGalaxySecurityClient client in searchReq.advSearchGrp.galaxyFilter[0].clients)
                {
                    // Add throws ArgumentException for a repeated client id; ExportSearchResults
                    // logs it and rethrows.
                    clientId2Names.Add(client.clientId, client.clientName);
                }
                if (exportInput.convertFields == null)
                {
                    exportInput.convertFields = new Dictionary<string, ValueConverter.ValueConverterInput>();
                }

                exportInput.convertFields[SolrMetaField.CLIENT_ID] = new ValueConverter.ValueConverterInput
                {
                    convert = ValueConverter.ConvertToClientName,
                    converterInput = clientId2Names
                };

                // For example, clients (2, alpha) and (5, beta) give "alpha,beta", and CLIENT_ID
                // values 2 and 5 are shown as those names.
                exportInput.summaryInfo.clients = String.Join(",", clientId2Names.Values);
            }
        }

        /// <summary>
        /// This API handles all types of where write format are supported from writer argument:
        /// 1. Writes formatted output to log file only, framework automatically writes results to log file.(Primarily to support old browser search query)
        /// 2. Writes formatted output in csv format to upload file. (Exposed to UI UploadSearchResults)
        /// 3. Writes formatted output in csv format to download file. (Exposed to UI ExportSearchResults)
        /// 4. Writes results in raw form to log file. (primarily to support ransomware analytics.)
        /// </summary>
        /// <param name="searchReq"> request object</param>
        /// <param name="outType">Defines where search results will be written out</param>
        /// <returns></returns>
        public virtual Stream ExportSearchResults(CVSearchReq searchReq, int outType)
        {
            Stream exportStream = null;
            if (Enum.IsDefined(typeof(CVExportSearchWriter), outType) == false)
            {
                throw new Exception($"Invalid ouput type [{outType}]. The value is not defined in  {nameof(CVExportSearchWriter)} enum");
            }
            CVExportSearchWriter exportOutFmt = (CVExportSearchWriter)outType;

            //The default export type has to be set to SEARCH.
            //If the stats requests is part of export, then it has to be set to SEARCHWITHSTATS
            CVExportSearchType exportType = CVExportSearchType.SEARCH;
            // Only a non-empty statsRequest list switches the type; facet requests without stats
            // keep SEARCH.
            if (searchReq != null && searchReq.facetRequests != null && searchReq.facetRequests.statsRequest != null && searchReq.facetRequests.statsRequest.Count > 0)
            {
                exportType = CVExportSearchType.SEARCHWITHSTATS;
            }

            if (exportOutFmt == CVExportSearchWriter.SCREEN
                || exportOutFmt == CVExportSearchWriter.DOWNLOADSAVE)
            {
                //Construct export input parameter from searchRequest
                ExportResultsInput exportInput =
                    new ExportResultsInput { outputType = exportOutFmt, exportType = exportType, streamedMode = true };
                // A fresh instance does the export, so solrRole, ciServerType and engineid start
                // from their defaults and this instance's QueryParams is not carried over.
                exportStream = new SearchImpl().ExportSearchResults(searchReq, exportInput);
            }
            else if (exportOutFmt == CVExportSearchWriter.RAW)
            {
                exportStream = new SearchImpl().ExportRawSearchResults(searchReq);
            }
            else
            {
                throw new Exception($"Unsupported output type [{exportOutFmt}]");
            }

            return exportStream;
        }

        /// <summary>
        /// Prepares the request, builds role-specific search criteria, and lets the export class
        /// chosen by ExportFactory produce a stream. Failures are logged and rethrown, and the
        /// elapsed time is logged either way.
        /// </summary>
        public virtual Stream ExportSearchResults(CVSearchReq req, ExportResultsInput expInput)
        {
            Stream exportStream = null;
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                if (req == null)
                    throw new Exception("Export Search request supplied is NULL.");

                if (VERBOSE == true)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportSearchResults", LogLevel.VERBOSE,
                        "Export Request before processing : [{0}]",
                        EncodeWrapper.ToEncodedXml(req));
                }

                //Construct required input parameters before search preparation
                FillExportInputBeforeSearchPreparation(expInput, req);

                // Preparation resolves servers and sets solrRole, which GetSearchCriteria needs
                // below.
                if (prepareForSearch(req) == false)
                {
                    throw new Exception("Export preparation failed.");
                }

                if (req.listOfCIServer == null || req.listOfCIServer.Count == 0)
                {
                    ensureCIServer(req);
                }
                if (supportSolrOnlyCheckFailed(req))
                {
                    throw new Exception(
                        "Export not supported on target search engine, as it is not of type SOLR.");
                }
                if (VERBOSE == true)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportSearchResults", LogLevel.VERBOSE,
                        "Export Request after processing : [{0}]",
                        EncodeWrapper.ToEncodedXml(req));
                }

                SolrBaseSearchCriteria searchCriteria =
                    GetSearchCriteria(req.mode);

                //Get export criteria based on output type. Default csv output type
                SolrExportCriteria exportClass =
                    ExportFactory.GetExportCriteria(expInput);
                // The export class receives both the request and the role-specific search
                // criteria, and runs the search itself.
                exportClass.init(req, searchCriteria);
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportSearchResults", LogLevel.DETAIL, "Initiating Export...");
                exportStream = exportClass.ExportStream();
                // A null stream is logged as a failed export but still returned to the caller as
                // null.
                if (exportStream != null)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportSearchResults", LogLevel.VERBOSE, "Export completed...");
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportSearchResults", LogLevel.BRIEF, "Export Failed...");
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SearchImpl:ExportSearchResults", ex);
                throw;
            }
            finally
            {
                sw.Stop();
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportSearchResults", LogLevel.BRIEF,
                    "Time taken by Export [{0}]ms", sw.ElapsedMilliseconds);
            }

            return exportStream;
        }

        /// <summary>
        ///  API to handle export in raw format i.e index server will aggregate search results into a stream and 
        /// sent it back.
        /// </summary>

        public virtual Stream ExportRawSearchResults(CVSearchReq req)
        {
            Stream exportStream = null;
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                if (req == null)
                    throw new Exception("Export Search request supplied is NULL.");

                if (VERBOSE == true)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportRawSearchResults", LogLevel.VERBOSE,
                        "Export Request before processing : [{0}]",
                        EncodeWrapper.ToEncodedXml(req));
                }

                if (prepareForSearch(req) == false)
                {
                    throw new Exception("Export preparation failed.");
                }

                if (req.listOfCIServer == null || req.listOfCIServer.Count == 0)
                {
                    ensureCIServer(req);
                }
                if (supportSolrOnlyCheckFailed(req))
                {
                    throw new Exception(
                        "Export not supported on target search engine, as it is not of type SOLR.");
                }
                if (VERBOSE == true)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportRawSearchResults", LogLevel.VERBOSE,
                        "Export Request after processing : [{0}]",
                        EncodeWrapper.ToEncodedXml(req));
                }

                SolrBaseSearchCriteria searchCriteria = GetSearchCriteria(req.mode);
                searchCriteria.init(req);
                if (searchCriteria.SearchResponse.errList == null ||
                    searchCriteria.SearchResponse.errList.Count == 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportRawSearchResults", LogLevel.DETAIL, "Initiating ExecuteStream ...");

                    // The stopwatch stops when this method returns, so the logged time covers
                    // preparation up to handing back the stream, not reading it.
                    exportStream = searchCriteria.ExecuteStream();
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportRawSearchResults",
                        LogLevel.VERBOSE,
                        "The direct search stream has been returned to the caller");
                }
                else
                {
                    throw new Exception($"Failed to initialize ExportCriteria {searchCriteria.SearchResponse.errList[0].errLogMessage}..");
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SearchImpl:ExportRawSearchResults", ex);
                throw;
            }
            finally
            {
                sw.Stop();
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportRawSearchResults", LogLevel.BRIEF,
                    "Time taken by Export [{0}]ms", sw.ElapsedMilliseconds);
            }

            return exportStream;
        }

        #endregion Export Methods

        #region Import Index Operation

        /// <summary>
        /// API to import the index entries from source subclient to destination subclient
        /// </summary>
        /// <param name="importReq">Phase based input parameter to initiate import index operation</param>
        /// <returns>Phase based result for the import index operation</returns>
        public CVImportIndexResp PerformImportIndexOperation(CVImportIndexReq importReq)
        {
            CVImportIndexResp importIdxResp = null;
            ulong jobid = 0;
            try
            {
                if (importReq == null)
                {
                    throw new CustomException(CVResponse.BadParameters, "ImportReq is null");
                }
                jobid = Convert.ToUInt64(importReq.jobId);
                LogUtil.LogXMLObject("SearchImpl:PerformImportIndexOperation", "Request received", importReq, jobid, LogLevel.VERBOSE);

                if (importReq.destinationAppId <= 0)
                {
                    throw new CustomException(CVResponse.BadParameters, "Invalid destination subclientid");
                }

                // The destination must be a valid index cloud. Its first server, after removing
                // duplicate URLs, is the only one passed to the criteria.
                CIServer destCIServer = GetImportIndexDestinationServer(importReq.destinationAppId, jobid);
                CentralIndexSearchCriteria importIdxSearchCriteria = CentralIndexSearchCriteria.Create(importReq.destinationAppId, new List<CIServer> { destCIServer });
                SolrBaseSearchCriteria sourceCriteria = null;

                // Other operation types pass a null source criteria, so only the capture phases
                // run a source search.
                if (importReq.importOpType == ImportIndexOpType.CAPTURE || importReq.importOpType == ImportIndexOpType.CAPTURE_N_IMPORT)
                {
                    sourceCriteria = GetImportIndexSourceSearchCriteria(importReq.searchReq);
                }
                importIdxResp = importIdxSearchCriteria.ImportIndex(importReq, sourceCriteria);
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException("SearchImpl:PerformImportIndexOperation", e);
                // A partial response from ImportIndex is kept when it exists, and only its error
                // is overwritten.
                CustomException cexp = GetCustomException(e);
                importIdxResp = importIdxResp ?? new CVImportIndexResp();
                importIdxResp.error = new Error
                {
                    errLogMessage = e.Message,
                    errorCode = cexp.ErrorCode
                };
                if (e is SearchServerException)
                {
                    // The message is replaced by a busy text for timeouts and a down text
                    // otherwise, and the failed host names go into customMap.
                    string[] failedServers = (e as SearchServerException).GetFailedSolrHostnames();
                    if (e is SearchServerTimeoutException)
                    {
                        importIdxResp.error.errLogMessage = "Index server [" + StringUtil.JoinValues(",", failedServers) + "] is busy";
                    }
                    else
                    {
                        importIdxResp.error.errLogMessage = "Index server [" + StringUtil.JoinValues(",", failedServers) + "] is down";
                    }
                    importIdxResp.error.customMap = new AppMsg.NameValueMap { name = "INDEX_SERVERS", values = failedServers != null ? failedServers.ToList() : null };
                }
            }
            //Print as error to avoid noise
            int loglevel = (importIdxResp?.error != null) ? LogLevel.LOG_ERR : LogLevel.VERBOSE;
            // jobid stays 0 when the request failed before its job id was read.
            LogUtil.LogXMLObject("SearchImpl:PerformImportIndexOperation", "Reponse returned", importIdxResp, jobid, loglevel);
            return importIdxResp;
        }

        /// <summary>
        /// Get the destination CIServer information based on the destination subclient id
        /// </summary>
        /// <param name="destAppId">Destination subclient</param>
        /// <param name="uJobId">Job id for logging</param>
        /// <returns>Subclient information</returns>
        private CIServer GetImportIndexDestinationServer(int destAppId, ulong uJobId)
        {
            CIServer ciServer = null;
            try
            {
                LogUtil.getLogger().DebugLvl("SearchImpl:GetImportIndexDestinationServer", 4, uJobId, $"Fetching destination server information for subclientid: {destAppId}");

                var serverList = GetCIServer(destAppId, 0);
                if (serverList == null || serverList.Count == 0)
                {
                    throw new CustomException(CVResponse.ImportIndexOpDestSubclientNotFound, $"Failed to find destination server information for subclient: {destAppId}");
                }
                //Remove duplicates based on service url
                serverList = serverList.DistinctBy(server => server.cIServerURL)?.ToList();
                // DistinctBy keeps the first server per URL. For example, A at u1, B at u1 and C
                // at u2 leave A and C, and A is chosen.
                ciServer = serverList[0];
                if (AnalyticsEngineImpl.IsValidCloud(ciServer.cloudID) == false)
                {
                    //We may have a stale value in cache. Remove cache and try once more
                    AnalyticsEngineImpl.RefreshEngineInfo(AnalyticsEngineImpl.EAnalyticsRemoveCaller.REVIEWSET,
                        "Refresh the cache from ImportIndex API");
                }
                // The second check runs against the refreshed cache; a cloud still invalid then
                // ends the import.
                if (AnalyticsEngineImpl.IsValidCloud(ciServer.cloudID) == false)
                {
                    throw new CustomException(CVResponse.ImportIndexOpInvalidDestServer, $"Destination server [{ciServer.engineName}] is not valid for import index operation.");
                }
            }
            catch (CustomException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new CustomException(CVResponse.ImportIndexOpDestSubclientNotFound, e.Message);
            }
            return ciServer;
        }

        /// <summary>
        /// Returns source search criteria used for phase1-capture index operation.
        /// </summary>
        /// <param name="searchReq">Source search result information </param>
        /// <returns>Source search criteria</returns>
        public SolrBaseSearchCriteria GetImportIndexSourceSearchCriteria(CVSearchReq searchReq)
        {
            SolrBaseSearchCriteria sourceCriteria = null;
            try
            {
                if (searchReq == null)
                {
                    throw new CustomException(CVResponse.BadParameters, "Search request is invalid");
                }
                // ensureSearchServer picks servers by the single app id when there is one, and by
                // cloud id through ensureCIServer otherwise.
                if (prepareForSearch(searchReq, ensureSearchServer) == false)
                {
                    throw new CustomException(CVResponse.SearchPreperationFailed, "Failed to prepare the search request");
                }

                if (VERBOSE == true)
                {
                    LogUtil.getLogger().DebugLvl("SearchImpl:GetImportIndexSourceSearchCriteria", LogLevel.VERBOSE,
                       "Search Request after processing : [{0}]",
                       EncodeWrapper.ToEncodedXml(searchReq));
                }
                sourceCriteria = GetSearchCriteria(searchReq.mode);
                sourceCriteria.init(searchReq);
            }
            catch (SolrServerInitializationFailedException ssife)
            {
                throw new CustomException(CVResponse.SOLR_ERROR, ssife.Message);
            }
            catch (NoAssociatedClientsException)
            {
                throw new CustomException(CVResponse.InvalidGalaxySecurity, "No associated clients");
            }
            catch (NoResultsException)
            {
                throw new CustomException(CVResponse.SearchPreperationFailed, "No results found");
            }
            catch (SearchServerTimeoutException)
            {
                // C# uses the first matching catch, so a timeout that is also a
                // SearchServerException gets SearchTimeoutError rather than SOLR_ERROR.
                throw new CustomException(CVResponse.SearchTimeoutError, "Search server timed out");
            }
            catch (SearchServerException e)
            {
                throw new CustomException(CVResponse.SOLR_ERROR, "Failed to reach server " + string.Join(",", e.GetFailedSolrHostnames()));
            }
            catch (NotSupportedException)
            {
                throw new CustomException(CVResponse.IndexCriteriaNotInitialized, "Current search not supported");
            }
            catch (Exception e)
            {
                throw new CustomException(3001, e.Message);
            }
            return sourceCriteria;
        }

        /// <summary>
        /// Ensure setting the CIServer to capture index for phase1.
        /// </summary>
        ///<param name="req">search request that represents source subclientid</param>
        ///<param name="clientIds">List to clientid (optional)</param>
        /// <returns>true if CI server is set</returns>
        protected bool ensureSearchServer(CVSearchReq req, List<int> clientIds = null)
        {
            bool retVal = true;
            if (req != null && req.advSearchGrp?.galaxyFilter?.Count > 0 && req.advSearchGrp.galaxyFilter[0]?.appIdList?.Count == 1)
            {
                var subclientId = req.advSearchGrp.galaxyFilter[0].appIdList[0];
                LogUtil.getLogger().DebugLvl("SearchImpl:ensureSearchServer", LogLevel.VERBOSE, $"Server selection will be based on appId [{subclientId}]");
                // The request's existing server list is passed as the entity hint, and the third
                // argument asks for full server URLs.
                List<CIServer> ciServerList = GetSearchServer(subclientId, new CIServers() { listOfCIServer = req.listOfCIServer }, true/*Ensure full solr url*/);
                if (ciServerList == null || ciServerList.Count == 0)
                {
                    throw new CustomException(CVResponse.CentralIndexErrorIndexServerNoRecords, $"Failed to find server information for subclient [{subclientId}]");
                }
                req.listOfCIServer = ciServerList;
            }
            else if (req != null && req.advSearchGrp?.galaxyFilter?.Count > 0 && req.advSearchGrp.galaxyFilter[0]?.appIdList?.Count > 1)
            {
                LogUtil.getLogger().DebugLvl("SearchImpl:ensureSearchServer", LogLevel.VERBOSE, $"Server selection will be based on cloudId as the request has more than 1 appids");
                // In this branch the result of ensureCIServer is returned, so false can come back
                // without an exception.
                retVal = ensureCIServer(req);
            }
            else
            {
                throw new CustomException(CVResponse.InvalidGalaxySecurity, "Failed to find galaxy filter list for current user");
            }
            return retVal;
        }

        /// <summary>
        /// Get the CI Server for subclient/cloud engine.
        /// </summary>
        /// <param name="appId">SubclientId</param>
        /// <param name="entities">Null</param>
        /// <param name="ensureFullSolrUrl">Should the Solr url to be generated fully or not</param>
        /// <returns>CIServer</returns>
        public List<CIServer> GetSearchServer(int appId, CIServers entities, bool ensureFullSolrUrl = false)
        {
            List<CIServer> retIndexServers = null;
            int cloudId = new dmFastServer().getCloudIdForSubClient(appId);
            if (AnalyticsEngineImpl.IsValidCloud(cloudId))
            {
                LogUtil.getLogger().DebugLvl("SearchImpl:GetSearchServer", LogLevel.VERBOSE, $"{cloudId} is a index server cloud Id. So fetching the server information based on {appId} and its role");
                solrRole = SearchUtils.GetRoleName(appId);
                retIndexServers = GetCIServer(appId, cloudId, entities, true, 0);
            }
            else
            {
                LogUtil.getLogger().DebugLvl("SearchImpl:GetSearchServer", LogLevel.VERBOSE, $"{cloudId} is a search engine cloud Id or invalid cloud. Try to find the server information from list of search engines");
                retIndexServers = dataService.CIServerImpl.getCIServersByCloudId(cloudId);
                if (retIndexServers != null && ensureFullSolrUrl == true)
                {
                    retIndexServers.ForEach(server =>
                    {
                        server.cIServerURL = $"http://{server.hostName}:{server.basePort}/{GetServerContext(server.version)}";
                    });
                }
            }
            return retIndexServers;
        }
		
        /// <summary>
        /// Compares ignoring case against four known version constants. A null or unrecognized
        /// version yields the empty string.
        /// </summary>
        protected string GetServerContext(string version)
        {
            string retVal = string.Empty;
            if (String.Equals(version, SolrConstants.SOLR_10_VERSION, StringComparison.OrdinalIgnoreCase) == true)
            {
                retVal = SolrConstants.SOLR10_CONTEXT;
            }
            else if (String.Equals(version, SolrConstants.SOLR_11_VERSION, StringComparison.OrdinalIgnoreCase) == true)
            {
                retVal = SolrConstants.SOLR11_CONTEXT;
            }
            else if (String.Equals(version, SolrConstants.SOLR_43_VERSION, StringComparison.OrdinalIgnoreCase) == true)
            {
                retVal = SolrConstants.SOLR43_CONTEXT;
            }
            else if (string.Equals(version, SolrConstants.SOLR_ENTITY_VERSION, StringComparison.OrdinalIgnoreCase) == true)
            {
                retVal = SolrConstants.SOLR_ENTITY_CONTEXT;
            }
            return retVal;
        }
        /// <summary>
        /// API to remove the index entries from the CVCENTRALINDEX
        /// </summary>
        /// <param name="eraseReq">This req should carry the search query to be applied and
        /// also the cloudId of the subclient</param>
        /// <returns>Generic resp indicated success or failure</returns>
        public GenericResp EraseByQuery(CVSearchReq eraseReq)
        {
            GenericResp retVal = new GenericResp();
            var taskName = "SearchImpl:EraseByQuery";
            try
            {
                int appId = 0;
                int cloudId = 0;

                if (eraseReq?.advSearchGrp?.galaxyFilter?[0].appIdList?.Count > 0)
                {
                    appId = eraseReq.advSearchGrp.galaxyFilter[0].appIdList[0];
                }

                if (eraseReq.listOfCIServer?.Count > 0)
                {
                    cloudId = eraseReq.listOfCIServer[0].cloudID;
                }

                // The lock here is built directly with new MethodDiag rather than through
                // MethodDiagFactory, with a 300000 ms limit instead of
                // ServerConstants.MutextTimeOut.
                try
                {
                    //Create a diag trace and if there is no response for 5 mins then timeout occurs
                    // This ensures that operations on the same sub-client will be serialized in this box.
                    using (new MethodDiag(taskName, EdgeOperationType.EraseDeleted, appId, eraseReq, retVal,
                        Constants.CentralIndexLockPrefix, 300000))
                    {
                        CentralIndexSearchCriteria.Create(appId, GetCIServer(appId, cloudId)).HideItemsByQuery(
                            eraseReq);
                    }
                }
                catch (TimeoutException)
                {
                    GlobalInitializer.getLogger().Error(taskName, "Mutex timeout for subclient:{0}", appId);

                    retVal = new GenericResp();
                    retVal.errorCode = CVResponse.MutexSubclientTimeout;
                    retVal.errorMessage = "Another operation is in process for this subclient";
                }
                catch (Exception ex)
                {
                    retVal = new GenericResp();
                    retVal.errorMessage = ex.Message;
                    retVal.errorCode = 3001;
                    GlobalInitializer.getLogger().logException(taskName, ex);
                }
            }
            catch (Exception ex)
            {
                retVal = new GenericResp();
                retVal.errorMessage = ex.Message;
                retVal.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }
            return retVal;
        }

        /// <summary>
        /// API to get status of Index Modify operation
        /// </summary>
        /// <param name="token">Token populated within the response of Index Modify operation which indicates an async operation</param>
        /// <returns>Generic resp providing current status of the Indexer operation </returns>
        public GenericAsyncResp GetIndexOperationStatus(string token)
        {
            GenericAsyncResp retVal = new GenericAsyncResp();
            retVal.status = ProcessingStatus.FAILED;
            try
            {
                object obj = CacheImpl.Get(token);
                if (obj is GenericAsyncResp)
                {
                    retVal = obj as GenericAsyncResp;
                }
                else
                {
                    retVal.errorCode = CVResponse.ERRCODE_INVALID_TOKEN;
                    retVal.errorMessage = "Token " + token + " not present in cache with valid response";
                }
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:GetIndexOperationStatus", LogLevel.DEBUG_LEVEL_10,
                    $"Indexoperation token [{token}] status = [{retVal.status}] error = [{retVal.errorCode}] [{retVal.errorMessage}] ");
            }
            catch (Exception ex)
            {
                retVal.errorCode = CVResponse.UnknownError;
                retVal.errorMessage = ex.Message;
                retVal.status = ProcessingStatus.FAILED;
            }
            return retVal;
        }

        /// <summary>
        /// Validates the subclient, resolves its index servers through GetIndexServer(req), which
        /// may default the request's options, and returns the criteria's async reply. No lock is
        /// taken here.
        /// </summary>
        public GenericAsyncResp ProcessCIPreviewRetention(CVCentralIndexItemReq req)
        {
            string taskName = "SearchImpl:ProcessCIPreviewRetention";
            GenericAsyncResp resp = new GenericAsyncResp();
            LogUtil.LogXMLObject(taskName, "Request received", req, 0, LogLevel.DEBUG_LEVEL_10);
            try
            {
                if ((req?.appId?.subclientId ?? 0) <= 0)
                {
                    throw new CustomException(CVResponse.BadParameters, "Input subclient id is invalid");
                }
                //Process based on subclient
                List<CIServer> indexServers = GetIndexServer(req);
                resp = CentralIndexSearchCriteria.Create(req.appId.subclientId, indexServers).ProcessCIPreviewRetention(req);
            }
            catch (CustomException cex)
            {
                resp.status = ProcessingStatus.FAILED;
                resp.errorCode = cex.ErrorCode;
                resp.errorMessage = cex.Message;
            }
            catch (Exception ex)
            {
                resp.status = ProcessingStatus.FAILED;
                resp.errorCode = CVResponse.UnknownError;
                resp.errorMessage = ex.Message;
            }
            LogUtil.LogXMLObject(taskName, "Response sent", resp, 0, LogLevel.VERBOSE);
            return resp;
        }

        /// <summary>
        /// Runs index reparation for each subclient in the request. A subclient is processed only
        /// when its backup set type is unset or MailboxLevel. An exception on one subclient stops
        /// the rest; 3022 marks argument errors and 3001 other failures.
        /// </summary>
        public GenericResp ProcessExchangeIdxReparation(ExchangeIdxReparationReq req)
        {
            var method = "SearchImpl:ProcessExchangeIdxReparation";
            GenericResp idxrepResp = new GenericResp();
            long jobId = 0;

            try
            {
                if (req.scInfo == null || req.scInfo.Count == 0)
                {
                    throw new ArgumentException("SubclientId is missing.");
                }

                if (req.isjobIdSet)
                {
                    jobId = req.jobId;
                    GlobalInitializer.getLogger().DebugLvl(method, LogLevel.BRIEF, "Received JobId {0} reparation request.", jobId);
                }

                foreach (var subclientInfo in req.scInfo)
                {
                    // Subclients of any other backup set type are skipped without an error.
                    if (subclientInfo.isbackupSetTypeSet == false ||
                        subclientInfo.backupSetType == ExchangeOnePassBackupsetType.MailboxLevel)
                    {

                        // We can use default criteria if source and destination cloud id are same
                        // for correctness, passing null as wrapper
                        CIServers entities = null;

                        // A positive recovery point wins over a single user. For example, one user
                        // with GUID AB12 and no recovery point targets entity ab12 in lower case,
                        // while two users leave entities null.
                        if (req.isrecoveryPointSet && req.recoveryPoint.recoveryPointId > 0)
                        {
                            entities = new CIServers
                            {
                                listOfCIServer = new List<CIServer>
                                {
                                    new CIServer
                                    {
                                        recoveryPointId = req.recoveryPoint.recoveryPointId,
                                    }
                                }
                            };
                        }
                        else if (subclientInfo?.users?.Count == 1)
                        {
                            entities = new CIServers
                            {
                                listOfCIServer = new List<CIServer>
                                {
                                    new CIServer
                                    {
                                        entityType = CvEntitiesMsg.EntityType.USER,
                                        entityGUID = subclientInfo.users.First().userGUID.ToLower(),
                                    }
                                }
                            };
                        }
                        var ciservers = GetIndexServer(subclientInfo.subclientId, entities);
                        // Each server is repaired separately. In cloud mode the loop stops after
                        // the first server, while in server mode every listed server is processed.
                        foreach (var cisrvr in ciservers)
                        {
                            List<CIServer> listOfCIServer = new List<CIServer>();
                            listOfCIServer.Add(cisrvr);
                            ExchangeIdxObjectReparation.Create((ExchangeIdxReparationType)req.reparationType, subclientInfo, listOfCIServer, jobId).reparate();

                            // Only once for cloud mode , multiple time for server mode
                            if (AnalyticsEngineImpl.IsCloudMode(cisrvr.cloudID))
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (e is ArgumentException)
                {
                    idxrepResp.errorCode = 3022;
                }
                else if (e is TimeoutException)
                {
                    idxrepResp.errorCode = CVResponse.MutexSubclientTimeout;
                }
                else
                {
                    idxrepResp.errorCode = 3001;
                }

                idxrepResp.errorMessage = e.Message;
                ExchangeIndexLogger.Logger.logException(method, e);
            }
            return idxrepResp;
        }

        /// <summary>
        /// API to delete subclient items from index
        /// This function deletes the index entries for a deleted subclient.
        /// This should only be called for dropping deleted subclient index items, never to be called for valid subclients.
        /// There is design restriction to block this from command center, hence protected with token
        /// This API deletes data regardless of the jobs retained.
        /// </summary>
        /// <param name="subclientInfo">SubclientId to be dropped from index</param>
        /// <returns>resp confirms success or failure</returns>
        public GenericResp DropSubclientItemsFromIndex(SubClientIdxServerInfo subclientInfo)
        {
            GenericResp resp = new GenericResp();
            string taskName = "SearchImpl:DropSubclientItemsFromIndex";
            try
            {
                int subclientId = subclientInfo?.appId?.subclientId ?? 0;
                if (subclientId == 0)
                {
                    throw new ArgumentException("Subclient ID is missing");
                }
                var dmClient = new DM2WebDB.dmClient();
                // Refuses any subclient that dmClient still reports as valid, so this path only
                // reaches deleted subclients.
                if (dmClient.IsSubclientValid(subclientId))
                {
                    throw new ArgumentException($"SubclientID [{subclientId}] is a valid subclient. This API can only be called for deleted subclients");
                }

                // A single item carrying APPID set to the subclient id describes what to drop; no
                // paths or guids are involved.
                CVCentralIndexItemReq req = new CVCentralIndexItemReq
                {
                    appId = new CvEntitiesMsg.GenericEntity { subclientId = subclientId },
                    indexItems = new List<CVCentralIndexItem>
                    {
                        new CVCentralIndexItem
                        {
                            customProperties = new AppMsg.NameValueMaps
                            {
                                nameValues = new List<AppMsg.NameValueMap>
                                {
                                    new AppMsg.NameValueMap
                                    {
                                        name = "APPID",
                                        value = subclientId.ToString()
                                    }
                                }
                            }
                        }
                    },
                    indexingOptions = SearchUtils.GetDefaultIndexingOption(),
                };
                // The servers come from the caller, because no server lookup is made here.
                var servers = subclientInfo.indexServers.listOfCIServer;
                CentralIndexSearchCriteria indexSearchCriteria = CentralIndexSearchCriteria.Create(subclientId, servers);
                indexSearchCriteria.DropSubclientItemsFromIndex(req);
            }
            catch (ArgumentException aex)
            {
                GlobalInitializer.getLogger().Error(taskName, aex.Message);
                resp = new GenericResp();
                resp.errorMessage = aex.Message;
                resp.errorCode = 3022;
                GlobalInitializer.getLogger().logException(taskName, aex);
            }
            catch (Exception ex)
            {
                resp = new GenericResp();
                resp.errorMessage = ex.Message;
                resp.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }
            return resp;
        }
        //
        // Summary:
        //     API used to initiate stats related information of an Exchange index object
        //
        // Parameters:
        //   idxStatReq:
        //     This request carries the entire information required to store the stats information
        //     of an exchange index object.
        //
        // Returns:
        //     Generic resp indicating the success or error of the stats information.
        public GenericResp processExchangeIdxStatsReq(ExchangeIdxStatsReq idxStatReq)
        {
            var methodName = "SearchImpl:processExchangeIdxStatsReq";
            GenericResp exchIdxStatResp = new GenericResp();

            try
            {
                com.pelvevel.biz.ExchangeIndex.IndexStats.ExchangeIndexStats.Create(idxStatReq).processIdxStats(idxStatReq);
            }
            catch (Exception e)
            {
                // The code is 3022 for ArgumentException, MutexSubclientTimeout for
                // TimeoutException and 3001 otherwise. Errors are logged through
                // ExchangeIndexLogger rather than the global logger.
                if (e is ArgumentException)
                {
                    exchIdxStatResp.errorCode = 3022;
                }
                else if (e is TimeoutException)
                {
                    exchIdxStatResp.errorCode = CVResponse.MutexSubclientTimeout;
                }
                else
                {
                    exchIdxStatResp.errorCode = 3001;
                }

                exchIdxStatResp.errorMessage = e.Message;
                ExchangeIndexLogger.Logger.logException(methodName, e);
            }
            return exchIdxStatResp;
        }

        /// <summary>
        /// Rejects an unset or zero appType with 3022 before calling BasePopulateIdxStats. An
        /// ArgumentException raised inside populateIdxStats lands in the inner generic catch and
        /// becomes 3001, not 3022.
        /// </summary>
        public GenericResp populateIdxStatsReq(PopulateIdxStatsReq idxDBStatsReq)
        {
            GenericResp populateDBIdxStatResp = new GenericResp();
            var taskName = "SearchImpl:populateIdxStatsReq";
            try
            {
                if (!idxDBStatsReq.isappTypeSet || idxDBStatsReq.appType == 0)
                {
                    throw new ArgumentException("App Type is missing");
                }

                try
                {
                    BasePopulateIdxStats.Create(idxDBStatsReq).populateIdxStats(idxDBStatsReq);
                }
                catch (TimeoutException)
                {
                    // Timeout occured
                    populateDBIdxStatResp = new GenericResp();
                    populateDBIdxStatResp.errorCode = CVResponse.MutexSubclientTimeout;
                    populateDBIdxStatResp.errorMessage = "Another operation is in process for this subclient";
                }
                catch (Exception ex)
                {
                    populateDBIdxStatResp = new GenericResp();
                    populateDBIdxStatResp.errorMessage = ex.Message;
                    populateDBIdxStatResp.errorCode = 3001;
                    GlobalInitializer.getLogger().logException(taskName, ex);
                }
            }
            catch (ArgumentException argumentException)
            {
                GlobalInitializer.getLogger().Error(taskName, argumentException.Message);
                populateDBIdxStatResp = new GenericResp();
                populateDBIdxStatResp.errorMessage = argumentException.Message;
                populateDBIdxStatResp.errorCode = 3022;
                GlobalInitializer.getLogger().logException(taskName, argumentException);
            }
            catch (Exception ex)
            {
                populateDBIdxStatResp = new GenericResp();
                populateDBIdxStatResp.errorMessage = ex.Message;
                populateDBIdxStatResp.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }

            return populateDBIdxStatResp;
        }

        #region Point In Time search related

        #region PIT compare results

        /// <summary>
        /// All three parts are required: the search request and both time ranges. Any missing part
        /// raises BadParameters.
        /// </summary>
        protected void ValidateCompareResultsRequest(PITCompareSearchReq compareReq)
        {
            if (compareReq?.searchReq == null || compareReq.timeRange1 == null || compareReq.timeRange2 == null)
            {
                throw new CustomException(CVResponse.BadParameters,
                    "CompareResults: Invalid input. Timerange missing or search criteria missing");
            }
        }

        /// <summary>
        /// This API is to support PointInTimeSearch to compare the 2 ranges of search time shared over in "compareReq"
        /// and provide the differences in change in index.
        ///
        /// This method allows the following output types of results:
        /// 1. writes to screen in csv format. (UI can use this method to consume the results visually)
        /// 2. writes to upload file in csv format. (UI provides this as upload facility to radiate to all its associated clusters)
        /// 3. writes to download file in csv format. (UI provides this as download facility to consume the results as a blob. Example is in dpviewer)
        /// </summary>
        /// <param name="compareReq">Search results to be compared</param>
        /// <param name="outType">Output results which this API can write out to i.e how and where to send the output</param>
        /// <returns>Stream with results</returns>
        public Stream CompareResults(PITCompareSearchReq compareReq, int outType)
        {
            Stream compareResultsStream = null;

            //Verify whether the requested output format is supported
            if (Enum.IsDefined(typeof(CVExportSearchWriter), outType) == false)
            {
                throw new Exception($"Invalid ouput type [{outType}]. The value is not defined in CVExportSearchWriter enum");
            }
            CVExportSearchWriter exportOutFmt = (CVExportSearchWriter)outType;

            if (exportOutFmt == CVExportSearchWriter.SCREEN
                || exportOutFmt == CVExportSearchWriter.DOWNLOADSAVE || exportOutFmt == CVExportSearchWriter.RAW)
            {
                //Construct export input parameter from searchRequest
                ExportResultsInput exportResultsInput =
                    new ExportResultsInput { outputType = exportOutFmt, streamedMode = true };
                compareResultsStream = new SearchImpl().CompareResults(compareReq, exportResultsInput);
            }
            else
            {
                throw new Exception($"Unsupported output type [{exportOutFmt}]");
            }

            return compareResultsStream;
        }

        /// <summary>
        /// This API is to support PointInTimeSearch to compare the 2 ranges of search time shared over in "compareReq"
        /// and provide the differences in change in index.
        /// </summary>
        /// <param name="compareReq">Request to indicate 2 ranges of search times to be compared and the actual search request</param>
        /// <param name="exportResultsInput">
        /// Export input options indicating outputfile,exporttype (desc ,breif or full)  etc"
        /// </param>
        /// <returns>Stream with search results</returns>
        public Stream CompareResults(PITCompareSearchReq compareReq, ExportResultsInput exportResultsInput)
        {
            Stream compareResultsStream = null;
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                LogUtil.LogXMLObject("SearchImpl:CompareResults", "Request received", compareReq, 0, LogLevel.VERBOSE);

                ValidateCompareResultsRequest(compareReq);

                if (prepareForSearch(compareReq.searchReq) == false)
                {
                    throw new CustomException(CVResponse.SearchPreperationFailed,
                        "CompareResults preparation failed.");
                }

                // solrRole was set by prepareForSearch just above, which is why criteria are built
                // only after preparation.
                CentralIndexSearchCriteria indexSearchCriteria =
                    CentralIndexSearchCriteria.Create(solrRole);

                // For example, streamedMode false with RAW still takes this export branch, since
                // the first condition wins. RAW reaches the index server directly only in streamed
                // mode.
                if (exportResultsInput.streamedMode == false ||
                    exportResultsInput.outputType == CVExportSearchWriter.SCREEN ||
                    exportResultsInput.outputType == CVExportSearchWriter.DOWNLOADSAVE)
                {
                    // If streamed export mode is set to false or output is screen or download, then response is built based on export strategies.
                    // Construct SolrExportCriteria based on output format of choice
                    CompareResultsExportCriteria compareResultsExportCriteria =
                        new CompareResultsExportCriteria(compareReq, exportResultsInput);

                    //Initialize ExportCriteria now using the specific search criteria
                    compareResultsExportCriteria.init(compareReq.searchReq, indexSearchCriteria);
                    compareResultsStream = compareResultsExportCriteria.ExportStream();
                }
                else if (exportResultsInput.outputType == CVExportSearchWriter.RAW)
                {
                    // If outputType is of type RAW, then response is passed down to index server to be streamed
                    indexSearchCriteria.init(compareReq.searchReq);
                    // rawMode is set on the caller's input object before the criteria compare the
                    // ranges.
                    exportResultsInput.rawMode = true;
                    compareResultsStream = indexSearchCriteria.CompareResults(compareReq, exportResultsInput);
                }
                else
                {
                    //Unreachable code under current configuration.
                    throw new CustomException(CVResponse.BadParameters, $"Unsupported output type [{exportResultsInput.outputType}]");
                }
            }
            catch (CustomException cex)
            {
                LogUtil.getLogger().logException("SearchImpl:CompareResults", cex);
                throw;
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException("SearchImpl:CompareResults", e);
                throw;
            }
            finally
            {
                sw.Stop();
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:CompareResults", LogLevel.BRIEF,
                    "Time taken by CompareResults [{0}]ms", sw.ElapsedMilliseconds);
            }

            return compareResultsStream;
        }

        #endregion

        #endregion

        /// <summary>
        /// API to initiate an asynchronous task to perform a search and update operation. 
        /// The task will return immediately with a task id that can be queried using the
        /// PollAsyncTaskStatus API
        /// </summary>
        /// <param name="req">Async task request</param>
        /// <returns>Response with task id or error if the task could not be initiated</returns>
        public AsyncTaskResp BeginAsyncTask(AsyncTaskReq req)
        {
            // Returns as soon as the task has started; PollAsyncTaskStatus and EndAsyncTask use
            // the returned task id.
            return AsyncTaskReqHandler.beginTask(req);
        }

        /// <summary>
        /// API to to check the status of an asynchronous task
        /// </summary>
        /// <param name="req">Async task request specifying a task id</param>
        /// <returns>Response with task status</returns>
        public AsyncTaskResp PollAsyncTaskStatus(AsyncTaskReq req)
        {
            return AsyncTaskReqHandler.getTaskStatus(req);
        }

        /// <summary>
        /// API to remove the task state manually. If this API is not called, the in-memory
        /// task object is removed after the task status is polled for 2 minutes
        /// </summary>
        /// <param name="req">Async task request specifying a task id</param>
        /// <returns>Response with task status</returns>
        public AsyncTaskResp EndAsyncTask(AsyncTaskReq req)
        {
            return AsyncTaskReqHandler.endTask(req);
        }
        #endregion

        #region Common methods
        /// <summary>
        /// Maps exception types to CustomException codes in a fixed order. The timeout test comes
        /// first, so a timeout that is also a server exception maps to SearchTimeoutError. A
        /// CustomException is returned as is, and unknown types get UnknownError with the original
        /// message.
        /// </summary>
        protected CustomException GetCustomException(Exception e)
        {
            if (e is SearchServerTimeoutException)
            {
                return new CustomException(CVResponse.SearchTimeoutError, "Search server timed out");
            }
            else if (e is SolrServerInitializationFailedException || e is SearchServerException)
            {
                SearchServerException se = e as SearchServerException;
                return new CustomException(CVResponse.SOLR_ERROR, "Failed to reach server " + string.Join(",", se?.GetFailedSolrHostnames()));
            }
            else if (e is NoAssociatedClientsException)
            {
                return new CustomException(CVResponse.InvalidGalaxySecurity, "No associated clients");
            }
            else if (e is NoResultsException)
            {
                return new CustomException(CVResponse.SearchPreperationFailed, "No results found");
            }
            else if (e is NotSupportedException)
            {
                return new CustomException(CVResponse.IndexCriteriaNotInitialized, "Current search not supported");
            }
            else if (e is CustomException)
            {
                return e as CustomException;
            }
            else
            {
                return new CustomException(CVResponse.UnknownError, "Unknown Exception [" + e.Message + "]");
            }
        }

        /// <summary>
        /// Helper method to take care of determining index servers for a given subclient
        /// based on the operation coretype mentioned in the request type
        /// In case requests are carry CVCentralIndexItemReq type, then this method
        /// can be leveraged.
        /// </summary>
        /// <param name="req">Request that refers to the subclient</param>
        /// <returns>list of index servers</returns>
        public static List<CIServer> GetIndexServer(CVCentralIndexItemReq req)
        {
            if (req.indexingOptions == null)
            {
                req.indexingOptions = SearchUtils.GetDefaultIndexingOption();
            }
            CIServers cis = null;
            // A non-blank userGUID adds a USER entity hint so that servers for that user are
            // chosen.
            if (string.IsNullOrWhiteSpace(req?.appId?.userGUID) == false)
            {
                cis = new CIServers
                {
                    listOfCIServer = new List<CIServer>
                        {
                            new CIServer
                            {
                                entityGUID = req.appId.userGUID,
                                entityType = CvEntitiesMsg.EntityType.USER
                            }
                        }
                };
            }
            string id = CIEngineRole.EdgeRole;
            // An explicit roleType wins over the subclient's own role. For example,
            // UNKNOWN_ENGINE_TYPE leads to a lookup by subclient id.
            if (req.roleType != AnalyticsEngineType.UNKNOWN_ENGINE_TYPE)
            {
                id = SearchUtils.GetRoleName(req.roleType);
            }
            else
            {
                id = SearchUtils.GetRoleName(req.appId.subclientId);
            }
            return GetCIServer(req.appId.subclientId, req.cloudId, id, req.indexingOptions.coreType, cis, 0/*Exclude search engine servers*/);
        }

        /// <summary>
        /// Applies retention rules under the subclient lock. Missing options default to HIDE with
        /// ticks increased. The IDEXDIAG_APPLY_RETENTION operation builds criteria by role type
        /// with subclient 0; other operations use the subclient and its applicationId. Argument
        /// errors return 3022, other failures 3001.
        /// </summary>
        public GenericResp ProcessRetentionRules(CVCentralIndexItemReq req)
        {
            GenericResp response = new GenericResp();
            string taskName = "SearchImpl:ProcessRetentionRules";
            try
            {
                // This check runs before the lock is taken, so a missing subclient returns 3022 at
                // once.
                if (req.appId == null || req.appId.subclientId == 0)
                {
                    throw new ArgumentException("Subclient ID is missing");
                }
                //Create a diag trace and if there is no response for 30 mins then timeout occurs
                // This ensures that operations on the same sub-client will be serialized in this box.
                using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(taskName, EdgeOperationType.RetentionRules,
                    req.appId.subclientId, req, response, Constants.CentralIndexLockPrefix,
                    ServerConstants.MutextTimeOut))
                {
                    try
                    {
                        if (req.indexingOptions == null)
                        {
                            req.indexingOptions = new IndexingOptions
                            {
                                coreType = IndexCoreType.CI_READ_WRITE_CORE,
                                increaseTicks = true,
                                versionFlag = VersionFlags.HIDE,
                            };
                        }
                        int appId = req.appId.applicationId;
                        CentralIndexSearchCriteria indexSearchCriteria;
                        // This operation requires roleType, and the criteria are built with
                        // subclient 0 and app 0, so the role decides what is addressed.
                        if (req.opType == IndexOperationType.IDEXDIAG_APPLY_RETENTION)
                        {
                            if (req.roleType == AnalyticsEngineType.UNKNOWN_ENGINE_TYPE)
                            {
                                throw new ArgumentException("RoleType is missing");
                            }
                            indexSearchCriteria = CentralIndexSearchCriteria.Create(0, GetIndexServer(req), 0, false, req.roleType);

                        }
                        else
                        {
                            indexSearchCriteria = CentralIndexSearchCriteria.Create(
                                req.appId.subclientId, GetIndexServer(req), appId);
                        }
                        indexSearchCriteria.ProcessRetentionRules(req);
                    }
                    catch (TimeoutException)
                    {
                        GlobalInitializer.getLogger().Error(taskName, "Mutex timeout for subclient:{0}",
                            req.appId.subclientId);

                        response = new GenericResp();
                        response.errorCode = CVResponse.MutexSubclientTimeout;
                        response.errorMessage = "Another operation is in process for this subclient";
                    }
                    // A missing role type is a missing argument too (3022, below).
                    catch (ArgumentException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        response = new GenericResp();
                        response.errorMessage = ex.Message;
                        response.errorCode = 3001;
                        GlobalInitializer.getLogger().logException(taskName, ex);
                    }
                }
            }
            catch (ArgumentException ex)
            {
                GlobalInitializer.getLogger().Error(taskName, ex.Message);
                response = new GenericResp();
                response.errorMessage = ex.Message;
                response.errorCode = 3022;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }
            catch (Exception ex)
            {
                response = new GenericResp();
                response.errorMessage = ex.Message;
                response.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }
            return response;
        }
        /// <summary>
        /// Applies mailbox index retention either to one recovery point or to one user's index. No
        /// lock is taken here. A recovery point that is flagged but has id 0 is rejected with 3022.
        /// </summary>
        public GenericResp ProcessExchangeIdxRetentionRules(CVExchangeIndexItemReq req)
        {
            GenericResp response = new GenericResp();
            CIServers entities = new CIServers();
            CIServer cisvr = new CIServer();
            var taskName = "SearchImpl:ProcessExchangeIdxRetentionRules";
            int recPointId = 0;
            try
            {
                if (req.appId == null || req.appId.subclientId == 0)
                {
                    throw new ArgumentException("Subclient ID is not set.");
                }

                // A flagged recovery point with a negative id passes this check and, because it is
                // not positive, falls to the user branch below.
                if (req.isrecoveryPointSet == true && req.recoveryPoint.recoveryPointId == 0)
                {
                    throw new ArgumentException("Recovery pointId is not set.");
                }

                entities.listOfCIServer = new List<CIServer>();

                if (req.isrecoveryPointSet == true && req.recoveryPoint.recoveryPointId > 0)
                {
                    cisvr.recoveryPointId = recPointId = req.recoveryPoint.recoveryPointId;
                    ExchangeIndexLogger.Logger.DebugLvl(taskName, LogLevel.BRIEF, "Exchange retention request for the PIT recovery point.");
                }
                else
                {
                    cisvr.entityType = CvEntitiesMsg.EntityType.USER;
                    cisvr.entityGUID = req.user.userGUID;
                }


                entities.listOfCIServer.Add(cisvr);

                var retention = com.pelvevel.biz.ExchangeIndex.Retention.BaseExchangeRetention
                    .Create(req, GetIndexServer(req.appId.subclientId, entities));


                // Apply retention per recovery point.
                if (recPointId > 0)
                {
                    // recoveryPointTime is cast to int before conversion from Unix time, and only
                    // when a recovery point was chosen.
                    retention.recoveryPoint = recPointId;
                    retention.recoveryTime = Pelvevel.Utils.Helpers.UnixTimeToDateTime((int)req.recoveryPoint.recoveryPointTime);
                }

                retention.ApplyRetention(req);
            }
            catch (Exception e)
            {
                if (e is ArgumentException)
                {
                    response.errorCode = 3022;
                }
                else if (e is TimeoutException)
                {
                    response.errorCode = CVResponse.MutexSubclientTimeout;
                }
                else
                {
                    response.errorCode = 3001;
                }
                response.errorMessage = e.Message;
                ExchangeIndexLogger.Logger.logException(taskName, e);
            }
            return response;
        }
        /// <summary>
        /// Updates metadata under the subclient lock. It targets the recovery point's server when
        /// one is named and otherwise falls back to the request-based lookup. Timeouts,
        /// CustomException and other failures are reported as in the other write methods.
        /// </summary>
        public GenericResp UpdateMetadata(CVCentralIndexItemReq updateReq)
        {
            GenericResp response = new GenericResp();
            string taskName = "SearchImpl:UpdateMetadata";
            try
            {
                //Create a diag trace and if there is no response for 30 mins then timeout occurs
                // This ensures that operations on the same sub-client will be serialized in this box.
                using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(taskName,
                    EdgeOperationType.UpdateMetadata, updateReq.appId.subclientId, updateReq, response,
                    Constants.CentralIndexLockPrefix, ServerConstants.MutextTimeOut))
                {
                    try
                    {
                        if (updateReq.indexingOptions == null)
                        {
                            updateReq.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                        }
                        // The same rule as InsertNewItems: both flags must be true and the id
                        // positive. Otherwise GetIndexServer(updateReq) chooses the servers.
                        int recordId = 0;
                        //If recoveryPointId is passed, set the server type accordingly
                        if (updateReq.isrecoveryPointSet == true &&
                            updateReq.recoveryPoint.isrecoveryPointIdSet == true &&
                            updateReq.recoveryPoint.recoveryPointId > 0)
                        {
                            recordId = updateReq.recoveryPoint.recoveryPointId;
                        }
                        if (recordId > 0)
                        {
                            // Update the correct record deterministically.
                            CIServers entities = new CIServers
                            {
                                listOfCIServer = new List<CIServer>
                                {
                                    new CIServer
                                    {
                                        recoveryPointId = recordId,
                                    }
                                }
                            };

                            CentralIndexSearchCriteria indexSearchCriteria =
                                CentralIndexSearchCriteria.Create(updateReq.appId.subclientId, GetIndexServer(updateReq.appId.subclientId, entities));
                            indexSearchCriteria.UpdateIndex(updateReq, true);
                        }
                        else
                        {
                            // Fallback Mechanism
                            CentralIndexSearchCriteria indexSearchCriteria =
                                CentralIndexSearchCriteria.Create(updateReq.appId.subclientId,
                                    GetIndexServer(updateReq));
                            indexSearchCriteria.UpdateIndex(updateReq, true);
                        }
                    }
                    catch (TimeoutException)
                    {
                        GlobalInitializer.getLogger().Error(taskName,
                            "Mutex timeout for subclient:{0}", updateReq.appId.subclientId);

                        response = new GenericResp();
                        response.errorCode = CVResponse.MutexSubclientTimeout;
                        response.errorMessage =
                            "Another operation is in process for this subclient";
                    }
                    catch (CustomException cex)
                    {
                        response = new GenericResp
                        { errorCode = cex.ErrorCode, errorMessage = cex.Message };
                        GlobalInitializer.getLogger().logException(taskName, cex);
                    }
                    catch (Exception ex)
                    {
                        response = new GenericResp();
                        response.errorMessage = ex.Message;
                        response.errorCode = 3001;
                        GlobalInitializer.getLogger().logException(taskName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                response = new GenericResp();
                response.errorMessage = ex.Message;
                response.errorCode = 3001;
                GlobalInitializer.getLogger().logException(taskName, ex);
            }
            return response;
        }

        /// <summary>
        /// Splits items that have a guid and no oldProperties into two groups. Items with a
        /// non-null parentGuid get UpdatePath with flags false and true; the rest get the default
        /// UpdatePath. Other items are ignored here. It takes no lock, so callers hold it.
        /// </summary>
        private static void MoveOrRenameItems(CVCentralIndexItemReq updateReq)
        {
            if (updateReq.indexingOptions == null)
            {
                updateReq.indexingOptions = SearchUtils.GetDefaultIndexingOption();
            }
            CVCentralIndexItemReq updatePath = new CVCentralIndexItemReq
            {
                appId = updateReq.appId,
                noCommit = updateReq.noCommit,
                opType = updateReq.opType,
                indexingOptions = updateReq.indexingOptions,
                jobId = updateReq.jobId
            };
            CVCentralIndexItemReq updateFolderPath = new CVCentralIndexItemReq
            {
                appId = updateReq.appId,
                noCommit = updateReq.noCommit,
                opType = updateReq.opType,
                indexingOptions = updateReq.indexingOptions,
                jobId = updateReq.jobId
            };
            if (updateReq.indexItems != null)
            {
                updatePath.indexItems = new List<CVCentralIndexItem>();
                updateFolderPath.indexItems = new List<CVCentralIndexItem>();

                // The test is parentGuid != null, so an empty string still counts as having a
                // parent. For example, parentGuid "" goes to updatePath and null goes to
                // updateFolderPath.
                foreach (CVCentralIndexItem item in updateReq.indexItems)
                {
                    if (string.IsNullOrEmpty(item.guid) == false
                        && item.oldProperties == null)
                    {
                        if (item.parentGuid != null)
                        {
                            updatePath.indexItems.Add(item);
                        }
                        else
                        {
                            updateFolderPath.indexItems.Add(item);
                        }
                    }
                }
            }
            CentralIndexSearchCriteria cisrc = CentralIndexSearchCriteria.Create(updateReq.appId.subclientId,
                        GetIndexServer(updateReq));
            if (updateReq.opType == IndexOperationType.DEFAULT)
            {
                // For DEFAULT operations the whole original request is validated before either
                // group is written, including items that neither group takes.
                cisrc.ValidateRequest(updateReq);
            }
            if (updatePath != null
                && updatePath.indexItems != null
                && updatePath.indexItems.Count > 0)
            {
                // Items with a parent are moved first, then items without one.
                cisrc.UpdatePath(updatePath, false, true);
            }
            if (updateFolderPath != null
                && updateFolderPath.indexItems != null
                && updateFolderPath.indexItems.Count > 0)
            {
                cisrc.UpdatePath(updateFolderPath);
            }
        }

        /// <summary>
        /// API to initiate a search and update operation.
        /// The task will wait for the processing to finish before returning.
        /// </summary>
        /// <param name="searchAndUpdateReq">Search and update request</param>
        /// <returns>Search and Update response</returns>
        public SearchAndUpdateResp DoSearchAndUpdate(SearchAndUpdateReq searchAndUpdateReq)
        {
            var asyncTaskReq = new AsyncTaskReq();
            asyncTaskReq.searchAndUpdateReq = searchAndUpdateReq;
            asyncTaskReq.taskType = AsyncTaskType.SEARCH_AND_UPDATE;
            var asyncTaskResp = AsyncTaskReqHandler.beginTask(asyncTaskReq);
            // A positive error code from beginTask throws before polling, so no endTask call
            // follows in that case.
            if (asyncTaskResp.errorCode > 0)
            {
                throw new CustomException(CVResponse.SearchAndUpdateBeginError, string.Format("BeginTask errorcode {0} erromsg {1}", asyncTaskResp.errorCode, asyncTaskResp.error));
            }

            try
            {
                var pollTaskReq = new AsyncTaskReq();
                pollTaskReq.taskId = asyncTaskResp.taskId;
                AsyncTaskResp pollTaskResp;
                bool bFoundResultsLogged = false;
                // Polls again at once after each status read. The found and updated counts are
                // logged once, the first time numFound is positive.
                do
                {
                    pollTaskResp = new AsyncTaskResp();

                    pollTaskResp = AsyncTaskReqHandler.getTaskStatus(pollTaskReq);
                    if (pollTaskResp.searchAndUpdateResp?.numFound > 0 && bFoundResultsLogged == false)
                    {
                        GlobalInitializer.getLogger().DebugLvl("SearchImpl:DoSearchAndUpdate", LogLevel.DEBUG_LEVEL_10, $"TaskId {asyncTaskResp.taskId} numFound {pollTaskResp.searchAndUpdateResp.numFound} numUpdated {pollTaskResp.searchAndUpdateResp.numUpdated}");
                        bFoundResultsLogged = true;
                    }
                } while (pollTaskResp.state == AsyncTaskState.INITIATED
                    || pollTaskResp.state == AsyncTaskState.IN_PROCESS);

                if (pollTaskResp.state != AsyncTaskState.COMPLETED)
                {
                    throw new CustomException(CVResponse.SearchAndUpdateError, string.Format("ProcessTask - errorcode {0} error {1}", pollTaskResp.errorCode, pollTaskResp.error));
                }

                return pollTaskResp.searchAndUpdateResp;
            }
            finally
            {
                // Ends the task in finally, so the task state is removed after success, failure or
                // an exception while polling.
                AsyncTaskReqHandler.endTask(new AsyncTaskReq { taskId = asyncTaskResp.taskId });
            }
        }

        #endregion
    }
}
