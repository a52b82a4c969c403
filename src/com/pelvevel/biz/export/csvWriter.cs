using System.Collections.Generic;
using System.Linq;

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

        protected override string Extension => ".csv";

        protected override void WriteFileStart()
        {
            if (string.IsNullOrEmpty(Headers) == false)
            {
                output.WriteLine(Headers);
            }
        }

        protected override void WriteValues(IList<string> fieldNames, IList<string> values)
        {
            output.WriteLine(string.Join(",", values.Where((value, i) => ExcludeColumns == null || ExcludeColumns.Contains(i) == false).Select(Quote)));
        }

        /// <summary>
        /// A value holding a comma, quote or line break is quoted, its quotes doubled.
        /// </summary>
        private static string Quote(string value)
        {
            if (value == null || value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return value;
            }
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
