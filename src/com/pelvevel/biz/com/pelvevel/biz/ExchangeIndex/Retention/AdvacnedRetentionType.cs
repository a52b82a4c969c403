/*
 * Kinds of advanced retention; each non-zero value occupies its own bit.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.Retention
{
    public enum AdvacnedRetentionType
    {
        NONE = 0,
        EXCHANGE_RETENTION_TAGS = 2,
        FOLDER_BASED_RETENTION = 4,
        AIP_RETENTION_TAGS = 8

    }
}
