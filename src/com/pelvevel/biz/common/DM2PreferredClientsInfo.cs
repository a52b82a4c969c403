/*
 * Carries a cloud id, a client id and a total shard count together.
 */
namespace com.pelvevel.biz.common
{
    public class DM2PreferredClientsInfo
    {
        public int CloudId { get; set; }
        public int ClientId { get; set; }
        public int TotalCvShardsCount { get; set; }
    }
}
