/*
 * Export criteria that inherit everything from FLAExportCriteria except the summary text. That
 * text gets a two-line analytics heading placed ahead of the base summary.
 */
using System.Linq;
using System.Text;
using DM2WebLib;
using com.pelvevel.biz.search;
using com.pelvevel.utils;
using DM2ContentIndexingMsg;
using com.pelvevel.biz.common;

namespace com.pelvevel.biz.export
{
    public class AnalyticsExportCriteria : FLAExportCriteria
    {
        public AnalyticsExportCriteria(ExportResultsInput expInput)
        : base(expInput)
        {
        }

       

        

        /// <summary>
        /// The heading lines end with AppendLine but the base text is added with Append, so any
        /// trailing newline comes from the base class.
        /// </summary>
        protected override string GetSummaryInfo()
        {
            StringBuilder analyticsReportSummaryStringBuilder = new StringBuilder();
            analyticsReportSummaryStringBuilder.AppendLine("Analytics report summary");
            analyticsReportSummaryStringBuilder.AppendLine("========================");
            analyticsReportSummaryStringBuilder.Append(base.GetSummaryInfo()); // get summary from based class.
            return analyticsReportSummaryStringBuilder.ToString();
        }
    }
}
