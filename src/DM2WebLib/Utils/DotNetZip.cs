using DM2WebLib;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;

namespace DM2WebLib.Utils
{
    /// <summary>
    /// Utility class for DotNetZip operations.
    /// </summary>
    public class DotNetZip
    {
        /// <summary>
        /// Creates a zip file with the specified settings.
        /// </summary>
        /// <param name="filesToZip">The files to zip.</param>
        /// <param name="zipName">The path to the zipped results.</param>
        /// <param name="level">The level of compression.</param>
        /// <param name="overwrite">Whether to overwrite the zip file if already existing.</param>
        /// <returns><see langword="true"/> if built successfully; otherwise, <see langword="false"/>.</returns>
        public static bool Create(string[] filesToZip, string zipName, CompressionLevel level = CompressionLevel.Optimal, bool overwrite = true)
        {
            var success = false;
            try
            {
                var archiveMode = ZipArchiveMode.Create;
                // An existing file with overwrite set is deleted first. An existing file without
                // overwrite makes Create mode throw, and the method returns false.
                if (System.IO.File.Exists(zipName) & overwrite)
                {
                    System.IO.File.Delete(zipName);
                }

                using (var zipToCreate = ZipFile.Open(zipName, archiveMode))
                {
                    foreach (var fileToZip in filesToZip)
                    {
                        // Entries are named by file name only, so two inputs with the same name
                        // from different folders both end up as entries with that name.
                        zipToCreate.CreateEntryFromFile(fileToZip, System.IO.Path.GetFileName(fileToZip), level);
                    }
                }
                LogUtil.getLogger().DebugLvl("DotNetZip:CreateZip", 5, "Created zip using DotNetZip");
                success = true;
            }
            catch (Exception e)
            {
                // Every failure, including a null file list, is logged and reported as false
                // rather than thrown.
                LogUtil.getLogger().DebugLvl("DotNetZip:CreateZip", 1, "Failed to create zip file {0} . Reason: {1} : Files{2}", zipName, e.Message, string.Join(",", filesToZip));
                LogUtil.getLogger().logException("DotNetZip:CreateZip", e);
            }

            return success;
        }

        /// <summary>
        /// Reads the contents of a file from a ZIP archive.
        /// </summary>
        /// <param name="fileToRead">The file to read.</param>
        /// <param name="zipName">The ZIP file on disk from which to read.</param>
        /// <returns>The contents of the file; otherwise, an empty string.</returns>
        public static string Read(string fileToRead, string zipName)
        {
            string fileContents = string.Empty;
            try
            {
                using (var zipToOpen = ZipFile.OpenRead(zipName))
                {
                    ZipArchiveEntry readmeEntry = zipToOpen.GetEntry(fileToRead);
                    if (readmeEntry != null)
                    {
                        using (System.IO.Stream stream = readmeEntry.Open())
                        {
                            using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                            {
                                fileContents = reader.ReadToEnd();
                            }
                        }
                    }
                    // This is logged even when the entry was not found.
                    LogUtil.getLogger().DebugLvl("DotNetZip:Read", 5, "Read zip using DotNetZip");
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().DebugLvl("DotNetZip:Read", 1, "Failed to read file {0} from zip {1} . Reason: {2}", fileToRead, zipName, e.Message);
                LogUtil.getLogger().logException("DotNetZip:Read", e);
                throw;
            }

            return fileContents;
        }

        /// <summary>
        /// Gets files from a zip file
        /// </summary>
        /// <param name="zipFileName">zipfile name</param>
        /// <returns>Dtring list of files</returns>
        public static List<string> GetFilesList(string zipFileName)
        {
            var zipEntryList = new List<string>();
            try
            {
                using (var zipToOpen = ZipFile.OpenRead(zipFileName))
                {
                    foreach (var zipEntry in zipToOpen.Entries)
                    {
                        zipEntryList.Add(zipEntry.Name);
                    }
                }
                LogUtil.getLogger().DebugLvl("DotNetZip:GetFilesList", 5, "GetFilesList in zip using DotNetZip");
            }
            catch (Exception e)
            {
                LogUtil.getLogger().DebugLvl("DotNetZip:GetFilesList", 1, "Failed to Get Files list from zip {0} . Reason: {1}", zipFileName, e.Message);
                LogUtil.getLogger().logException("DotNetZip:GetFilesList", e);
            }
            return zipEntryList;
        }

        /// <summary>
        /// Checks whether a file is present in a ZIP archive.
        /// </summary>
        /// <param name="zipFileName">ZIP file name to check for the file</param>
        /// <param name="fileToCheck">File name that need to check in zip</param>
        /// <returns><c>true</c> if the specified file to check is file is present; Otherwise <c>false</c>.</returns>
        public static bool IsFilePresent(string zipFileName, string fileToCheck)
        {
            var isFilePresent = false;
            try
            {
                using (var zipToOpen = ZipFile.OpenRead(zipFileName))
                {
                    // The name match ignores case and leaves out the folder part, so "A.txt"
                    // matches "docs/a.txt".
                    isFilePresent = zipToOpen.Entries.Any(entry => string.Equals(fileToCheck, entry.Name, StringComparison.OrdinalIgnoreCase));
                }
            }
            catch (Exception exception)
            {
                LogUtil.getLogger().DebugLvl("DotNetZip:IsFilePresent", 1, "Failed to check file [" + fileToCheck + "] in zip [" + zipFileName + "] . Reason: " + exception.Message);
                LogUtil.getLogger().logException("DotNetZip:IsFilePresent", exception);
            }
            LogUtil.getLogger().DebugLvl("DotNetZip:IsFilePresent", 5, string.Format("Is File [{0}] present in zip [{1}]: [{2}]", fileToCheck, zipFileName, isFilePresent));
            return isFilePresent;
        }

        /// <summary>
        /// Extract Zip folder
        /// </summary>
        /// <param name="sourcePath">Source ZIP File path</param>
        /// <param name="extractedFolderPath">Extracted folder path</param>
        /// <returns></returns>
        public static bool ExtractZip(string sourcePath, ref string extractedFolderPath)
        {
            bool success = false;
            try
            {
                LogUtil.getLogger().DebugLvl("DotNetZip:ExtractZip", 5, "ExtractZip in zip using DotNetZip: [{0}]", sourcePath);
                if (string.IsNullOrEmpty(extractedFolderPath))
                {
                    extractedFolderPath = System.IO.Path.Combine(CVFile.GetParentDirectory(sourcePath, true), System.IO.Path.GetFileNameWithoutExtension(sourcePath));
                }

                // ExtractToDirectory throws if any extracted file already exists, so extracting
                // twice to the same folder fails.
                ZipFile.ExtractToDirectory(sourcePath, extractedFolderPath);
                IEnumerable<string> fileList = null;
                // Success also requires the folder to contain at least one file, so an archive
                // with no files reports false.
                success = CVDirectory.Exists(extractedFolderPath) && (fileList = CVDirectory.GetAllFiles(extractedFolderPath, true)) != null && fileList.Count() > 0;
            }
            catch (Exception e)
            {
                LogUtil.getLogger().DebugLvl("DotNetZip:ExtractZip", 1, "Failed to extract from zip {0} . Reason: {1}", sourcePath, e.Message);
                LogUtil.getLogger().logException("DotNetZip:ExtractZip", e);
                success = false;
            }
            return success;
        }
    }
}
