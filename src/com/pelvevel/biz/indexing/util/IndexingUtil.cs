/*
 * Looks up a cloud's index server language, first in the language cache and then, on a miss,
 * through a gateway HTTP call whose decoded reply is cached. An empty reply, or an exception
 * before decoding, yields LanguageNone.
 */
using System;
using System.Linq;
using CVCoreHttpClient;
using DM2WebLib.DM2Cache;
using XmlManagedMsg;
using AppMsg;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.indexing.util
{
    class IndexingUtil
    {
        private const string GET_CLOUD_LANGUAGE = "IndexingGateway/GetCloudLanguage?cloudId={0}";

        public static IndexServerLanguage GetCloudLanguageProp(int cloudID)
        {
            string methodname = "IndexingUtil:GetCloudLanguageProp";
            IndexServerLanguage cloudLang = IndexServerLanguage.LanguageNone;
            try
            {
                object cachedLanguage = null;
                // For cloud 7 the key is "GET_LANGUAGE_FOR_CLOUD_ID7", and the same key is used
                // for the later Add.
                string keyVal = string.Format("GET_LANGUAGE_FOR_CLOUD_ID{0}", cloudID);
                cachedLanguage = CacheImpl.Get(keyVal, CacheImpl.CacheEntity.CACHEENTITY_LANG);
                if (cachedLanguage != null && cachedLanguage is IndexServerLanguage)
                {

                    GlobalInitializer.getLogger().DebugLvl(methodname, 4
                        , string.Format("Retrieved from cache with key[{0}] and value [{1}] .", keyVal, cachedLanguage));
                    //found in the cache
                    return (IndexServerLanguage)cachedLanguage;
                }
                // A cached entry of some other type skips both the return above and this fetch, so
                // LanguageNone comes back.
                if (cachedLanguage == null)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodname, 4, "Request to get cloud language for cloud id: [{0}]", cloudID);

                    string response = CvHttpClient.Get(string.Format(GET_CLOUD_LANGUAGE,cloudID),true);

                    // Empty replies are not cached, so the next call asks the gateway again.
                    if (!string.IsNullOrEmpty(response))
                    {
                        cloudLang = XMLDecoder.ReadXml(response, cloudLang);

                        GlobalInitializer.getLogger().DebugLvl(methodname, DM2WebLib.DM2ErrorCode.MSG_LEVEL_DEBUG1, "Adding cloud language[{0}] for the cloudID [{1}] to cache: ", cloudLang.ToString(), cloudID);
                        CacheImpl.Add(keyVal, cloudLang, CacheImpl.CacheEntity.CACHEENTITY_LANG);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; the caller gets LanguageNone, or the decoded
                // value if only the cache add failed.
                GlobalInitializer.getLogger().logException(methodname, ex);
            }
            return cloudLang;
        }
    }
}
