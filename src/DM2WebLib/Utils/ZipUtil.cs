using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SevenZip;
using ZipLevel = System.IO.Compression.CompressionLevel;

namespace DM2WebLib.Utils
{
    /// <summary>
    /// Archives for exports and previews, written in the zip format whatever the archive's name.
    /// </summary>
    public static class ZipUtil
    {
        /// <summary>
        /// Adds the files (by file name) to the archive. overWrite replaces an existing archive;
        /// otherwise the files are added to it. deleteFilesAfterZip deletes the files once archived.
        /// Failures are logged and give false.
        /// </summary>
        public static bool CreateZip(string[] filesToZip, string zipPath, SevenZip.CompressionLevel level, CompressionMethod method, bool overWrite, bool deleteFilesAfterZip)
        {
            try
            {
                if (overWrite && File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }
                ZipLevel zipLevel = (level == SevenZip.CompressionLevel.None || method == CompressionMethod.Copy) ? ZipLevel.NoCompression
                    : level >= SevenZip.CompressionLevel.High ? ZipLevel.SmallestSize
                    : level >= SevenZip.CompressionLevel.Normal ? ZipLevel.Optimal : ZipLevel.Fastest;
                ZipArchiveMode mode = File.Exists(zipPath) ? ZipArchiveMode.Update : ZipArchiveMode.Create;
                using (ZipArchive archive = ZipFile.Open(zipPath, mode))
                {
                    foreach (string file in filesToZip)
                    {
                        string entryName = Path.GetFileName(file);
                        if (mode == ZipArchiveMode.Update)
                        {
                            archive.GetEntry(entryName)?.Delete();
                        }
                        archive.CreateEntryFromFile(file, entryName, zipLevel);
                    }
                }
                if (deleteFilesAfterZip)
                {
                    foreach (string file in filesToZip)
                    {
                        File.Delete(file);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                LogUtil.getLogger().DebugLvl("ZipUtil:CreateZip", 1, "Failed to create archive {0}. Reason: {1}", zipPath, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Whether the archive holds a file of that name (ignoring case and folders); false when it
        /// cannot be read.
        /// </summary>
        public static bool IsFilePresent(string zipPath, string fileToCheck)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    return archive.Entries.Any(entry => string.Equals(entry.Name, fileToCheck, StringComparison.OrdinalIgnoreCase));
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().DebugLvl("ZipUtil:IsFilePresent", 1, "Failed to read archive {0}. Reason: {1}", zipPath, e.Message);
                return false;
            }
        }
    }
}
