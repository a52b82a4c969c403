using System;
using DM2ContentIndexingMsg;

namespace DM2WebLib.ExportSearchResponse
{
    /// <summary>
    /// Reads a search's results page by page (GetNextSearchResults); cached under
    /// "StreamResultsId_{id}" until EndReadSearchResults closes it.
    /// </summary>
    public class CvSearchResponseStreamReader
    {
        /// <summary>
        /// True once the last page has been read (or the reader is closed).
        /// </summary>
        public bool EndOfStream { get; protected set; }

        /// <summary>
        /// Why the last read gave no page.
        /// </summary>
        public string LastErrorMsg { get; protected set; }

        /// <summary>
        /// The next page of results; null, with LastErrorMsg set, when it cannot be read.
        /// </summary>
        public virtual CVSearchResp ReadNext()
        {
            throw new NotImplementedException();
        }

        public virtual void Close()
        {
            EndOfStream = true;
        }
    }
}
