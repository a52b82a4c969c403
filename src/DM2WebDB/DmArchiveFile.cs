/*
 * Looks up archive file information for a backup job on a CommCell. It first checks a timed cache
 * and otherwise fetches the information as XML over HTTP and caches it. Empty results are returned
 * but never cached, so they are fetched again on every call.
 */
using DM2WebDB;
using DM2WebLib.DM2Cache;

using com.pelvevel.biz.legacy;
using CVCoreHttpClient;

namespace DM2WebDB
{
    public class dmArchiveFile
    {
        private static string GET_VALID_ARCH_INFO_FOR_JOB = "IndexingGateway/GetValidArchInfoForJob?jobId={0}&commcellId={1}";

        public static AppMsg.NameValueMaps GetValidArchInfoForJob(long jobId, uint commcellId)
        {
            AppMsg.NameValueMaps lstArchFileInfoByJob = null;
            // The key is built from both IDs, for example jobId 42 and commcellId 7 give
            // "GetArchChunkByJob_42_7".
            string cacheKey = string.Format("GetArchChunkByJob_{0}_{1}", jobId, commcellId);
            var cacheObj = CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.TIMED);
            // A cached entry only counts as a hit when it holds at least one name/value pair.
            if (cacheObj != null && (cacheObj as AppMsg.NameValueMaps)?.nameValues?.Count > 0)
            {
                lstArchFileInfoByJob = (AppMsg.NameValueMaps)cacheObj;
            }
            else
            {
                var resultStr = CvHttpClient.Get(string.Format(GET_VALID_ARCH_INFO_FOR_JOB, jobId, commcellId), true);
                // An empty response leaves the result null, so callers must handle null.
                if (!string.IsNullOrEmpty(resultStr))
                {
                    lstArchFileInfoByJob = XmlManagedMsg.XMLDecoder.ReadXml(resultStr, lstArchFileInfoByJob);
                    // Only non-empty results are logged at finer levels (one line per archive file
                    // and offset) and added to the timed cache.
                    if (lstArchFileInfoByJob?.nameValues?.Count > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl("dmArchive::GetValidArchInfoForJob", 4, "Adding to cache: {0}", resultStr);
                        lstArchFileInfoByJob.nameValues.ForEach(nv => GlobalInitializer.getLogger().DebugLvl("dmArchive::GetValidArchInfoForJob", 5, $"ArchFile: {nv.name} Offset:{nv.value}"));
                        CacheImpl.Add(cacheKey, lstArchFileInfoByJob, CacheImpl.CacheEntity.TIMED);
                    }
                }
            }
            return lstArchFileInfoByJob;

        }
    }
}
