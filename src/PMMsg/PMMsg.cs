namespace PMMsg
{
    /// <summary>
    /// Index data type of an item (DATA_TYPE); a directory is a folder.
    /// </summary>
    public enum EntityType
    {
        DIRECTORY = 4
    }

    /// <summary>
    /// Content indexing status of an item (CI_STATUS).
    /// </summary>
    public enum CIStatus
    {
        NOT_INDEXED = 0,
        ITEM_INDEXED = 1
    }
}
