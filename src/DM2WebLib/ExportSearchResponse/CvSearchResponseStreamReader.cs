using System;
using DM2ContentIndexingMsg;
using Pelvevel.InfoRetrieval;

namespace DM2WebLib.ExportSearchResponse
{
    /// <summary>
    /// Reads a search's results page by page (GetNextSearchResults); cached under
    /// "StreamResultsId_{id}" until EndReadSearchResults closes it.
    /// </summary>
    public class CvSearchResponseStreamReader
    {
        private readonly IQueryLayer queryLayer;
        private readonly string query;
        private readonly int pageSize;
        private int nextStart;

        /// <summary>
        /// Reads the query's results on the layer's servers in pages of pageSize, from start on.
        /// </summary>
        public CvSearchResponseStreamReader(IQueryLayer queryLayer, string query, int start, int pageSize)
        {
            this.queryLayer = queryLayer;
            this.query = query;
            this.pageSize = pageSize;
            nextStart = start;
        }

        /// <summary>
        /// True once the last page has been read (or the reader is closed).
        /// </summary>
        public bool EndOfStream { get; protected set; }

        /// <summary>
        /// Why the last read gave no page.
        /// </summary>
        public string LastErrorMsg { get; protected set; }

        /// <summary>
        /// The next page of results; null, with LastErrorMsg set, when it cannot be read. A read
        /// past the last result sets EndOfStream.
        /// </summary>
        public virtual CVSearchResp ReadNext()
        {
            if (EndOfStream)
            {
                LastErrorMsg = "The result stream is closed";
                return null;
            }
            try
            {
                CVSearchResp page;
                lock (this)
                {
                    page = queryLayer.Execute(query, nextStart, pageSize);
                    nextStart += pageSize;
                }
                if (page.searchResult.resultItem.Count == 0)
                {
                    EndOfStream = true;
                    LastErrorMsg = "No more results";
                }
                return page;
            }
            catch (Exception ex)
            {
                LastErrorMsg = ex.Message;
                return null;
            }
        }

        public virtual void Close()
        {
            EndOfStream = true;
        }
    }
}
