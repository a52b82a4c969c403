/*
 * Declares EdgeAudit.Write, taking an edge operation type with untyped request and response
 * objects.
 */
namespace com.pelvevel.biz
{
    namespace com.pelvevel.biz.EdgeAudit
    {
        public class EdgeAudit
        {
            public void Write(search.EdgeOperationType opType, object edgeOperationRequest, object edgeOperationResponse)
            {
            }
        }
    }
}
