/*
 * Export criteria for point-in-time comparison reports. SubmitExport hands the stored compare
 * request, with the export input, to the source search criteria's CompareResults instead of the
 * normal export. The summary text starts with both time ranges and then the base summary.
 */
using System;
using System.Linq;
using System.Text;
using DM2WebLib;
using com.pelvevel.biz.search;
using com.pelvevel.utils;
using System.IO;
using DM2ContentIndexingMsg;
using Pelvevel.InfoRetrieval;
using Pelvevel.Search.ExportResults;
using Pelvevel.Utils;

namespace com.pelvevel.biz.export
{
    public class CompareResultsExportCriteria : FLAExportCriteria
    {
        /// <summary>
        /// Set only by the constructor and read by both SubmitExport and GetSummaryInfo.
        /// GetSummaryInfo dereferences its two time ranges, so it must not be null by then.
        /// </summary>
        private PITCompareSearchReq compareRequest;

        public CompareResultsExportCriteria(PITCompareSearchReq compareReq, ExportResultsInput expInput)
            : base(expInput)
        {
            compareRequest = compareReq;
        }

        protected override System.IO.Stream SubmitExport()
        {
            return sourceSearchCriteria.CompareResults(compareRequest, exportInput);
        }

        protected override string GetSummaryInfo()
        {
            StringBuilder analyticsReportSummaryStringBuilder = new StringBuilder();

            // Each range bound goes through Helpers.UnixTimeToDateTime. The DateTime values are
            // then formatted by String.Format in the current culture's default date format.
            DateTime comparisonReportFromTime1 = Helpers.UnixTimeToDateTime(compareRequest.timeRange1.fromTime);
            DateTime comparisonReportToTime1 = Helpers.UnixTimeToDateTime(compareRequest.timeRange1.toTime);

            DateTime comparisonReportFromTime2 = Helpers.UnixTimeToDateTime(compareRequest.timeRange2.fromTime);
            DateTime comparisonReportToTime2 = Helpers.UnixTimeToDateTime(compareRequest.timeRange2.toTime);
            // The two-range header and its underline come first, and the base summary follows on
            // the next line.
            analyticsReportSummaryStringBuilder.AppendLine(String.Format("Comparsion report summary for  timeRange [{0} - {1}] VS [{2} - {3}]", comparisonReportFromTime1, comparisonReportToTime1, comparisonReportFromTime2, comparisonReportToTime2));
            analyticsReportSummaryStringBuilder.AppendLine("====================================================================================");
            analyticsReportSummaryStringBuilder.Append(base.GetSummaryInfo()); // get summary from based class.
            return analyticsReportSummaryStringBuilder.ToString();
        }
    }
}
