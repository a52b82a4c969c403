/*
 * Static helpers for a search web service: they get message previews generated, locate and
 * compress them, choose index roles and core prefixes, read content-indexing status lists from
 * global parameters, and interpret search request flags. Preview generation goes through
 * invokePreviewServiceViaDoAnalysis, which sends a synchronous HTTP request to the extractor
 * service with its output directed to a folder that ConstructPathToSavePreview can build.
 * CompressPreview can then fold the HTML and BIN files into one Message archive, and
 * TryGetPreviewPath later finds either a loose HTML file or that archive, checking archive
 * contents through IsFilePresent. GetCIEngineRoleDetails derives a core type from request flags
 * and a role name through GetRoleName, and GetCorePrefix turns role and core type into a prefix.
 * The default CI status lists are static and only read here.
 */
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2WebLib.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using com.pelvevel.biz.legacy;
using System.Net;
using SevenZip;
using System.Diagnostics;
using XmlManagedMsg;
using Pelvevel.InfoRetrieval;
using Pelvevel.InfoRetrieval.Constants;

namespace com.pelvevel.biz.search
{
    // This class encapsulates the methods required for implementing web content viewer functionality through the 
    // web stream based API
    public class SearchUtils
    {
        // Ignoring file properties request as the outcome will be same for both views
        public static string GetUserDefaultSearchView(CVSearchReq req)
        {
            // Returns the same constant for every request, so IsEmailsOnlyReq falls back to true
            // and IsFilesOnlyReq to false whenever a request has neither a view parameter nor an
            // application type on its first galaxy filter.
            return "Email";
        }

        /// <summary>
        /// Name of the folder under the configured restore path that holds every per-request
        /// preview folder; ConstructPathToSavePreview combines it with the guid.
        /// </summary>
        public static readonly string baseFolder = "GeneratedPreviews";
        private static object generatedPreviewsCreateLock = new object();

        #region Preview-Utils

        /// <summary>
        /// Call Preview service(CIPreviewService) to serve the preview request synchronously
        /// </summary>
        /// <param name="previewReq"></param>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public static PreviewResponse invokePreviewServiceViaDoAnalysis(PreviewRequest previewReq, ulong jobId = 0)
        {
            string funcName = "SearchUtils:invokePreviewServiceViaDoAnalysis";
            var logger = GlobalInitializer.getLogger();
            string outputFilepath = string.Empty;
            PreviewResponse response = null;
            try
            {
                // The service writes its output into the request's OutputDir; this variable only
                // carries that folder into the log line and the config parameter.
                outputFilepath = previewReq.OutputDir;

                logger.DebugLvl(funcName, 4, "Input path to preview service: [{0}]. Output of preview service shall be at: [{1}]. Content image mode: [{2}]. Replace image: [{3}]",
                    previewReq.RestoredItemPath, outputFilepath, previewReq.evaluateContentImagesMode(), previewReq.IsImageToBeReplaced);
                
                // The synchronous preview URL is used only to find the service's base address; the
                // request itself goes to a different endpoint on that base.
                string ceServiceUrl = dmConf.GetContentPreviewServiceURL(ExtractorServiceCallMode.Synchronous);

                // Keeps everything before the first "/genPreview/", so ".../svc/genPreview/x"
                // becomes ".../svc" and then ".../svc/messagequeue/DoAnalysis". If the marker is
                // absent, IndexOf gives -1, Substring throws, and the outer catch logs it so the
                // method returns null.
                string baseUri = ceServiceUrl.Substring(0, ceServiceUrl.IndexOf("/genPreview/"));
                baseUri = baseUri + "/messagequeue/DoAnalysis";

                NameValueCollection urlParams = new NameValueCollection();

                CEConfigParam processParam = new CEConfigParam();
                processParam.localFilePath = previewReq.RestoredItemPath;
                processParam.outputFilePath = outputFilepath;
                processParam.isjournal = previewReq.IsJournal;

                // The extraction mode is sent as its numeric value, and the same mode is passed to
                // processResponse so the reply is parsed for the mode that was requested.
                processParam.previewGenType = (ulong)previewReq.ExtractionMode;
                processParam.processAttachment = previewReq.OnDemandProcessAttachments;

                // Caller-supplied attribute pairs come first; the synchronous flag and the
                // optional job id are appended after them.
                processParam.reqParamMap = (previewReq.requestParamMap == null ? new List<CEOpTypeAttrMap>() : previewReq.requestParamMap);
                processParam.reqParamMap.Add(new CEOpTypeAttrMap() { attrKey = "synchronous", attrValue = "true" });

                // A jobId of 0, the default, means no job id attribute is sent at all.
                if (jobId > 0)
                {
                    processParam.reqParamMap.Add(new CEOpTypeAttrMap() { attrKey = "jobId", attrValue = jobId.ToString() });
                }

                if (previewReq.HasReplaceImageParam)
                {
                    processParam.replaceImg = previewReq.IsImageToBeReplaced;
                }

                // Must stay after the replace-image block: when compressed previews are supported
                // this forces replaceImg to false, overriding any value the request set.
                if (previewReq.IsCompressPreviewSupported)
                {
                    processParam.replaceImg = false;
                }

                // The whole config object is JSON-encoded into one query parameter named
                // CEConfigParams and sent with a GET, so every option travels in that single
                // value.
                string processParamJson = JsonEncoder.encode(processParam, false, true);
                urlParams.Add("CEConfigParams", processParamJson);

                try
                {
                    // The call blocks until the service answers or the configured CI preview
                    // timeout, given in milliseconds, runs out.
                    HttpUtil.HttpResp resp = HttpUtil.HttpGet(new HttpUtil.HttpReq() { inputUrl = baseUri, urlParams = urlParams, timeOut = dmConf.getCIPreviewTimeoutInMS(), logReq = false });
                    // Only an OK status with a non-blank body is parsed; a reply that parses to a
                    // failed response is logged but still returned, so callers must check both
                    // null and Success.
                    if (resp.statusCode == System.Net.HttpStatusCode.OK && !string.IsNullOrWhiteSpace(resp.responseString))
                    {
                        response = new ProcessDoAnalysisResponse().processResponse(resp.responseString, previewReq.ExtractionMode);
                        if (response == null || !response.Success)
                        {
                            logger.Error(funcName, "ProcessDoAnalysisResponse.processResponse returns null or failure.");
                        }
                    }
                    else
                    {
                        // A non-OK or empty reply becomes a ContentIndexingException carrying the
                        // inner exception's message when there is one; it passes unchanged through
                        // the two rethrow blocks to the caller.
                        string errorDetails = null;
                        if (resp.exception != null && resp.exception.InnerException != null)
                        {
                            errorDetails = resp.exception.InnerException.Message;
                        }
                        logger.logException(funcName, resp.exception);
                        throw new ContentIndexingException("Exception during content extractor service call." +
                                                        "Exception: " + errorDetails, 3031);
                    }
                }
                catch (WebException webEx)
                {
                    // Network failures are turned into the same ContentIndexingException code, so
                    // callers see one exception type for any failed service call.
                    logger.DebugLvl(funcName, 1, "Content extractor service failed to generate preview. Exception: [{0}]", webEx.ToString());
                    throw new ContentIndexingException("Webexception during content extractor service call." +
                                                "Exception: " + webEx.Message, 3031);
                }
                catch (ContentIndexingException)
                {
                    // Rethrow currently, bcoz We have found issues logging exceptions (thrown by above calls) if we use a common catch block...
                    // to, handle both WebExceptions as well as ContentIndexingException
                    throw;
                }
                catch (Exception exc)
                {
                    // Any other failure in the call or in parsing is only logged; response keeps
                    // the value it had at that point, which may be null.
                    logger.logException(funcName, exc);
                }
            }
            catch (ContentIndexingException)
            {
                // Lets the ContentIndexingException raised above reach the caller instead of being
                // swallowed by the general catch below.
                throw;
            }
            catch (Exception ex)
            {
                // Failures while preparing the request, such as reading the configuration or
                // cutting the URL, are logged and the method returns null.
                logger.DebugLvl(funcName, 1, "Failed to send request to content extractor service. Exception details below:");
                logger.logException(funcName, ex);
            }
            // Null means the request was never sent or its reply was not parsed; service errors
            // arrive as exceptions instead.
            return response;
        }

        /// <summary>
        /// Utility function to determine whether the subClientId in the request is an exchange virtual client
        /// </summary>
        /// <returns></returns>
        public static bool IsExchangeVirtualCloud(CVSearchReq searchReq)
        {
            // Returns false regardless of the request; the argument is not read.
            return false;
        }

        /// <summary>
        /// Util to check whether preview path has compressed previews i.e. zip or 7z
        /// </summary>
        /// <param name="previewPath"></param>
        /// <returns></returns>
        public static bool IsCompressedPreview(String previewPath)
        {
            // The suffix check is case-sensitive, so "Message.ZIP" returns false, and a null path
            // throws NullReferenceException.
            return (previewPath.EndsWith(".7z") || previewPath.EndsWith(".zip"));
        }

        /// <summary>
        /// Util to try and get the search text file from a folder specified by <destinationFolder>
        /// </summary>
        /// <param name="destinationFolder"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool TryGetSearchTextPath(String destinationFolder, out String path)
        {
            path = String.Empty;
            // Takes the first entry the listing returns for the *_searchText.txt pattern; when
            // several match, the winner depends on the order CVDirectory.GetFiles returns them in.
            List<string> searchFiles = CVDirectory.GetFiles(destinationFolder, "*_searchText.txt");

            if (searchFiles != null && searchFiles.Count > 0)
            {
                path = searchFiles[0];
            }

            // path stays empty when nothing matched or the listing was null, which yields false.
            return !String.IsNullOrEmpty(path);
        }

        /// <summary>
        /// Construct path to save preview File
        /// </summary>
        /// <param name="guid">Guid to uniquely identify a web request</param>
        /// <param name="mode">Mode of the preview(Cleansed or Full content mode)</param>
        /// <returns></returns>
        public static string ConstructPathToSavePreview(string guid, PreviewContentMode mode = PreviewContentMode.Ignore)
        {
            var logger = GlobalInitializer.getLogger();

            // Throw exception if guid is not valid
            // Valid Format: (1) Does not allow certain specialcharaters 
            //                   ( Allowd set: a-zA-Z0-9-_!)
            //               (2) Does not allow space in beginning and end
            //               (3) Allows space in the middle
            //               (4) Guid length cant be less than 2
            Regex r = new Regex(@"^[a-zA-Z0-9][ a-zA-Z0-9_!-]*[a-zA-Z0-9]$");

            // An invalid guid returns null without creating anything, so callers must check for
            // null before using the path.
            if (!r.IsMatch(guid))
            {
                logger.DebugLvl("SearchUtils::ConstructPathToSavePreview", 1,
                    "Guid [{0}] is not valid. ", guid);

                return null;
            }

            // preview path is in <Restore Path>/GeneratedPreviews/<Guid>/<Cleansed|Full>
            string previewPath = Path.Combine(dmConf.getRestoreFolderPath(), baseFolder);
            previewPath = Path.Combine(previewPath, guid);

            // If the cleanse or full content mode is ignored
            // Just go up to Guid folder
            if (mode != PreviewContentMode.Ignore)
            {
                previewPath = Path.Combine(previewPath, mode.ToString());
            }

            // If the directory path does not exist. REALLY!!
            if (!CVDirectory.Exists(previewPath))
            {
                CVDirectory.CreateDirectory(previewPath);
            }

            return previewPath;
        }

        /// <summary>
        /// Function to get the full path corresponding to Preview (ending with _preview.html, looks at the first occurence found)
        /// </summary>
        /// <param name="destinationFolder"></param>
        /// <param name="previewPath"></param>
        /// <returns></returns>
        public static bool TryGetPreviewPath(String destinationFolder, String expectedFileName, out String previewPath)
        {
            previewPath = String.Empty;
            // Lists every .html file in the folder; how many there are decides which selection
            // rule applies below.
            List<string> previewPaths = CVDirectory.GetFiles(destinationFolder, "*.html");

            // Computed before expectedFileName may be replaced below, so the archive check at the
            // end still reflects whether the caller supplied a name.
            bool isValidity = !String.IsNullOrEmpty(expectedFileName);
            if (previewPaths != null)
            {
                //defect 122403.. as we have got multiple preview files.. we need to find out which one suits the search result to preview...
                //expected file names contains the search query result file Content ID as full name...
                if (previewPaths.Count > 1)
                {
                    //If searchfile name is not Valid, return the first file as this is Full Preview request
                    if (!isValidity)
                    {
                        // With several HTML files and no expected name, the message preview file
                        // becomes the default choice.
                        expectedFileName = "Message_preview.html";
                    }

                    //expected message properties file name will not have the preview suffix...
                    //hence we should check with the file wihout suffix...
                    string actualFile = Path.Combine(destinationFolder, expectedFileName);
                    // With several files, an existing file of the expected name wins. If the
                    // caller named a file that is absent, previewPath stays empty and the search
                    // moves on to archives; only the no-name case falls back to HTML files.
                    if (CVFile.Exists(actualFile))
                    {
                        previewPath = actualFile;
                    }
                    else if (!isValidity)
                    {
                        // Example: files a.html and b_preview.html, no expected name and no
                        // Message_preview.html, so b_preview.html is returned; with no
                        // *_preview.html file the first HTML file listed is used.
                        List<string> toReturnPath = CVDirectory.GetFiles(destinationFolder, "*_preview.html");
                        if ((toReturnPath != null) && (toReturnPath.Count > 0))
                        {
                            previewPath = toReturnPath[0];
                        }
                        else
                        {
                            previewPath = previewPaths[0];
                        }
                    }
                }
                else if (previewPaths.Count > 0)
                {
                    // A single HTML file is kept only if no name was expected or its file name
                    // matches the expected one ignoring case; otherwise it is discarded and
                    // archives are tried.
                    previewPath = previewPaths[0];
                    if (isValidity && !string.Equals(System.IO.Path.GetFileName(previewPath), expectedFileName, StringComparison.OrdinalIgnoreCase))
                    {
                        GlobalInitializer.getLogger().DebugLvl("SearchUtils:TryGetPreviewPath", 1, "AvailablePreview: [" + previewPath + "]   Expected File:[" + expectedFileName + "]. So resetting preview path and considering preview not available");
                        previewPath = string.Empty;
                    }
                }
            }

            // For compressed mode Message.7z/Message.zip
            if (String.IsNullOrEmpty(previewPath))
            {
                // .7z archives are searched first and .zip only when there is no .7z, so a folder
                // holding both resolves to the .7z.
                string extension = ".7z";
                string extensionWildCard = String.Format("*{0}", extension);
                List<string> previewZipPaths = CVDirectory.GetFiles(destinationFolder, extensionWildCard);
                if (previewZipPaths == null || previewZipPaths.Count == 0)
                {
                    extension = ".zip";
                    extensionWildCard = String.Format("*{0}", extension);
                    previewZipPaths = CVDirectory.GetFiles(destinationFolder, extensionWildCard);
                }
                if (previewZipPaths != null && previewZipPaths.Count > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchUtils:TryGetPreviewPath", 3, "Found zipped preview in folder {0}", destinationFolder);
                    // Prefers an archive named exactly Message.7z or Message.zip, matched
                    // case-sensitively, and otherwise takes the first archive listed.
                    int index = previewZipPaths.FindIndex(p => System.IO.Path.GetFileName(p) == "Message" + extension);
                    index = index == -1 ? 0 : index;
                    GlobalInitializer.getLogger().DebugLvl("SearchUtils:TryGetPreviewPath", 3, String.Format("Found {0} at index {1}", "Message" + extension, index));
                    previewPath = previewZipPaths[index];
                }

                // When a name was expected, the archive must contain that entry; if no archive was
                // found, previewPath is empty here, IsFilePresent reports false and the path stays
                // empty.
                if (isValidity && !IsFilePresent(previewPath, expectedFileName))
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchUtils:TryGetPreviewPath", 1, "[" + expectedFileName + "] is not present in zip [" + previewPath + "]. So resetting preview path and considering preview not available");
                    previewPath = String.Empty;
                }
            }

            GlobalInitializer.getLogger().DebugLvl("SearchUtils:TryGetPreviewPath", 5,
                "Returning previewpath {0} ... ", previewPath);

            // True means previewPath holds either a loose HTML file or an archive; callers can
            // tell the two apart with IsCompressedPreview.
            return !String.IsNullOrEmpty(previewPath);
        }

       
        /// <summary>
        /// Util to check if the file is available in the given path
        /// </summary>
        /// <returns></returns>
        public static bool IsFilePresent(string path, string fileToCheck)
        {
            bool isFilePresent = false;

            // A path that CVFile.Exists rejects returns false without opening any archive.
            if (CVFile.Exists(path))
            {
                // Only an exact lowercase ".zip" extension goes to DotNetZip; every other
                // extension, including ".7z" and ".ZIP", is handed to ZipUtil.
                if (String.Equals(Path.GetExtension(path), ".zip"))
                {
                    isFilePresent = DotNetZip.IsFilePresent(path, fileToCheck);
                }
                else
                {
                    isFilePresent = ZipUtil.IsFilePresent(path, fileToCheck);
                }
            }

            return isFilePresent;
        }

        /// <summary>
        /// Compress a preview folder after successful generation
        /// </summary>
        /// <param name="previewFolder"></param>
        public static Tuple<bool, string> CompressPreview(String previewFolder, string documentId)
        {
            var logger = GlobalInitializer.getLogger();
            bool result = false;
            string compressedPreviewPath = string.Empty;

            try
            {
                Stopwatch s = new Stopwatch();

                if (CVDirectory.Exists(previewFolder))
                {
                    // 1. Get list of html file
                    // 2. Create zip file
                    // 3. Delete above files

                    Boolean useDotNetZip = dmConf.GetWebSearchServerRegistrySettingAsBoolean("sUseDotNetZipForPreviewCompression", true);
                    // The registry setting, true when absent, picks both archiver and archive
                    // name: Message.zip through DotNetZip or Message.7z through ZipUtil, the same
                    // names TryGetPreviewPath looks for.
                    string zipFilename = "Message";
                    zipFilename = String.Format("{0}{1}", zipFilename, (useDotNetZip ? ".zip" : ".7z"));

                    logger.DebugLvl("SearchUtils::CompressPreview", 2, "Compressing the preview folder [{0}] ... ", previewFolder);

                    // Only .html and .bin files are archived and later deleted; other files in the
                    // folder, including an existing archive, stay out of the list.
                    IEnumerable<string> previewFiles = CVDirectory.GetFiles(previewFolder).Where(file => file.EndsWith(".html") || file.EndsWith(".bin"));
                    // An empty listing returns false with an empty path and creates no archive.
                    if (previewFiles == null || previewFiles.Count() == 0)
                    {
                        logger.DebugLvl("SearchUtils::CompressPreview", 2, "No valid files found to add to zip {0}... ", previewFolder);
                    }
                    else
                    {
                        s.Start();

                        // Get the path of the zip file that we want to create
                        compressedPreviewPath = Path.Combine(previewFolder, zipFilename);

                        // An archive left by an earlier run is removed before a new one is built
                        // in its place.
                        if (CVFile.Exists(compressedPreviewPath))
                        {
                            // Delete it
                            CVFile.Delete(compressedPreviewPath);
                        }

                        // Create Zip of the same files
                        int compressionLevel = (int)dmConf.GetWebSearchServerRegistrySettingAsNumber("nPreviewCompressionLevel", 1L);
                        // The same level number is cast to System.IO.Compression.CompressionLevel
                        // for DotNetZip or to SevenZip.CompressionLevel for ZipUtil, so its
                        // meaning depends on the archiver the registry selects; the method setting
                        // is used only by ZipUtil.
                        int compressionMethod = (int)dmConf.GetWebSearchServerRegistrySettingAsNumber("nPreviewCompressionMethod", 7L);
                        bool zipCreated = false;
                        if (useDotNetZip)
                        {
                            zipCreated = DotNetZip.Create(previewFiles.ToArray(), compressedPreviewPath, (System.IO.Compression.CompressionLevel)compressionLevel, true);
                        }
                        else
                        {
                            zipCreated = ZipUtil.CreateZip(previewFiles.ToArray(), compressedPreviewPath, (SevenZip.CompressionLevel)compressionLevel, (SevenZip.CompressionMethod)compressionMethod, true, false);
                        }

                        // Source files are deleted only after the archive was created, so a failed
                        // compression leaves the loose files for TryGetPreviewPath to find.
                        if (zipCreated)
                        {
                            s.Stop();

                            logger.DebugLvl("SearchUtils::CompressPreview", 2, "Successfully compressed the preview folder [{0}] into zip {1}. Time taken[{2}] ", previewFolder, compressedPreviewPath, s.ElapsedMilliseconds);

                            // remember to do the following Only if zip is successful
                            result = true;

                            // Reset the watch
                            s.Restart();

                            // Now it is safe to delete all the individual files
                            // HTML and BIN files
                            CVFile.DeleteFileList(previewFiles.ToList());

                            // Reports only the deletion time, since the stopwatch was restarted
                            // after the compression log line.
                            logger.DebugLvl("SearchUtils::CompressPreview", 2, "Deleted the individual html files from preview folder. Time taken[{0}] ", s.ElapsedMilliseconds);
                        }
                        else
                        {
                            // On failure the returned tuple still carries the intended archive
                            // path, but with false, so callers should test Item1 before using
                            // Item2.
                            logger.DebugLvl("SearchUtils::CompressPreview", 2, "Failed to compress the preview folder [{0}] into zip {1}... ", previewFolder, compressedPreviewPath);
                        }

                        s.Stop();
                    }
                }
            }
            catch (Exception e)
            {
                logger.DebugLvl("SearchUtils::CompressPreview", 2,
                                    "Exception in compressing the preview folder {0}", previewFolder, e.Message);
                // Resets result even when the archive was already created and the exception came
                // from deleting the source files, so false does not prove that no archive exists.
                result = false;
            }

            // Item1 is true only when the archive was created and no exception followed; Item2 is
            // empty when the folder was missing or held no .html or .bin file.
            return Tuple.Create(result, compressedPreviewPath);
        }

        #endregion

        #region CI-Utils
        /// <summary>
        /// Default CI status codes that GetCIStatus returns when the matching global parameter is
        /// missing or empty; each list belongs to one CIResultType.
        /// </summary>
        protected static List<int> CIStatus_Success = new List<int> { 1 };
        protected static List<int> CIStatus_Failed = new List<int> { 2, 5 };
        protected static List<int> CIStatus_Skipped = new List<int> { 3, 4 };
        protected static List<int> CIStatus_ToBeCIed = new List<int> { 0 };

        /// <summary>
        /// Specifies ErrorNumbers.
        /// </summary> 
        public enum CIErrorNumber
        {
            pwdProtectedOrEncryptedDoc = 11,
        }

        /// <summary>
        /// precedes ProviderType to have similar behavior as enums
        /// </summary>
        public class ProviderType
        {
            /// <summary>
            /// Plain int constants rather than enum members, so they compare directly with stored
            /// integers and serve as switch case labels without casts; values 10 and 11 are not
            /// defined.
            /// </summary>
            public const int CS = 1;
            public const int AD = 2;
            public const int LN = 3;
            public const int RCS = 4;
            public const int ORG = 5;
            public const int JUMPCLOUD = 6;
            public const int RADIUS = 7;
            public const int OPENDIRECTORY = 8;
            public const int ORACLE = 9;
            public const int DUMMY_DOMAIN = 12;
            public const int AZURE_AD = 13;
        }

        // Utility method to return a list of string given a status (to be CIed, Success, etc... ) and default values to return if the CI stauts is not in registry
        public static List<String> GetCIStatus(String status, List<int> defaultValues)
        {
            // Defaults are converted to strings first; a null default list stays null and is
            // returned as is when the parameter is also absent.
            List<string> retVal = defaultValues?.Select(i => i.ToString()).ToList();
            object regRetVal = new dmGlobalParam().GetGlobalParam(status);

            // A non-empty global parameter replaces the defaults entirely; it is split on commas
            // with empty and padded entries kept, so "a,,b" gives three items including an empty
            // one.
            if (regRetVal != null && !string.IsNullOrEmpty(regRetVal.ToString()))
            {
                retVal = (regRetVal as String).Split(',').ToList();
            }

            return retVal;
        }

        /// <summary>
        /// Returns the CI status list that is to be specified in the SOLR scope query based on desired typoe of CIResult
        /// </summary>
        /// <param name="eCIResultType"></param>
        /// <returns></returns>
        public static List<String> GetCIStatus(CIResultType eCIResultType)
        {
            List<String> retVal = new List<String>();
            switch (eCIResultType)
            {
                case CIResultType.FAILURE:
                    retVal = GetCIStatus("CIStatusFailed", CIStatus_Failed);
                    break;
                case CIResultType.SKIPPED:
                    retVal = GetCIStatus("CIStatusSkipped", CIStatus_Skipped);
                    break;
                case CIResultType.SUCCESS:
                    retVal = GetCIStatus("CIStatusSuccess", CIStatus_Success);
                    break;
                case CIResultType.TO_BE_CIED:
                    retVal = GetCIStatus("CIStatusToBeCIed", CIStatus_ToBeCIed);
                    break;
                case CIResultType.All:
                    // All concatenates the four lists in the order failed, skipped, success, to be
                    // CIed, each resolved through its own global parameter; duplicates across
                    // lists are kept.
                    retVal = GetCIStatus("CIStatusFailed", CIStatus_Failed)?.Concat(GetCIStatus("CIStatusSkipped", CIStatus_Skipped))?.Concat(GetCIStatus("CIStatusSuccess", CIStatus_Success))
                            ?.Concat(GetCIStatus("CIStatusToBeCIed", CIStatus_ToBeCIed))?.ToList();
                    break;
                // Any other result type returns an empty list rather than null.
                default:
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Utility method for search info flags to retrieve from global params
        /// </summary>
        /// <param name="eCIResultType"></param>
        /// <returns></returns>
        public static List<String> GetCIState(CIResultType eCIResultType, SiteMode mode)
        {
            List<String> retVal = new List<String>();

            try
            {
                string ciState = string.Empty;
                dmGlobalParam gp = new dmGlobalParam();
                object paramValue = null;

                // Unlike GetCIStatus there are no built-in defaults: an absent parameter
                // contributes nothing, and nothing found gives an empty list.
                switch (eCIResultType)
                {
                    // All joins success, failed and skipped, in that order, skipping absent ones;
                    // success "a", failed absent and skipped "b,c" give "a,b,c". To-be-CIed is not
                    // included.
                    case CIResultType.All:
                        paramValue = gp.GetGlobalParam(Constants.CI_STATE_SUCCESS);
                        if (paramValue != null && !string.IsNullOrEmpty(paramValue.ToString()))
                        {
                            ciState = paramValue as string;
                        }
                        paramValue = gp.GetGlobalParam(Constants.CI_STATE_FAILED);
                        if (paramValue != null && !String.IsNullOrEmpty(paramValue.ToString()))
                        {
                            ciState = string.IsNullOrEmpty(ciState) ? paramValue as string : string.Format("{0},{1}", ciState, paramValue.ToString());
                        }
                        paramValue = gp.GetGlobalParam(Constants.CI_STATE_SKIPPED);
                        if (paramValue != null && !String.IsNullOrEmpty(paramValue.ToString()))
                        {
                            ciState = string.IsNullOrEmpty(ciState) ? paramValue as string : string.Format("{0},{1}", ciState, paramValue.ToString());
                        }
                        break;
                    case CIResultType.SUCCESS:
                        paramValue = gp.GetGlobalParam(Constants.CI_STATE_SUCCESS);
                        if (paramValue != null && !String.IsNullOrEmpty(paramValue.ToString()))
                        {
                            ciState = paramValue as string;
                        }
                        break;
                    case CIResultType.FAILURE:
                        paramValue = gp.GetGlobalParam(Constants.CI_STATE_FAILED);
                        if (paramValue != null && !String.IsNullOrEmpty(paramValue.ToString()))
                        {
                            ciState = paramValue as string;
                        }
                        break;
                    case CIResultType.SKIPPED:
                        paramValue = gp.GetGlobalParam(Constants.CI_STATE_SKIPPED);
                        if (paramValue != null && !String.IsNullOrEmpty(paramValue.ToString()))
                        {
                            ciState = paramValue as string;
                        }
                        break;
                    case CIResultType.TO_BE_CIED:
                        //Note: We wont have TOBECIED CI status in case of index server...
                        //Globalparam entry or constants should not be added in anywhere..
                        ciState = "0";
                        break;
                    default:
                        break;
                }

                if (!string.IsNullOrEmpty(ciState))
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:GetCIState", 4, "ciState  : [{0}]", ciState);
                    // Empty entries are dropped here, so "a,,b" gives two items; spaces around
                    // entries are kept.
                    retVal = ciState.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:GetCIState", 2, "ciState is null/empty ");
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and the method returns the list it had, which is empty
                // unless the split had already run.
                GlobalInitializer.getLogger().logException("SearchImpl:GetCIState", e);
            }

            return retVal;
        }

        /// <summary>
        /// Get Client details from CSRequest Message.
        /// It is a helper function to be used for all the search specific Classes like
        /// ExtentRetrieval, VersionRetrieval etc. Since all of these are search specific
        /// Classes, they all depend on the fact that the CSRequest must have been constructed
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static CIEngineRoleDetails GetCIEngineRoleDetails(CVSearchReq req)
        {
            CIEngineRoleDetails result = null;

            AppMsg.IndexCoreType indexCoreType = AppMsg.IndexCoreType.Default;
            // Only parameters whose value is "true", ignoring case, are considered; a value such
            // as "on" does not count here, unlike in ConvertParamValueToBool.
            if (req.searchProcessingInfo != null && req.searchProcessingInfo.queryParams != null && req.searchProcessingInfo.queryParams.Count > 0)
            {
                foreach (SearchParameters param in req.searchProcessingInfo.queryParams)
                {
                    if (string.Equals(param.value, "true", CvDotNetCoreStub.CvStringComparison.InvariantCultureIgnoreCase))
                    {
                        switch (param.param)
                        {
                            // Mixed view sets Latest3DFS only while no core type has been chosen,
                            // whereas all-versions and extent search overwrite any earlier choice:
                            // [ENABLE_EXTENT_SEARCH, ENABLE_MIXEDVIEW] gives Extent3DFS, and
                            // [ENABLE_MIXEDVIEW, ENABLE_ALL_VERSIONS] gives Version3DFS.
                            case "ENABLE_MIXEDVIEW":
                            case "ENABLE_MIXEDVIEWSEARCH":
                                if (indexCoreType != AppMsg.IndexCoreType.Default)
                                    continue;
                                indexCoreType = AppMsg.IndexCoreType.Latest3DFS;
                                break;
                            case "ENABLE_ALL_VERSIONS":
                                indexCoreType = AppMsg.IndexCoreType.Version3DFS;
                                break;
                            case "ENABLE_EXTENT_SEARCH":
                                indexCoreType = AppMsg.IndexCoreType.Extent3DFS;
                                break;
                            default:
                                continue;
                        }
                    }
                }
            }

            // A result is built only when some flag chose a core type and there is at least one
            // galaxy filter; the role comes from the first application id of the first filter, and
            // an empty appIdList makes that index throw. Otherwise null is returned.
            if (indexCoreType != AppMsg.IndexCoreType.Default && req != null && req.advSearchGrp != null && req.advSearchGrp.galaxyFilter != null && req.advSearchGrp.galaxyFilter.Count > 0)
            {
                result = new CIEngineRoleDetails(GetRoleName(req.advSearchGrp.galaxyFilter[0].appIdList[0]), indexCoreType);
            }

            return result;
        }

        /// <summary>
        /// Get Solr core prefix based on clientsitemode and iSeachFlags
        /// </summary>
        /// <param name="roleName"></param>
        /// <param name="indexCoreType"></param>
        /// <returns></returns>
        public static string GetCorePrefix(string roleName, AppMsg.IndexCoreType indexCoreType)
        {
            // Starts as None and keeps it whenever a role's switch has no case for the core type,
            // so FSRole with Default returns None. Role names are compared with string ==, an
            // ordinal case-sensitive match.
            var retVal = CICorePrefix.None;
            if (roleName == CIEngineRole.NFSRole)
            {
                switch (indexCoreType)
                {
                    case AppMsg.IndexCoreType.Latest3DFS:
                        retVal = CICorePrefix.Latest3DFS;
                        break;
                    case AppMsg.IndexCoreType.Extent3DFS:
                        retVal = CICorePrefix.Extent3DFS;
                        break;
                    case AppMsg.IndexCoreType.Version3DFS:
                        retVal = CICorePrefix.Version3DFS;
                        break;
                }
            }
            else if (roleName == CIEngineRole.FSRole)
            {
                switch (indexCoreType)
                {
                    case AppMsg.IndexCoreType.Latest3DFS:
                    case AppMsg.IndexCoreType.Version3DFS:
                        retVal = CICorePrefix.FS;
                        break;
                    case AppMsg.IndexCoreType.Extent3DFS:
                        throw new Exception("Not supported!");
                    case AppMsg.IndexCoreType.MetaInfo:
                        retVal = CICorePrefix.MetaInfo;
                        break;
                }
            }
            else if (roleName == CIEngineRole.VirtualMachineRole)
            {
                // Virtual machine roles, like SharePoint below, throw for any core type not listed
                // instead of returning None.
                switch (indexCoreType)
                {
                    case AppMsg.IndexCoreType.Latest3DFS:
                        retVal = CICorePrefix.VirtualMachine;
                        break;
                    case AppMsg.IndexCoreType.Version3DFS:
                        retVal = CICorePrefix.VirtualMachineVersion;
                        break;
                    default:
                        throw new Exception("Not supported!");
                }
            }
            else if (roleName == CIEngineRole.CloudPaaSRole)
            {
                switch (indexCoreType)
                {
                    case AppMsg.IndexCoreType.Latest3DFS:
                    case AppMsg.IndexCoreType.Version3DFS:
                        retVal = CICorePrefix.CloudPaaS;
                        break;
                }
            }
            else if (roleName == CIEngineRole.ActiveDirectoryRole)
            {
                switch (indexCoreType)
                {
                    case AppMsg.IndexCoreType.Latest3DFS:
                        retVal = CICorePrefix.ActiveDirectory;
                        break;
                    case AppMsg.IndexCoreType.MetaInfo:
                        retVal = CICorePrefix.MetaInfo;
                        break;
                }
            }
            else if (roleName == CIEngineRole.SharePointRole)
            {
                switch (indexCoreType)
                {
                    case AppMsg.IndexCoreType.Latest3DFS:
                    case AppMsg.IndexCoreType.Version3DFS:
                        retVal = CICorePrefix.SharePoint;
                        break;
                    case AppMsg.IndexCoreType.MetaInfo:
                        retVal = CICorePrefix.MetaInfo;
                        break;
                    default:
                        throw new Exception("Not supported!");
                }
            }
            else if (roleName == CIEngineRole.OneDriveRole)
            {
                switch (indexCoreType)
                {
                    case AppMsg.IndexCoreType.Latest3DFS:
                    case AppMsg.IndexCoreType.Version3DFS:
                        retVal = CICorePrefix.OneDrive;
                        break;
                    case AppMsg.IndexCoreType.MetaInfo:
                        retVal = CICorePrefix.MetaInfo;
                        break;
                }
            }
            else if (roleName == CIEngineRole.Dynamic365Role)
            {
                // Dynamic365 and Teams roles ignore the core type and always get their single
                // prefix.
                retVal = CICorePrefix.Dynamic365;
            }
            else if (roleName == CIEngineRole.TeamsRole)
            {
                retVal = CICorePrefix.Teams;
            }
            else
            {
                // Any role not matched above, including EdgeRole and ExchangeRole, gets the Edge
                // prefix, except Version3DFS, which maps to Version, and Extent3DFS, which throws.
                switch (indexCoreType)
                {
                    default:
                        retVal = CICorePrefix.Edge;
                        break;
                    case AppMsg.IndexCoreType.Version3DFS:
                        retVal = CICorePrefix.Version;
                        break;
                    case AppMsg.IndexCoreType.Extent3DFS:
                        throw new Exception("Not supported!");
                }
            }

            return retVal;
        }
        /// <summary>
        /// Maps four engine types to roles and falls back to EdgeRole for any other; its cases line
        /// up one for one with GetIndexingClientType.
        /// </summary>
        public static string GetRoleName(AppMsg.AnalyticsEngineType engineType)
        {
            var retVal = CIEngineRole.EdgeRole;
            switch (engineType)
            {
                case AppMsg.AnalyticsEngineType.EdgeSearch:
                    retVal = CIEngineRole.EdgeRole;
                    break;
                case AppMsg.AnalyticsEngineType.NasFileSearch:
                    retVal = CIEngineRole.NFSRole;
                    break;
                case AppMsg.AnalyticsEngineType.Exchange:
                    retVal = CIEngineRole.ExchangeRole;
                    break;
                case AppMsg.AnalyticsEngineType.FileSearch:
                    retVal = CIEngineRole.FSRole;
                    break;
            }
            return retVal;
        }
        /// <summary>
        /// Returns eSearch for any engine type outside the four listed, matching the EdgeRole
        /// fallback of the overload above.
        /// </summary>
        public static IndexingClientType GetIndexingClientType(AppMsg.AnalyticsEngineType engineType)
        {
            var retVal = IndexingClientType.eSearch;
            switch (engineType)
            {
                case AppMsg.AnalyticsEngineType.EdgeSearch:
                    retVal = IndexingClientType.eSearch;
                    break;
                case AppMsg.AnalyticsEngineType.NasFileSearch:
                    retVal = IndexingClientType.eNDMP;
                    break;
                case AppMsg.AnalyticsEngineType.Exchange:
                    retVal = IndexingClientType.eExchangeMailbox;
                    break;
                case AppMsg.AnalyticsEngineType.FileSearch:
                    retVal = IndexingClientType.eFileSystem;
                    break;
            }
            return retVal;
        }
        /// <summary>
        /// Looks up the subclient's indexing client type through dmClient and maps ten client types
        /// to roles; any other type, such as eSearch, gives EdgeRole. It covers more roles than the
        /// engine-type overload, which knows only four.
        /// </summary>
        public static string GetRoleName(int subclientId)
        {
            var retVal = CIEngineRole.EdgeRole;
            switch (new dmClient().GetIndexingClientType(subclientId))
            {
                case IndexingClientType.eNDMP:
                    retVal = CIEngineRole.NFSRole;
                    break;
                case IndexingClientType.eExchangeMailbox:
                    retVal = CIEngineRole.ExchangeRole;
                    break;
                case IndexingClientType.eFileSystem:
                    retVal = CIEngineRole.FSRole;
                    break;
                case IndexingClientType.eVirtualMachine:
                    retVal = CIEngineRole.VirtualMachineRole;
                    break;
                case IndexingClientType.eCloudApps:
                    retVal = CIEngineRole.CloudPaaSRole;
                    break;
                case IndexingClientType.eSharePointSite:
                    retVal = CIEngineRole.SharePointRole;
                    break;
                case IndexingClientType.eActiveDirectory:
                    retVal = CIEngineRole.ActiveDirectoryRole;
                    break;
                case IndexingClientType.eOneDriveSite:
                    retVal = CIEngineRole.OneDriveRole;
                    break;
                case IndexingClientType.eD365:
                    retVal = CIEngineRole.Dynamic365Role;
                    break;
                case IndexingClientType.eTeams:
                    retVal = CIEngineRole.TeamsRole;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Builds a new options object on each call, so callers may change it freely; it targets
        /// the Latest3DFS core with the default version flag and increaseTicks set.
        /// </summary>
        public static AppMsg.IndexingOptions GetDefaultIndexingOption()
        {
            return new AppMsg.IndexingOptions()
            {
                versionFlag = AppMsg.VersionFlags.DefaultFlag,
                coreType = AppMsg.IndexCoreType.Latest3DFS,
                increaseTicks = true
            };
        }

        #endregion

        #region Utils

        // Utility function to check value is "true" or not
        public static bool ConvertParamValueToBool(string value)
        {
            bool isTrue = false;

            if (!string.IsNullOrEmpty(value))
            {
                // ToLower uses the current culture; "ON", "True" and "SIMILARITY_REFINE" all
                // count, while "yes", "1", null and empty give false.
                string lvalue = value.ToLower();
                if (lvalue == "on" || lvalue == "true" || lvalue == "similarity_refine")
                {
                    isTrue = true;
                }
            }

            return isTrue;
        }

        public static string StringReplace(string inputString, char oldChar, char newChar)
        {
            // Null or empty input is returned unchanged instead of throwing; otherwise every
            // occurrence of oldChar is replaced.
            if (String.IsNullOrEmpty(inputString))
            {
                return inputString;
            }
            return inputString.Replace(oldChar, newChar);
        }

        /// <summary>
        /// Utility function to check whether the search request only has emails in result (as a parameter to be used in viewer api call)
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static bool IsEmailsOnlyReq(CVSearchReq req)
        {
            bool isEmailsOnlyReq = false;
            if (req.searchProcessingInfo != null && req.searchProcessingInfo.queryParams != null && req.searchProcessingInfo.queryParams.Any())
            {
                // The first SHOW_EMAILS_ONLY parameter decides outright, even when its value is
                // false, so the application type and default view below are then not consulted.
                int searchViewIndex = req.searchProcessingInfo.queryParams.FindIndex(param => param.param == "SHOW_EMAILS_ONLY");
                if (searchViewIndex != -1)
                {
                    isEmailsOnlyReq = ConvertParamValueToBool(req.searchProcessingInfo.queryParams[searchViewIndex].value);
                    return isEmailsOnlyReq;
                }
            }

            // Without that parameter, an application type set on the first galaxy filter decides,
            // and only eEmailSearch yields true.
            if (req.advSearchGrp != null && req.advSearchGrp.galaxyFilter != null && req.advSearchGrp.galaxyFilter.Count > 0 && req.advSearchGrp.galaxyFilter[0].isapplicationTypeSet)
            {
                isEmailsOnlyReq = (req.advSearchGrp.galaxyFilter[0].applicationType == CVSearchType.eEmailSearch);
            }
            else
            {
                // With neither, the default view applies; because GetUserDefaultSearchView always
                // returns "Email", such a request counts as emails only.
                isEmailsOnlyReq = String.Equals(GetUserDefaultSearchView(req), "Email", StringComparison.OrdinalIgnoreCase);
            }

            return isEmailsOnlyReq;
        }

        public static bool IsFilesOnlyReq(CVSearchReq req)
        {
            bool isFilesOnlyReq = false;
            if (req.searchProcessingInfo != null && req.searchProcessingInfo.queryParams != null && req.searchProcessingInfo.queryParams.Any())
            {
                // Same precedence as IsEmailsOnlyReq: the first SHOW_FILES_ONLY parameter, then
                // the first filter's application type, then the default view.
                int searchViewIndex = req.searchProcessingInfo.queryParams.FindIndex(param => param.param == "SHOW_FILES_ONLY");
                if (searchViewIndex != -1)
                {
                    isFilesOnlyReq = ConvertParamValueToBool(req.searchProcessingInfo.queryParams[searchViewIndex].value);
                    return isFilesOnlyReq;
                }
            }

            if (req.advSearchGrp != null && req.advSearchGrp.galaxyFilter != null && req.advSearchGrp.galaxyFilter.Count > 0 && req.advSearchGrp.galaxyFilter[0].isapplicationTypeSet)
            {
                isFilesOnlyReq = (req.advSearchGrp.galaxyFilter[0].applicationType == CVSearchType.eFileSearch);
            }
            else
            {
                // The default view is "Email", so this fallback yields false; without an explicit
                // parameter or application type a request is treated as emails only and never as
                // files only.
                isFilesOnlyReq = String.Equals(GetUserDefaultSearchView(req), "File", StringComparison.OrdinalIgnoreCase);
            }

            return isFilesOnlyReq;
        }

        #endregion
    }
}
