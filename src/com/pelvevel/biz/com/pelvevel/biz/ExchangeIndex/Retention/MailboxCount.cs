/*
 * Holds valid, aged and total mailbox item counts as longs.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.Retention
{
    public struct MailboxCount
    {
        public long validCount;
        public long agedCount;
        public long totalCount;
    }
}
