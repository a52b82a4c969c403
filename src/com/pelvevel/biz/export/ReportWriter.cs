using System;
using System.Collections.Generic;
using Pelvevel.InfoRetrieval;

namespace com.pelvevel.biz.export
{
    /// <summary>
    /// Writes export rows to report files named after the report in the given folder.
    /// </summary>
    public abstract class ReportWriter
    {
        protected string directory;
        protected string reportName;

        protected ReportWriter(string directory, string reportName)
        {
            this.directory = directory;
            this.reportName = reportName;
        }

        /// <summary>
        /// Rows per file; -1 means no limit.
        /// </summary>
        public int MaxLines { get; set; } = -1;

        /// <summary>
        /// Value converters by field name, applied to the written values.
        /// </summary>
        public Dictionary<string, ValueConverter.ValueConverterInput> ConvertFields { get; set; }

        /// <summary>
        /// Writes one row: the values of the given fields, in that order.
        /// </summary>
        public virtual void WriteRow(IList<string> fieldNames, IList<object> values)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ends the output and returns the files written.
        /// </summary>
        public virtual List<string> Close()
        {
            throw new NotImplementedException();
        }
    }
}
