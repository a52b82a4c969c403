using System;
using System.Collections.Generic;
using System.IO;

namespace SevenZip
{
    // Summary:
    //     Class used to extract files from a given archive. Class is IDisposable.
    public class SevenZipExtractor : IDisposable
    {
        /// <summary>
        /// The constructor never fills this list, so it stays empty.
        /// </summary>
        public List<AFileData> ArchiveFileData = new List<AFileData>();

        /// <summary>
        /// The stream is not used or kept, and none of the methods extract anything.
        /// </summary>
        public SevenZipExtractor(FileStream fs) { }
 
        public void ExtractFiles(string directory, params int[] indexes) { }

        public void Dispose() { }

        public void ExtractArchive(string directory) { }
    }
}
