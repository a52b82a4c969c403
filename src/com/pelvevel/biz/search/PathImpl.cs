using System;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Splits and joins item paths on the subclient's own delimiter ("\" or "/"), independent of
    /// the path rules of the host system.
    /// </summary>
    public class PathImpl
    {
        private const string DEFAULT_SEPARATOR = "\\";
        private readonly char separatorChar;

        public PathImpl(string delimiter)
        {
            PathSeparator = string.IsNullOrEmpty(delimiter) ? DEFAULT_SEPARATOR : delimiter.Substring(0, 1);
            separatorChar = PathSeparator[0];
        }

        public string PathSeparator { get; private set; }

        /// <summary>
        /// "C:\a\b.txt" gives "C:\a" and "C:" gives "". Trailing separators are ignored; null stays
        /// null.
        /// </summary>
        public string GetDirectoryName(string path)
        {
            if (path == null)
            {
                return null;
            }
            string trimmed = path.TrimEnd(separatorChar);
            int index = trimmed.LastIndexOf(separatorChar);
            return index < 0 ? string.Empty : trimmed.Substring(0, index);
        }

        /// <summary>
        /// The part after the last separator: "C:\a\b.txt" gives "b.txt". Null stays null.
        /// </summary>
        public string GetFileName(string path)
        {
            if (path == null)
            {
                return null;
            }
            string trimmed = path.TrimEnd(separatorChar);
            int index = trimmed.LastIndexOf(separatorChar);
            return index < 0 ? trimmed : trimmed.Substring(index + 1);
        }

        /// <summary>
        /// Joins the two parts with exactly one separator; an empty part gives the other one.
        /// </summary>
        public string CombinePath(string folder, string name)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return name;
            }
            if (string.IsNullOrEmpty(name))
            {
                return folder;
            }
            return folder.TrimEnd(separatorChar) + PathSeparator + name.TrimStart(separatorChar);
        }
    }
}
