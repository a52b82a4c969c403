namespace com.pelvevel.biz.export
{
    /// <summary>
    /// What the export summary file tells about the request.
    /// </summary>
    public class ExportSummaryInput
    {
        public string keyword;
        public string timezoneId;
        public string userName;
        public string appliedFilters;
        public string clients;
    }
}
