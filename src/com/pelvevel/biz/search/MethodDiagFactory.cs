/*
 * Builds the per-subclient lock object that callers dispose to release the lock.
 */
namespace com.pelvevel.biz.search
{
    public static class MethodDiagFactory
    {
        public static MethodDiag CreateMethodDiag(string taskName, EdgeOperationType operationType, int subclientId,
            object request, object response, string lockPrefix, int timeoutMs)
        {
            // It always returns the logging variant, never the no-log one.
            return new MethodDiag(taskName, operationType, subclientId, request, response, lockPrefix, timeoutMs);
        }
    }
}
