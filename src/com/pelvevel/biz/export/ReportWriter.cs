using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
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

        /// <summary>
        /// The file being written, and the rows in it.
        /// </summary>
        protected StreamWriter output;
        protected int linesInFile;
        protected List<string> files = new List<string>();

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
        /// The file name extension (with the dot).
        /// </summary>
        protected abstract string Extension { get; }

        /// <summary>
        /// Writes one row: the values of the given fields, in that order. A file full at MaxLines
        /// is ended and the next one ({reportName}_{n}) begun.
        /// </summary>
        public virtual void WriteRow(IList<string> fieldNames, IList<object> values)
        {
            if (output == null || (MaxLines > 0 && linesInFile >= MaxLines))
            {
                EndFile();
                BeginFile();
            }
            WriteValues(fieldNames, values.Select((value, i) => Convert(fieldNames[i], value)).ToList());
            linesInFile++;
        }

        /// <summary>
        /// Ends the output and returns the files written (one, with no rows, when nothing was
        /// written).
        /// </summary>
        public virtual List<string> Close()
        {
            if (output == null && files.Count == 0)
            {
                BeginFile();
            }
            EndFile();
            return files;
        }

        protected abstract void WriteValues(IList<string> fieldNames, IList<string> values);

        /// <summary>
        /// Writes what a file holds before its rows.
        /// </summary>
        protected virtual void WriteFileStart()
        {
        }

        /// <summary>
        /// Writes what a file holds after its rows.
        /// </summary>
        protected virtual void WriteFileEnd()
        {
        }

        private void BeginFile()
        {
            string path = Path.Combine(directory, reportName + (files.Count == 0 ? string.Empty : "_" + files.Count) + Extension);
            files.Add(path);
            output = new StreamWriter(path, false, new UTF8Encoding(false));
            linesInFile = 0;
            WriteFileStart();
        }

        private void EndFile()
        {
            if (output != null)
            {
                WriteFileEnd();
                output.Dispose();
                output = null;
            }
        }

        private string Convert(string fieldName, object value)
        {
            string text = value as string ?? System.Convert.ToString(value, CultureInfo.InvariantCulture);
            if (ConvertFields != null && ConvertFields.TryGetValue(fieldName, out ValueConverter.ValueConverterInput converter) && converter?.convert != null)
            {
                text = converter.convert(text, converter.converterInput);
            }
            return text;
        }
    }
}
