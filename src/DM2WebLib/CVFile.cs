using System;
using System.Collections.Generic;
using System.IO;

namespace DM2WebLib
{
    public static class CVFile
    {
        public static bool Exists(string path)
        {
            return File.Exists(path);
        }

        public static void Delete(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// Deletes each file; a file that cannot be deleted is logged and skipped.
        /// </summary>
        public static void DeleteFileList(List<string> paths)
        {
            foreach (string path in paths)
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception e)
                {
                    Utils.LogUtil.getLogger().DebugLvl("CVFile:DeleteFileList", 1, "Failed to delete [{0}]: {1}", path, e.Message);
                }
            }
        }

        public static void CopyFile(string source, string destination, bool overwrite)
        {
            File.Copy(source, destination, overwrite);
        }

        /// <summary>
        /// The folder holding path (a trailing separator is ignored; longPath changes nothing here).
        /// </summary>
        public static string GetParentDirectory(string path, bool longPath = false)
        {
            return Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(path));
        }
    }
}
