namespace com.pelvevel.biz.export
{
    /// <summary>
    /// Writes the rows as JSON objects ({reportName}.json in the folder).
    /// </summary>
    public class jsonWriter : ReportWriter
    {
        public jsonWriter(string directory, string reportName)
            : base(directory, reportName)
        {
        }
    }
}
