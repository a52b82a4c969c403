using System;
using System.IO;
using IdaMsg;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// A base folder (local or UNC) under which previews are stored. Preview paths kept in the
    /// index are either absolute or relative to this folder.
    /// </summary>
    public class CVPreviewPath
    {
        public string BasePreviewPath { get; private set; }

        public CVPreviewPath(string basePreviewPath)
        {
            BasePreviewPath = basePreviewPath;
        }

        /// <summary>
        /// Null when the stored location has no path.
        /// </summary>
        public static CVPreviewPath GetPreviewPathObject(FilePath filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath?.path))
            {
                return null;
            }
            return new CVPreviewPath(filePath.path);
        }

        public bool IsFileExists(string previewPath)
        {
            try
            {
                return File.Exists(GetFullPath(previewPath));
            }
            catch (Exception e)
            {
                ExchangeIndexLogger.Logger.logException("CVPreviewPath:IsFileExists", e);
                return false;
            }
        }

        /// <summary>
        /// True when the file is gone afterwards (also when it was already missing); false when
        /// the delete failed.
        /// </summary>
        public bool DeleteFile(string previewPath)
        {
            try
            {
                string fullPath = GetFullPath(previewPath);
                if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                }
                return !File.Exists(fullPath);
            }
            catch (Exception e)
            {
                ExchangeIndexLogger.Logger.logException("CVPreviewPath:DeleteFile", e);
                return false;
            }
        }

        private string GetFullPath(string previewPath)
        {
            return Path.IsPathRooted(previewPath) ? previewPath : Path.Combine(BasePreviewPath, previewPath);
        }
    }
}
