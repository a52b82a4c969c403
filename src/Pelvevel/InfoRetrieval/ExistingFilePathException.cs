using System;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// An item with the same path but another data type is already in the index.
    /// </summary>
    public class ExistingFilePathException : Exception
    {
        public ExistingFilePathException(string message)
            : base(message)
        {
        }
    }
}
