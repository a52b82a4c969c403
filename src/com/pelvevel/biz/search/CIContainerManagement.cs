/*
 * Builds a one-entry CIServers request that names the mailbox, then passes it with the subclient
 * ID to SearchImpl.GetIndexServer and returns the server list that lookup gives.
 */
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
            CIServers entities = new CIServers
            {
                listOfCIServer = new List<CIServer>
                {
                    new CIServer
                    {
                        // The mailbox is sent as a USER entity keyed by its GUID, and it is the
                        // only entity in the list.
                        entityType = CvEntitiesMsg.EntityType.USER,
                        entityGUID = mailboxGuid
                    }
                }
            };
            return SearchImpl.GetIndexServer(apid, entities);
        }
    }
}
