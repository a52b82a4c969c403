using System;

namespace CvDotNetCoreStub
{
    /// <summary>
    /// String comparison modes, as the System.StringComparison values.
    /// </summary>
    public static class CvStringComparison
    {
        public const StringComparison InvariantCultureIgnoreCase = StringComparison.InvariantCultureIgnoreCase;
    }
}
