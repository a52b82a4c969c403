/*
 * Wraps one static MemoryCache whose entries every caller shares, storing each value in a private
 * Entry together with its optional remove callback. The public overloads only choose a region name
 * and forward to three private helpers. The region is the default empty string, an enum member's
 * name or a custom string. The helpers build the composite (region, key) cache key. Adding under
 * an existing key replaces the earlier entry without notifying its callback.
 */
using System;
using Microsoft.Extensions.Caching.Memory;

namespace DM2WebLib.DM2Cache
{
    /// <summary>
    /// Process-wide in-memory cache keyed by (entity, key). It hands back the same instances it was
    /// given and never stores null. The one-argument forms and a null custom entity share one default
    /// region. Expiry is in seconds. A remove callback runs synchronously on Remove, and on the cache's
    /// own thread when the entry expires.
    /// </summary>
    public class CacheImpl
    {
        /// <summary>
        /// ToString turns each member's name into the region string. A custom entity string equal
        /// to a name, such as "TIMED", therefore shares that region.
        /// </summary>
        public enum CacheEntity
        {
            DM2BasicInfo,
            VirtualServers,
            ANALYSISPLANINFO,
            PUBLIC_SHARING_USERID,
            SEARCHRESULTSTREAMREADER,
            TIMED,
            LOGINUSER,
            CIServers,
            CACHEENTITY_LANG
        }

        /// <summary>
        /// This applies when an add gives no expiry or a non-positive one, so 0 or -5 both become
        /// one hour from insertion.
        /// </summary>
        private const int DEFAULT_EXPIRY_SECONDS = 3600;
        private const string DEFAULT_REGION = "";
        private static readonly MemoryCache s_cache = new MemoryCache(new MemoryCacheOptions());
        /// <summary>
        /// Serializes removals so that two concurrent Remove calls on one key cannot both find the
        /// entry and fire its callback twice.
        /// </summary>
        private static readonly object s_removeLock = new object();

        /// <summary>
        /// The cache stores this wrapper rather than the caller's object, so the value and callback
        /// travel together to the eviction handler and to Remove.
        /// </summary>
        private class Entry
        {
            public object Value;
            public CvCacheCallbackWrapper.CvCacheRemoveCallback Callback;
        }

        public static object Get(string key)
        {
            return GetFromRegion(DEFAULT_REGION, key);
        }

        public static object Get(string key, CacheEntity entity)
        {
            return GetFromRegion(entity.ToString(), key);
        }

        public static object Get(string key, string customEntity)
        {
            return GetFromRegion(customEntity ?? DEFAULT_REGION, key);
        }

        public static void Add(string key, object value)
        {
            AddToRegion(DEFAULT_REGION, key, value, DEFAULT_EXPIRY_SECONDS, null);
        }

        public static void Add(string key, object value, CacheEntity entity)
        {
            AddToRegion(entity.ToString(), key, value, DEFAULT_EXPIRY_SECONDS, null);
        }

        /// <summary>
        /// Only this overload attaches a callback, which later fires on Remove or on expiry.
        /// </summary>
        public static void AddToCustomEntity(string key, object value, string customEntity, int expiryInSeconds, int slidingExpiryInSeconds, CvCacheCallbackWrapper.CvCacheRemoveCallback callback)
        {
            AddToRegion(customEntity ?? DEFAULT_REGION, key, value, expiryInSeconds, callback);
        }

        public static void AddToCustomEntityWithExpiry(string key, object value, string customEntity, int expiryInSeconds, int slidingExpiryInSeconds)
        {
            AddToRegion(customEntity ?? DEFAULT_REGION, key, value, expiryInSeconds, null);
        }

        public static void Remove(string key)
        {
            RemoveFromRegion(DEFAULT_REGION, key);
        }

        public static void Remove(string key, CacheEntity entity)
        {
            RemoveFromRegion(entity.ToString(), key);
        }

        private static object GetFromRegion(string region, string key)
        {
            if (key == null)
            {
                return null;
            }
            Entry entry;
            // The tuple key compares by value, so ("TIMED", "a") and ("", "a") are distinct
            // entries.
            return s_cache.TryGetValue((region, key), out entry) ? entry.Value : null;
        }

        private static void AddToRegion(string region, string key, object value, int expiryInSeconds, CvCacheCallbackWrapper.CvCacheRemoveCallback callback)
        {
            if (key == null || value == null)
            {
                return;
            }
            // The eviction lambda captures this Entry, so an expiry report passes the value that
            // was added here.
            Entry entry = new Entry { Value = value, Callback = callback };
            MemoryCacheEntryOptions options = new MemoryCacheEntryOptions();
            options.AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(expiryInSeconds > 0 ? expiryInSeconds : DEFAULT_EXPIRY_SECONDS);
            if (callback != null)
            {
                // Explicit removals call the callback themselves (synchronously); here only the
                // cache's own evictions are reported.
                options.RegisterPostEvictionCallback((k, v, reason, state) =>
                {
                    // Filtering on Expired keeps Remove's own eviction (reason Removed) and
                    // overwrites (Replaced) from reaching the callback through this path.
                    if (reason == EvictionReason.Expired)
                    {
                        Invoke(entry, key, CvCacheCallbackWrapper.CvCacheRemovedReason.Expired);
                    }
                });
            }
            s_cache.Set((region, key), entry, options);
        }

        private static void RemoveFromRegion(string region, string key)
        {
            if (key == null)
            {
                return;
            }
            Entry entry;
            lock (s_removeLock)
            {
                // Reading before removing gives Remove the value to pass to the callback. A
                // missing key returns without any call.
                if (!s_cache.TryGetValue((region, key), out entry))
                {
                    return;
                }
                s_cache.Remove((region, key));
            }
            // The callback runs after the lock is released, on the caller's thread, so a slow or
            // re-entrant callback does not block other removals.
            if (entry.Callback != null)
            {
                Invoke(entry, key, CvCacheCallbackWrapper.CvCacheRemovedReason.Removed);
            }
        }

        private static void Invoke(Entry entry, string key, CvCacheCallbackWrapper.CvCacheRemovedReason reason)
        {
            // An exception from a callback is logged and swallowed, so neither Remove nor the
            // cache's eviction work is interrupted.
            try
            {
                entry.Callback(key, entry.Value, reason);
            }
            catch (Exception e)
            {
                Utils.LogUtil.getLogger().logException("CacheImpl:RemoveCallback", e);
            }
        }
    }
}
