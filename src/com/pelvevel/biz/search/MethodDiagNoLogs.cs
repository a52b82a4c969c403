namespace com.pelvevel.biz.search
{
    /// <summary>
    /// The same named lock as <see cref="MethodDiag"/>, without the log lines.
    /// </summary>
    public class MethodDiagNoLogs : MethodDiag
    {
        public MethodDiagNoLogs(string taskName, EdgeOperationType operationType, int subclientId, object request,
            object response, string lockPrefix, int timeoutMs)
            : base(taskName, operationType, subclientId, request, response, lockPrefix, timeoutMs, false)
        {
        }
    }
}
