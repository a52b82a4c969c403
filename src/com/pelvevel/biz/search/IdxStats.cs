using System;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Index statistics of one mailbox or site (mailboxGUID) of a subclient.
    /// </summary>
    public class IdxStats
    {
        public UInt64 subclientId;
        public string mailboxGUID;
        public long noOfItemsIndexed;
        public long noOfItemsContentIndexed;
        public long applicationSize;
    }
}
