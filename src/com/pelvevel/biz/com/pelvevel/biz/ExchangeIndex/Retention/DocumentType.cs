/*
 * Document kinds for retention: all, email, folder or mailbox.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.Retention
{
    public enum DocumentType
    {
        ALL = 0,
        EMAIL = 2,
        FOLDER = 4,
        MAILBOX = 5
    }
}
