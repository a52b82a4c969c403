namespace com.pelvevel.biz.search
{
    /// <summary>
    /// This enum cointans the type of operation exptected to be performed on an entity .
    /// </summary>
    public enum CollectOperation
    {
        /// <summary>
        /// Operation a collect request performs.
        /// </summary>
        None,
        FetchGUID,
        UpdatePath,
        ReplaceItems,
        DeleteItems,
        UpdateUnderNew,
        InsertNewItems,
        UpdateMetadata,
        InsertExtents,
        UpdateSpecificVersion
    }
}
