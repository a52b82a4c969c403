namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Each operation is of the following type
    /// </summary>
    public enum EdgeOperationType
    {
        /// <summary>
        /// Type of each operation.
        /// </summary>
        CreateGUID,
        Backup,
        Update,
        Delete,
        PruneDeleted,
        EraseDeleted,
        Undelete,
        RetentionRules,
        UpdateMetadata,
        DeleteProperties,
        InsertExtent,
        IndexContent,
        Transaction
    }

}
