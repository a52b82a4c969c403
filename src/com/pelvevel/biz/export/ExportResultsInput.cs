using System.Collections.Generic;
using DM2ContentIndexingMsg;
using Pelvevel.InfoRetrieval;

namespace com.pelvevel.biz.export
{
    /// <summary>
    /// How an export runs and where its output goes; filled by SearchImpl and SolrExportCriteria
    /// and read by the search criteria's Export.
    /// </summary>
    public class ExportResultsInput
    {
        public CVExportSearchWriter outputType;
        public CVExportSearchType exportType;
        /// <summary>
        /// The caller reads the results from the returned stream; nothing is zipped.
        /// </summary>
        public bool streamedMode;
        /// <summary>
        /// The index server's raw result stream is returned as is (no report writer).
        /// </summary>
        public bool rawMode;
        public bool getSummary;
        /// <summary>
        /// Value converters by field name, applied to the exported values.
        /// </summary>
        public Dictionary<string, ValueConverter.ValueConverterInput> convertFields;
        /// <summary>
        /// Created up front, as the summary is filled before the export is prepared.
        /// </summary>
        public ExportSummaryInput summaryInfo = new ExportSummaryInput();
        public string downloadGUID;
        public string downloadPath;
        public string exportName;
        public string[] displayFieldNames;
        /// <summary>
        /// Positions of the fetched fields that are left out of the output.
        /// </summary>
        public List<int> excludeFieldsIndex;
        public ReportWriter reportWriter;
    }
}
