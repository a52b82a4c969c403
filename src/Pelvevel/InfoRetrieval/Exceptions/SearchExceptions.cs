using System;

namespace Pelvevel.InfoRetrieval.Exceptions
{
    /// <summary>
    /// An index server could not be reached or failed; names the servers that failed.
    /// </summary>
    public class SearchServerException : Exception
    {
        private readonly string[] failedSolrHostnames;

        public SearchServerException(string message, string[] failedHostnames = null)
            : base(message)
        {
            failedSolrHostnames = failedHostnames ?? new string[0];
        }

        public string[] GetFailedSolrHostnames()
        {
            return failedSolrHostnames;
        }
    }

    /// <summary>
    /// An index server did not answer in time.
    /// </summary>
    public class SearchServerTimeoutException : SearchServerException
    {
        public SearchServerTimeoutException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The connection to the index servers could not be set up.
    /// </summary>
    public class SolrServerInitializationFailedException : SearchServerException
    {
        public SolrServerInitializationFailedException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The search found nothing to work on.
    /// </summary>
    public class NoResultsException : Exception
    {
    }

    /// <summary>
    /// The request's security filter names no client the search may look at.
    /// </summary>
    public class NoAssociatedClientsException : Exception
    {
    }
}
