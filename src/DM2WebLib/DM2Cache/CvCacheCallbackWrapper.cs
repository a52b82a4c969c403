/*
 * Declares the remove-callback signature and the two reasons CacheImpl passes to it.
 */
namespace DM2WebLib.DM2Cache
{
    public class CvCacheCallbackWrapper
    {
        public enum CvCacheRemovedReason
        {
            Removed,
            Expired
        }

        public delegate void CvCacheRemoveCallback(object key, object value, CvCacheRemovedReason reason);
    }
}
