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
        public ExportStream(Stream inner)
            : base(inner)
        {
        }

        public List<string> OutputFiles { get; set; } = new List<string>();

        public long TotalRecordsRead { get; set; }
    }
}
