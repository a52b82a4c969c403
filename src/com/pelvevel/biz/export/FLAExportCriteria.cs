/*
 * Solr export criteria that change only how the report name is chosen. All export steps come from
 * SolrExportCriteria.
 */
using DM2ContentIndexingMsg;
using Pelvevel.InfoRetrieval;
using DM2WebLib;
using DM2WebLib.Utils;
using Utils = DM2WebLib.Utils;

namespace com.pelvevel.biz.export
{
    public class FLAExportCriteria : SolrExportCriteria
    {
        public FLAExportCriteria(ExportResultsInput expInput)
        : base(expInput)
        {
        }

        /// <summary>
        /// Falls back to "AnalyticsReport" when exportName is null or empty. Otherwise invalid file
        /// name characters become '_'. The csv and json writers receive this name.
        /// </summary>
        public override string GetReportName()
        {
            string reportName = "AnalyticsReport";
            if (string.IsNullOrEmpty(exportInput.exportName) == false)
            {
                reportName = FileOperation.RemoveInvalidFileNameCharacter(exportInput.exportName, '_', true);
            }

            return reportName;
        }
    }
}
