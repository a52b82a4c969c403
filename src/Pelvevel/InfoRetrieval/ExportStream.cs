using System.Collections.Generic;
using System.IO;
using com.pelvevel.biz.export;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// The output of an export: a stream over the exported data, the files written and the number
    /// of records read from the index.
    /// </summary>
    public class ExportStream : CVStream
    {
        /// <summary>
        /// A stream over the first of the written files (deleted when the stream is closed, when
        /// asked).
        /// </summary>
        public ExportStream(List<string> outputFiles, bool deleteOnClose)
            : base(new FileStream(outputFiles[0], FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, 4096,
                deleteOnClose ? FileOptions.DeleteOnClose : FileOptions.None))
        {
            OutputFiles = outputFiles;
        }

        public List<string> OutputFiles { get; }

        public long TotalRecordsRead { get; set; }
    }
}
