/*
 * Passes file deletion and whole-file reads straight to System.IO.File, unchanged.
 */
using System.IO;

namespace LongPath
{
    public static class LongPathFile
    {
        public static void Delete(string path)
        {
            File.Delete(path);
        }

        public static string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }
    }
}
