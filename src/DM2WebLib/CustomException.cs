using System;

namespace DM2WebLib
{
    /// <summary>
    /// An error with the int code the operation reports.
    /// </summary>
    public class CustomException : Exception
    {
        public CustomException(int code, string message) : base(message)
        {
            ErrorCode = code;
        }

        public int ErrorCode { get; }
    }
}
