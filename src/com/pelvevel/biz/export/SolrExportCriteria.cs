using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DM2ContentIndexingMsg;
using System.Text;
using Pelvevel.InfoRetrieval;
using Pelvevel.Search.ExportResults;
using com.pelvevel.biz.search;
using com.pelvevel.biz.legacy;
using DM2WebLib.Utils;
using AppMsg;
using DM2WebDB;
using DM2WebLib;
using com.pelvevel.biz.common;


namespace com.pelvevel.biz.export
{
    /// <summary>
    /// Base for exporting search or browse results: builds the writer, adds hidden sort columns and
    /// value converters, then zips the output and updates the download record.
    /// </summary>
    public abstract class SolrExportCriteria
    {
        protected ExportResultsInput exportInput = new ExportResultsInput();

        // column index which was added extra to get the results sorted. 
        // we need to remove this particular column from the results. 

        protected int sortColIndex = -1;  

        /// <summary>
        /// The caller's input replaces the default instance, so every setting made here lands on
        /// the caller's object.
        /// </summary>
        public SolrExportCriteria(ExportResultsInput expInput)
        {
            exportInput = expInput;
        }

        protected Pelvevel.InfoRetrieval.ExportStream exportStream;
        protected global::com.pelvevel.biz.search.SolrBaseSearchCriteria sourceSearchCriteria;
        protected bool IsCloudMode { get; set; }
        protected bool IsMultiNode { get; set; }
        public string ZipFilePath { get; set; }

        protected DM2ContentIndexingMsg.CVSearchReq searchRequest;

        public bool StreamedMode { get { return exportInput.streamedMode; } }


        public virtual string GetReportName()
        {
            return "AnalyticsReport"; 
        }

        /// <summary>
        /// Cloud mode without an Azure blob server, or any multi node setup, takes Stream;
        /// otherwise a positive page size picks Select, and anything else stays Default.
        /// </summary>
        protected virtual ExportType GetExportHandlerType()
        {
            ExportType exportType = ExportType.Default;

            bool hasAzureBlobServer = searchRequest?.listOfCIServer?.Count > 0 && searchRequest.listOfCIServer.Any(ci => ci.serverType == CloudServerType.ClServerAzureBlob);

            if ((IsCloudMode == true && hasAzureBlobServer == false) || IsMultiNode == true)
            {
                // cloud index servers (other than Azure blob) and multi node setups are processed over the streamed API.
                exportType = ExportType.Stream;
            }
            else if (searchRequest.searchProcessingInfo != null && searchRequest.searchProcessingInfo.pageSize > 0)
            {
                exportType = ExportType.Select;
            }

            return exportType;
        }

        /// <summary>
        /// The base criteria must be initialized before Initialize runs, because Initialize reads
        /// its multi node flag.
        /// </summary>
        internal virtual void init(CVSearchReq req, SolrBaseSearchCriteria baseCriteria)
        {
            if (baseCriteria == null)
                throw new CustomException(1001, "Source criteria class cannot be null");

            searchRequest = req;
            sourceSearchCriteria = baseCriteria;
            // used to delegate the initialization tasks to the base object
            sourceSearchCriteria.init(req); 

            // invoke initialization
            Initialize();
        }

        /// <summary>
        /// Any existing folder is deleted recursively first, so a reused download GUID starts from
        /// an empty directory.
        /// </summary>
        private void CreateDirectory(string path)
        {
            if (CVDirectory.Exists(path))
            {
                CVDirectory.Delete(path, true);
            }

            CVDirectory.CreateDirectory(path);
        }

        protected virtual void Initialize()
        {
            // Only the first index server's cloud ID is checked; a null request or server list
            // counts as cloud ID 0.
            IsCloudMode = AnalyticsEngineImpl.IsCloudMode(searchRequest?.listOfCIServer?[0].cloudID ?? 0);
            IsMultiNode = sourceSearchCriteria.GetIsMultiNode();

            // A new GUID is used for the folder name only when none was supplied; the supplied
            // GUID is what later marks the run as written to disk.
            exportInput.downloadPath = Path.Combine(dmConf.getRestoreFolderPath(), string.IsNullOrEmpty(exportInput.downloadGUID) ? Guid.NewGuid().ToString() : exportInput.downloadGUID);

            // reset folder path 
            CreateDirectory(exportInput.downloadPath);

            if (exportInput.convertFields == null)
                exportInput.convertFields = new Dictionary<string, ValueConverter.ValueConverterInput>();

            ValueConverter.ValueConverterInput converterFilePath;

            converterFilePath = new ValueConverter.ValueConverterInput
            {
                convert = ValueConverter.ConvertFilePath,
                converterInput = null
            };


            // Both path fields share one converter instance.
            exportInput.convertFields["FILE_FOLDER_SORT"] = converterFilePath;
            exportInput.convertFields["FILE_FOLDER_PATH"] = converterFilePath;


            // Populate the client search input .. 
            // We use this for the following purposes 
            // 1. send email notifications
            // 2. Track the activity

            if (searchRequest.advSearchGrp?.cvSearchKeyword != null)
            {
                if (exportInput.summaryInfo == null)
                    exportInput.summaryInfo = new ExportSummaryInput();

                exportInput.summaryInfo.keyword = searchRequest.advSearchGrp.cvSearchKeyword.keyword;
            }

            // whether query contains JAVA_CLIENT_TIMEZONE_ID 
            bool hasJavaTimePreference = false;
            bool skipUnixTimeConversion = false;

            // Later parameters overwrite converters set by earlier ones for the same field name.
            if (searchRequest.searchProcessingInfo != null && searchRequest.searchProcessingInfo.queryParams != null && searchRequest.searchProcessingInfo.queryParams.Count > 0)
            {
                foreach (var parameter in searchRequest.searchProcessingInfo.queryParams)
                {
                    if (parameter != null && string.Equals(parameter.param, "JAVA_CLIENT_TIMEZONE_ID"))
                    {
                        hasJavaTimePreference = true;
                        ValueConverter.ValueConverterInput converter = new ValueConverter.ValueConverterInput
                        {
                            convert = ValueConverter.ConvertToClientTime,
                            converterInput = parameter.value
                        };

                        // The same converter for these three fields, fed with the client's time
                        // zone ID.
                        exportInput.convertFields["MODIFIEDTIME"] = converter;
                        exportInput.convertFields["MODIFIED_TIME_ROUND"] = converter;
                        exportInput.convertFields["FILE_ACCESSEDTIME"] = converter;

                        // save time zone id 
                        exportInput.summaryInfo ??= new ExportSummaryInput();
                        exportInput.summaryInfo.timezoneId = parameter.value;
                    }
                    else if (parameter != null && string.Equals(parameter.param, "SKIP_UNIX_TIME_CONVERSION"))
                    {
                        skipUnixTimeConversion = true;
                    }
                    else if (parameter != null && string.Equals(parameter.param, "RESPONSE_FIELD_DISP_NAME_LIST"))
                    {
                        // consider the response field name list 
                        exportInput.displayFieldNames = parameter.value.Split(',');
                    }
                    else if (parameter != null && string.Equals(parameter.param, "INTEGER_TO_YES_NO_FIELDS"))
                    {
                        // Yes/No Bool Integer Value
                        string[] FieldToConvertToYesNo = parameter.value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        ValueConverter.ValueConverterInput converter = new ValueConverter.ValueConverterInput
                        {
                            convert = ValueConverter.ConvertToYesNoString,
                            converterInput = null
                        };
                        foreach (string fieldName in FieldToConvertToYesNo)
                        {
                            exportInput.convertFields[fieldName] = converter;
                        }
                    }
                }

                // Falls back to the raw field list when no display names were given. A missing
                // RESPONSE_FIELD_LIST here throws NullReferenceException from FirstOrDefault.
                if (exportInput.displayFieldNames == null)
                {
                    // there might be a situation, where browse query doesn't define display field list. 
                    string fl = searchRequest.searchProcessingInfo.queryParams.FirstOrDefault(p => string.Equals(p.param, "RESPONSE_FIELD_LIST")).value;
                    List<String> fieldList = fl.Split(',').ToList();

                    if (exportInput.excludeFieldsIndex != null)
                    {
                        // Removal is by position, so the highest index goes first and each removal
                        // leaves the lower positions in place.
                        exportInput.excludeFieldsIndex.OrderByDescending(n => n).ToList().ForEach(n =>
                        {
                            fieldList.RemoveAt(n);
                        });
                    }
                    // convert the field list into array. 
                    exportInput.displayFieldNames = fieldList.ToArray();
                }

            }

            // Convert Unix Time To Client Time.
            if (hasJavaTimePreference == false && skipUnixTimeConversion == false)
            {
                ValueConverter.ValueConverterInput converterUTC = new ValueConverter.ValueConverterInput
                {
                    convert = ValueConverter.ConvertToUnixTime,
                    converterInput = null
                };
                exportInput.convertFields["MODIFIEDTIME"] = converterUTC;
                exportInput.convertFields["BACKUPTIME"] = converterUTC;
                exportInput.convertFields["DATE_DELETED"] = converterUTC;
            }

            /*
             *  SORT ISSUE 
            * --------------
            * For bulk export, we fetch more than one chunk of data and merge them into a single file. 
            * If users wants to have sorted results, we fetch all the chunks into in the different files and then
            * perform merge sort to return the final export file to the user. 
            * 
            * In order to do this, we need constantly update the sort column value to fetch the new chunk, and in order to achieve 
            * the sort fields needs to be included in the display field list. 
            * 
            * Since exporter can't differentiate between sort column and the the other fields of user is interested in, 
            * we add an extra field with the exportInput.excludeFieldsIndex (Export Columns to remove , not to be included in export csv ) 
            * list and keep track of the column number so that we can remove. 
            * 
             */
            if (IsCloudMode == false && IsMultiNode == false && searchRequest.searchProcessingInfo != null && searchRequest.searchProcessingInfo.queryParams != null && searchRequest.searchProcessingInfo.queryParams.Count > 0)
            {
                // The sort field is matched case sensitively as a parameter name, but against
                // field list entries it is matched ignoring case.
                var SortFieldIndex = searchRequest.searchProcessingInfo.queryParams.FindIndex(f => f.param == "SORTFIELD");
                var index = searchRequest.searchProcessingInfo.queryParams.FindIndex(p => string.Equals(p.param, "RESPONSE_FIELD_LIST"));

                if (index != -1 && SortFieldIndex != -1)
                {
                    // consider the sort field 
                    string sortValue = searchRequest.searchProcessingInfo.queryParams[SortFieldIndex].value;

                    // read the fl parameters
                    List<String> fieldList = searchRequest.searchProcessingInfo.queryParams[index].value.Split(',').ToList();

                    // initialize an invalid position to ignore the logic in following case.
                    int SortFieldPosition = -1;

                    int SortFieldCompareToFieldListInfo = fieldList.FindIndex(f => string.Equals(f, sortValue, StringComparison.OrdinalIgnoreCase));

                    SortFieldPosition = SortFieldCompareToFieldListInfo;

                    // The second test always matches the first, because SortFieldPosition was just
                    // copied from it.
                    if (SortFieldCompareToFieldListInfo == -1 && SortFieldPosition == -1)
                    {
                        // we are here because -> search.fl doesn't have the sort column in it

                        fieldList.Add(sortValue);

                        // calculate the new field position 
                        SortFieldPosition = fieldList.Count - 1;

                        // update search query again
                        searchRequest.searchProcessingInfo.queryParams[index].value = string.Join(",", fieldList);

                        // collect the position of the column to remove from the csv file after processing 
                        if (exportInput.excludeFieldsIndex == null)
                            exportInput.excludeFieldsIndex = new List<int>();

                        // This index refers to the extended fl. Any earlier exclude indexes refer
                        // to positions before the append.
                        exportInput.excludeFieldsIndex.Add(SortFieldPosition);
                    }

                    // use the sortcolumn number to track the rows
                    sortColIndex = SortFieldPosition;

                    // Returns early, but everything after this point in the method is the else
                    // branch anyway.
                    return;
                }
                else
                {   
                    /* This shouldn't be the case, because we need to export the response field list.. if user wants to export some column not in fl, they can reissue the search
                     * */
                    // if FL is not avaiable, we have a problem.. 

                    if (index == -1)
                    {
                        // response field list is mandatory for exports.
                        throw new Exception("Export cannot work without field list ( fl)");
                    }
                }
            }
        }

        /// <summary>
        /// Streaming is allowed for CSV in any mode, and for other formats only in cloud or multi
        /// node mode.
        /// </summary>
        protected virtual bool SupportStreamedMode
        {
            get
            {
                return (IsCloudMode == true || exportInput.outputType == CVExportSearchWriter.csv || IsMultiNode == true);
            }
        }

        protected virtual System.IO.Stream SubmitExport()
        {
            return sourceSearchCriteria.Export(GetExportHandlerType(), exportInput);
        }

        /// <summary>
        /// Runs the export and logs and rethrows any failure. When not streaming, the output is
        /// zipped and the download record is updated before returning.
        /// </summary>
        public virtual CVStream ExportStream()
        {
            try
            {
                if (searchRequest.userInformation != null)
                {
                    exportInput.summaryInfo ??= new ExportSummaryInput();
                    exportInput.summaryInfo.userName = searchRequest.userInformation.userName;
                }

                // Both checks run before the writer is created, so an unsupported request writes
                // nothing to disk.
                if (exportInput.streamedMode == true && SupportStreamedMode == false)
                {
                    throw new Exception("Streamed mode not supported ");
                }

                // enable streaming support for stats report export 
                if (exportInput.streamedMode == true && exportInput.exportType == CVExportSearchType.Statistics_Report && (IsCloudMode == false) && (IsMultiNode == false))
                {
                    throw new Exception("Statistics report export ( via streaming API) is supported only in cloud mode. ");
                }

                // The writer and summary flag have to be set on exportInput before SubmitExport,
                // because the export reads them from there.
                exportInput.reportWriter = CreateFinalWriter();
                exportInput.getSummary = IsSummaryFileNeeded;
                var response = SubmitExport();
                exportStream = response as ExportStream;
                if (exportStream == null)
                    throw new Exception("Solr ExportStream is null.. " );

                // TotalRecordsRead is read by the summary, so exportStream must be set before this
                // call.
                OnQueryComplete(exportStream.OutputFiles);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("SolrExportCriteria:Export", e);
                throw;
            }

            return exportStream;
        }


        /// <summary>
        /// In streamed mode the caller receives the data directly, so nothing is zipped and no
        /// download record is updated.
        /// </summary>
        protected virtual void OnQueryComplete(List<string> output)
        {
            if (exportInput.streamedMode == false)
            {
                OnComplete(output);
            }
        }

        /// <summary>
        /// Errors are logged. With a download GUID the record is then updated with success false,
        /// size 0 and whatever ZipFilePath holds.
        /// </summary>
        protected virtual void OnComplete(List<string> output)
        {
            

            try
            {
                GlobalInitializer.getLogger().DebugLvl("SolrExportCriteria:OnComplete", 2, "Final output: {0}", output != null ? string.Join(",", output) : "null");

                long filesizeInKb = 0;

                // A null output list counts as incomplete; an empty list counts as complete, since
                // All over no items is true.
                var completionCondition = output != null && output.All(f => CVFile.Exists(f));

                if (completionCondition == false)
                {
                    GlobalInitializer.getLogger().DebugLvl("SolrExportCriteria:OnComplete", 2, "Not all output files available for processing");
                }

                if (string.IsNullOrEmpty(exportInput.downloadGUID) == false)
                {
                    // case when results are actually written to the disk
                    if (completionCondition == true)
                    {
                        // Step 1 : Zip and Compress file
                        CompressFiles(output);

                        // Step 2 : create analytics report summary txt.. This has to be done after compress step  . .
                        CreateSummaryFile();

                        // consider the total file size 
                        FileInfo zipFileSize = new System.IO.FileInfo(ZipFilePath);

                        // file size in KB
                        filesizeInKb = Convert.ToInt64(Math.Ceiling((zipFileSize.Length) / 1024.0));
                    }

                    GlobalInitializer.getLogger().DebugLvl("SolrExportCriteria:OnComplete", 1, "Export completed. Updating download id [{0}] with status {1} and path {2} ", exportInput.downloadGUID, completionCondition, ZipFilePath);

                    // Step 3 : Update the downloadID
                    var objDownload = new dmDownload();
                    objDownload.UpdateDownload(exportInput.downloadGUID, ZipFilePath, filesizeInKb, completionCondition);
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SolrExportCriteria:OnComplete", ex);
                if (string.IsNullOrEmpty(exportInput.downloadGUID) == false)
                {
                    new dmDownload().UpdateDownload(exportInput.downloadGUID, ZipFilePath, 0, false);
                }
            }

        }

        /// <summary>
        /// zip all the files
        /// </summary>
        /// <param name="mergedFile"></param>
        public void CompressFiles(List<string> mergedFile )
        {           

            DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("CompressFiles", 2, "Zipping export results and summary from directory [{0}] into {1} ", exportInput.downloadPath, "SearchResults.7z");

            // capture the zip file path - this will be attached as a link in the export email
            ZipFilePath = Path.Combine(exportInput.downloadPath, "SearchResults.7z");

            DM2WebLib.Utils.ZipUtil.CreateZip(mergedFile.ToArray(), ZipFilePath, SevenZip.CompressionLevel.Fast, SevenZip.CompressionMethod.Default, overWrite: false, deleteFilesAfterZip: false);
        }


        /// <summary>
        /// Creates a summary text file that contains the results customization input  
        /// </summary>

        protected virtual string GetSummaryInfo()
        {
            if (exportInput.summaryInfo == null)
            {
                return "None";
            }

            StringBuilder exportSummaryStringBuilder = new StringBuilder();

            TimeZoneInfo userSelectedTZInfo = TimeZoneInfo.FindSystemTimeZoneById(TimezoneUtil.GetDotNetTimezoneId(exportInput.summaryInfo.timezoneId));
            // Current UTC time is shown in the user's zone, for example "Mon, 05 Feb, 03:04:05
            // PM".
            exportSummaryStringBuilder.AppendLine(string.Format("Created by user\t\t:\t{0} on {1} ({2})", exportInput.summaryInfo.userName, TimeZoneInfo.ConvertTime(DateTime.Now.ToUniversalTime(), TimeZoneInfo.Utc, userSelectedTZInfo).ToString("ddd, dd MMM, hh:mm:ss tt"), exportInput.summaryInfo.timezoneId));

            exportSummaryStringBuilder.AppendLine("Search keyword\t\t:\t" + exportInput.summaryInfo.keyword);

            if (string.IsNullOrEmpty(exportInput.summaryInfo.appliedFilters) == false)
            {
                exportSummaryStringBuilder.AppendLine("Applied Filters\t\t:\t" + exportInput.summaryInfo.appliedFilters);
            }

            if (string.IsNullOrEmpty(exportInput.summaryInfo.clients) == false )
            {
                exportSummaryStringBuilder.AppendLine("Client(s) selected\t:\t" + exportInput.summaryInfo.clients);
            }

            return exportSummaryStringBuilder.ToString();
        }

        /// <summary>
        /// Summary is needed only when a download GUID exists, meaning the results are written to
        /// disk.
        /// </summary>
        protected virtual bool IsSummaryFileNeeded
        {
            get
            {
                if (string.IsNullOrEmpty(exportInput.downloadGUID) == false)
                    return true;

                return false;
            }
        }
        /// <summary>
        /// create Summary of the file. 
        /// </summary>
        protected void CreateSummaryFile()
        {
            try
            {
                // means results are streamed (via web browser download or HTTP API request) and not written to the disk by exporter.
                if (IsSummaryFileNeeded == false)
                    return;

                // format results summary
                StringBuilder resultsSummaryStringBuilder = new StringBuilder(GetSummaryInfo());
                resultsSummaryStringBuilder.AppendLine(GetTotalResultCountSummaryString());

                string analyticsReportTxtSummary = Path.Combine(exportInput.downloadPath, "ExportSummary.txt");
                // Any file left from a previous run in the same folder is overwritten.
                File.WriteAllText(analyticsReportTxtSummary, resultsSummaryStringBuilder.ToString());

                // add txt file to existing zip file .. 
                if (CVFile.Exists(ZipFilePath))
                {
                    DM2WebLib.Utils.ZipUtil.CreateZip(new string[] { analyticsReportTxtSummary }, ZipFilePath, SevenZip.CompressionLevel.Fast, SevenZip.CompressionMethod.Default, overWrite: false, deleteFilesAfterZip: true);
                }

                GlobalInitializer.getLogger().DebugLvl("SolrExportCriteria:CreateSummaryFile", 5, "Summary File written at {0} and added to zip file {1}", analyticsReportTxtSummary, ZipFilePath);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl("SolrExportCriteria:CreateSummaryFile", 2, "Error in creating summary file {0}", ex.Message);
            }
        }
        /// <summary>
        /// Get Results Summary
        /// </summary>
        /// <returns></returns>
        public virtual string GetTotalResultCountSummaryString()
        {
            // Needs exportStream, so this is valid only after SubmitExport has returned.
            return String.Format("Total results\t\t:\t{0}", exportStream.TotalRecordsRead);
        }

        /// <summary>
        /// CSV gets headers and excluded columns; JSON gets neither; any other output type throws.
        /// </summary>
        protected virtual ReportWriter CreateFinalWriter()
        {
            ReportWriter reportWriter = null;

            // csv export 
            if (exportInput.outputType == DM2ContentIndexingMsg.CVExportSearchWriter.csv)
            {
                csvWriter csvWriterClass = new csvWriter(exportInput.downloadPath, GetReportName());

                if (exportInput.displayFieldNames != null)
                {
                    // Write Headers
                    csvWriterClass.Headers = string.Join(",", exportInput.displayFieldNames);
                }

                csvWriterClass.ExcludeColumns = exportInput.excludeFieldsIndex != null ? exportInput.excludeFieldsIndex.ToArray() : null;
                // This flag is always on for CSV, while ConvertFields below comes from the input.
                csvWriterClass.TransformFields = true;

                reportWriter = csvWriterClass;
            }
            else if (exportInput.outputType == CVExportSearchWriter.json_clientTime || exportInput.outputType == CVExportSearchWriter.json)
            {
                reportWriter = new jsonWriter(exportInput.downloadPath, GetReportName());
            }
            else
            {
                throw new CustomException(1001, string.Format("Unsupported outputType [{0}]", exportInput.outputType));
            }

            // -1 is used for streamed mode, otherwise ExportConstants.MaxCsvLines for every writer
            // type.
            reportWriter.MaxLines = (exportInput.streamedMode == true) ? -1 : ExportConstants.MaxCsvLines;

            reportWriter.ConvertFields = exportInput.convertFields;

            return reportWriter;
        }

    }
}
