using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
    public class CIContainerManagement
    {
        /// <summary>
        /// The index servers (collections) that hold the given mailbox of a subclient.
        /// </summary>
        public static List<CIServer> getIndexServers(int apid, string mailboxGuid)
        {
            throw new NotImplementedException();
        }
    }
}
