/*
 * Holds a valid count plus aged counts before and after processing.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.Retention
{
    public struct MbxValidAndAgedCnt
    {
        public long validCount;
        public long agedCountBefore;
        public long agedCountAfter;
    }
}
