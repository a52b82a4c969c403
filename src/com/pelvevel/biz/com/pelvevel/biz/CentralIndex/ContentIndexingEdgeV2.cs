namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    /// <summary>
    /// Content indexing that writes the data-source field names (CIStatus, DB_PRV_* fields).
    /// </summary>
    public class ContentIndexingEdgeV2 : ContentIndexingEdge
    {
    }
}
