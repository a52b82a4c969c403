/*
 * Supplies an exception type that can carry an integer error code and an equality comparer that
 * groups CVPreviewPath objects by base path ignoring case, for use with hashed collections or
 * Distinct.
 */
using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.search
{
    public class ContentIndexingException : Exception
    {
        /// <summary>
        /// Stays 0 when a constructor without a code is used.
        /// </summary>
        public int errorCode;

        public ContentIndexingException() : base() { }
        public ContentIndexingException(string message) : base(message) { }
        public ContentIndexingException(string message, int code) : base(message) { errorCode = code; }
        public ContentIndexingException(string message, Exception inner, int code) : base(message, inner) { errorCode = code; }
    }

    /// <summary>
    /// Two preview paths are equal when their base paths match without regard to case, and then
    /// hash alike.
    /// </summary>
    public class PreviewPathComparer : IEqualityComparer<CVPreviewPath>
    {
        public bool Equals(CVPreviewPath x, CVPreviewPath y)
        {
            return string.Equals(x.BasePreviewPath, y.BasePreviewPath, StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(CVPreviewPath path)
        {
            // Hashes with the same case-insensitive rule as Equals, so paths that differ only in
            // case land in the same bucket.
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(path.BasePreviewPath);
        }
    }
}
