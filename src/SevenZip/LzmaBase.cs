/*
 * Defines AFileData, a mutable pair of public integers Count and Index, and the static-method
 * class SevenZipBase.
 */
using System;

namespace SevenZip
{
    public class AFileData
    {
        public int Count;
        public int Index;
    }

    public class SevenZipBase
    {
        public static void SetLibraryPath(string path)
        {
        }
    }
}
