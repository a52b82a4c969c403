/*
 * Turns export input into Solr export criteria for search results.
 */
using DM2WebLib;
using com.pelvevel.biz.export;
using com.pelvevel.api.business;
using com.pelvevel.api.search;
using System.Web;

namespace com.pelvevel.biz.search
{
	public class ExportFactory
	{
		public static SolrExportCriteria GetExportCriteria(ExportResultsInput expInput)
		{
			// Every call returns the analytics variant regardless of input.
			return new AnalyticsExportCriteria(expInput);
		}
	}
}
