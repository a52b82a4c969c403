/*
 * Thin wrappers over System.IO.Directory, plus a bottom-up cleanup that removes empty folder
 * trees. The list-returning calls copy the array into a List, so callers can modify the result.
 * Returned paths are prefixed with the path argument as given, so a relative path gives relative
 * results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DM2WebLib
{
    public static class CVDirectory
    {
        public static bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static void Delete(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
        }

        public static List<string> GetFiles(string path)
        {
            return Directory.GetFiles(path).ToList();
        }

        public static List<string> GetFiles(string path, string searchPattern)
        {
            return Directory.GetFiles(path, searchPattern).ToList();
        }

        public static List<string> GetAllFiles(string path, bool recursive)
        {
            // The "*" pattern matches every file, and the flag picks between the top folder only
            // and every level below it.
            return Directory.GetFiles(path, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).ToList();
        }

        /// <summary>
        /// Deletes the empty folders below path, deepest first, and path itself when deleteRoot is set
        /// and it ends up empty.
        /// </summary>
        public static void DeleteEmptyDirectoryRecursive(string path, bool deleteRoot)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            // Children are handled first, so a parent is checked only after its empty subfolders
            // are gone. For example, if a holds only an empty b, b is removed and then a is empty
            // too.
            foreach (string dir in Directory.GetDirectories(path))
            {
                // This passes true so that each subfolder can be removed itself, while the root's
                // fate is left to the caller's flag.
                DeleteEmptyDirectoryRecursive(dir, true);
            }
            if (deleteRoot && !Directory.EnumerateFileSystemEntries(path).Any())
            {
                try
                {
                    // A non-recursive delete fails with IOException if an entry has appeared since
                    // the check. Only that exception is absorbed, and a permission error still
                    // propagates.
                    Directory.Delete(path);
                }
                catch (IOException)
                {
                    // Something was added meanwhile; keep it.
                }
            }
        }
    }
}
