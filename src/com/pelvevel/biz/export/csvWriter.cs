namespace com.pelvevel.biz.export
{
    /// <summary>
    /// Writes the rows as CSV ({reportName}.csv in the folder).
    /// </summary>
    public class csvWriter : ReportWriter
    {
        public csvWriter(string directory, string reportName)
            : base(directory, reportName)
        {
        }

        /// <summary>
        /// The header line (comma separated column names).
        /// </summary>
        public string Headers { get; set; }

        /// <summary>
        /// Positions of the columns left out of the file.
        /// </summary>
        public int[] ExcludeColumns { get; set; }

        /// <summary>
        /// Apply ConvertFields to the values.
        /// </summary>
        public bool TransformFields { get; set; }
    }
}
