/*
 * Resolves a subclient's cloud id from the details that dmClient.FetchSubclientDetails returns,
 * and throws CustomException 1002 when no details come back.
 */
namespace DM2WebDB
{
    public class dmFastServer
    {
        public int getCloudIdForSubClient(int subclientId)
        {
            // A new dmClient is created on every call.
            DM2ContentIndexingMsg.SubClientDetails subClientDetails = new dmClient().FetchSubclientDetails(subclientId);
            if (subClientDetails == null)
            {
                throw new DM2WebLib.CustomException(1002, string.Format("Failed to get client id for subclient {0}", subclientId));
            }
            return subClientDetails.cloudId;
        }

        public static bool IsExchangeIndexServerCloud(int cloudId, out DM2ContentIndexingMsg.SearchProviderSubType searchProvider)
        {
            throw new System.NotImplementedException();
        }
    }
}
