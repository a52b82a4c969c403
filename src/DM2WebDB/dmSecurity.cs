using System;
using System.Collections.Generic;
using System.IO;
using DM2ContentIndexingMsg;
using CvEntitiesMsg;
using DM2WebLib;
using DM2Cache = DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using System.Linq;
using com.pelvevel.biz.legacy;

namespace DM2WebDB
{
    /// <summary>
    /// Looks up the logged-in user, public sharing user, user groups and SMTP-to-GUID mappings,
    /// caching results by token, user or address.
    /// </summary>
    public class dmSecurity
    {
        private const String GET_LOGIN_USER_INFO = "WhoAmI";
        private const string GET_PUBLIC_SHARING_USERID = "dblayer/GetPublicSharingUserId";
        private const string GET_GROUP_IDS_OF_USER = "dblayer/GetGroupIdsOfUser?userId={0}";
        private const string GET_SMTP_GUIDMAPPING = "IndexingGateway/GetGuidsForSMTPs";
        
        private string appName;
        private CustomXMLSerializer serializer = new CustomXMLSerializer();

        public static int GetPublicSharingUserId()
        {
            string callingFunctionName = "dmSecurity:GetPublicSharingUserId";
            int retVal = 0;
            try
            {
                string cacheKey = string.Format("GET_PUBLIC_SHARING_USERID");
                object cacheObj = DM2Cache.CacheImpl.Get(cacheKey, DM2Cache.CacheImpl.CacheEntity.PUBLIC_SHARING_USERID);
                // Stays 0 if the reply is not an integer. The raw reply is still cached, and
                // because it fails the parse below, every call refetches it.
                if (cacheObj == null || !int.TryParse(cacheObj.ToString(), out retVal))
                {
                    String response = CVCoreHttpClient.CvHttpClient.Get(GET_PUBLIC_SHARING_USERID, false);
                    if (!string.IsNullOrEmpty(response))
                    {
                        int.TryParse(response, out retVal);
                        GlobalInitializer.getLogger().DebugLvl(callingFunctionName, 4, "Adding to cache: {0}", retVal);
                        // The raw string is cached, not the parsed int. The parse check above
                        // relies on that.
                        DM2Cache.CacheImpl.Add(cacheKey, response, DM2Cache.CacheImpl.CacheEntity.PUBLIC_SHARING_USERID);
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(callingFunctionName, e);
            }

            return retVal;
        }

        public static int GetCloudIdForArchFile(long aFileId)
        {
            return 0;

        }

        /// <summary>
        /// Get list of group ids associated with provided userId
        /// Group ids are applicable only for ProductionDB provider
        /// </summary>
        /// <param name="userId">User id who's group ids are required</param>
        /// <returns>List of group Ids</returns>
        public List<int> GetGroupIdsOfUser(int userId)
        {
            string callingFunctionName = "dmSecurity:GetGroupIdsOfUser";
            // Null is returned both on failure and for a user with no groups. An empty list is
            // never cached, so such users are refetched each time.
            List<int> retVal = null;
            try
            {
                string cacheKey = string.Format("GET_GROUP_IDS_OF_USER_{0}", userId);
                object cacheObj = DM2Cache.CacheImpl.Get(cacheKey, DM2Cache.CacheImpl.CacheEntity.PUBLIC_SHARING_USERID);
                if (cacheObj == null || (retVal = cacheObj as List<int>) == null)
                {
                    string response = CVCoreHttpClient.CvHttpClient.Get(string.Format(GET_GROUP_IDS_OF_USER, userId), false);
                    if (!string.IsNullOrEmpty(response))
                    {
                        GroupList groupList = new GroupList();
                        XmlManagedMsg.XMLDecoder.ReadXml(response, groupList);
                        if (groupList != null && groupList.groupIds != null && groupList.groupIds.Count > 0)
                        {
                            retVal = groupList.groupIds;
                            GlobalInitializer.getLogger().DebugLvl(callingFunctionName, 4, "Adding to cache for userId: {0}", userId);
                            DM2Cache.CacheImpl.Add(cacheKey, retVal, DM2Cache.CacheImpl.CacheEntity.PUBLIC_SHARING_USERID);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(callingFunctionName, e);
            }

            return retVal;
        }

        /// <summary>
        /// Gets the logged in user information by calling the whoami method.
        /// </summary>
        /// <returns></returns>
        public UserEntity GetLoggedInUserInfo()
        {   
            UserEntity entity = null;
            try
            {
                string authToken = CVCoreHttpClient.HttpConnect.GetCurrentToken();
                if(String.IsNullOrEmpty(authToken))
                {
                    // The cache key depends on the token, so the user cannot be resolved without
                    // one. This is rethrown to the caller.
                    throw new Exception("AuthToken or cookie2 not found in header, Cannot get logged in user info");
                }

                // One cache entry per auth token, so different sessions never share user data.
                string cacheKey = string.Format("GET_LOGIN_USER_INFO_{0}", authToken);
                object cacheObj = DM2Cache.CacheImpl.Get(cacheKey, DM2Cache.CacheImpl.CacheEntity.LOGINUSER);
                // A cached value that is not a UserEntity is treated as a miss.
                if (cacheObj == null || !(cacheObj is UserEntity)) //Check if required object found in cache else fetch it
                {
                    String response = CVCoreHttpClient.CvHttpClient.Post(GET_LOGIN_USER_INFO, string.Empty, false);
                    if (!string.IsNullOrEmpty(response))
                    {
                        using (TextReader reader = new StringReader(response))
                        {
                            ProcessingInstructionInfo processingInstructionInfos = serializer.Deserialize<ProcessingInstructionInfo>(reader);
                            if (processingInstructionInfos != null)
                            {
                                entity = processingInstructionInfos.user;
                            }
                        }
                        GlobalInitializer.getLogger().DebugLvl("dmSecurity:GetLoggedInUserInfo", 4, "Adding LoggedInUserInfo to cache");
                        // A null entity may be added here. The check above treats that as a miss,
                        // so it is fetched again next time.
                        DM2Cache.CacheImpl.Add(cacheKey, entity, DM2Cache.CacheImpl.CacheEntity.LOGINUSER);
                    }
                }
                else
                {
                    entity = cacheObj as  UserEntity;
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("dmSecurity:GetLoggedInUserInfo", e);
                // Unlike the other lookups, failures here propagate after logging.
                throw;
            }

            return entity;
        }


        public CvEventUsers fetchUserGuidsBySmtp(CvEventUsers usersToBeFetched)
        {
            string callingFunctionName = "dmSecurity:fetchUserGuidsBySmtp";
            CvEventUsers retVal = null;

            try
            {
                // Every address is posted in one request, and the reply lists one entry per
                // resolved user.
                string input = XmlManagedMsg.XMLEncoder.encode(usersToBeFetched);
                string response = CVCoreHttpClient.CvHttpClient.Post(GET_SMTP_GUIDMAPPING, input, true);
                if (!string.IsNullOrEmpty(response))
                {
                    retVal = new CvEventUsers();
                    XmlManagedMsg.XMLDecoder.ReadXml(response, retVal);
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(callingFunctionName, e);
            }

            return retVal;
        }

        /// <summary>
        /// Maps each SMTP address to its user GUIDs. Only addresses missing from the cache, or
        /// whose GUIDs lack a cached display name, are sent to the server.
        /// </summary>
        public Dictionary<string, List<string>> GetSmtpToGuidsMapping(List<string> inputSmtpValues)
        {
            // Key: SMTP Value , Val: List of corresponding GUIDs
            Dictionary<string, List<string>> retVal = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            List<string> guids = null;

            object cacheObj = null;
            string smtpCacheKey = null, guidCacheKey = null;
            bool getGuidInfoFrmServer = false;
            CvEventUser unResolvedUser = null;
            CvEventUsers usersToBeFetched = new CvEventUsers() { users = new List<CvEventUser>() };
            EvDebugDM2Wrapper logger = LogUtil.getLogger(appName);

            if (inputSmtpValues != null)
            {
                foreach (string smtp in inputSmtpValues)
                {
                    guids = null;
                    cacheObj = null; 
                    getGuidInfoFrmServer = true;
                    
                    //Create a key for cache
                    smtpCacheKey = string.Format("SMTP_TO_GUIDS_MAPPING_{0}", smtp).ToLower(); // Saving the keys in all lower case convention
                    cacheObj = DM2Cache.CacheImpl.Get(smtpCacheKey);
                    if (cacheObj != null)
                    {
                        guids = cacheObj as List<string>;
                    }

                    //If guids list is populated and not null it means we have found the guids in cache
                    if (guids != null)
                    {
                        // Cached GUIDs are kept in the result even when the address is also
                        // refetched below; the result holds a copy, so the cached list is not
                        // added to.
                        retVal[smtp] = new List<string>(guids);
                        //Now check if userguid-displayname mapping is available for all the guids found in cache
                        getGuidInfoFrmServer = false;
                        foreach (string guid in guids)
                        {
                            guidCacheKey = string.Format("USERGUID_TO_DISPLAY_NAME_MAPPING_{0}", guid);
                            if (DM2Cache.CacheImpl.Get(guidCacheKey) == null)
                            {
                                // One GUID without a display name is enough to refetch the whole
                                // address.
                                getGuidInfoFrmServer = true;
                            }
                        }
                    }

                    //Add all the SMTP addresses that were not found in cached to the list
                    // that need to be fetched from the server
                    if (getGuidInfoFrmServer)
                    {
                        unResolvedUser = new CvEventUser() { smtpAddress = smtp };
                        usersToBeFetched.users.Add(unResolvedUser);
                    }
                }


                //Fetch the users information from server
                if (usersToBeFetched.users.Count > 0)
                {
                    CvEventUsers fetchedUsers = fetchUserGuidsBySmtp(usersToBeFetched);
                    // Starts from the addresses sent to the server; those it omits are logged as
                    // unresolved.
                    List<string> infoNotAvailableBySMTP = usersToBeFetched.users.Select(u => u.smtpAddress).ToList();

                    if (fetchedUsers != null && fetchedUsers.users != null && fetchedUsers.users.Count > 0)
                    {
                        foreach (CvEventUser fetchedUser in fetchedUsers.users)
                        {
                            guidCacheKey = string.Format("USERGUID_TO_DISPLAY_NAME_MAPPING_{0}", fetchedUser.userGuid);
                            object cachedGuidValue = DM2Cache.CacheImpl.Get(guidCacheKey);

                            //Create a key for cache
                            smtpCacheKey = string.Format("SMTP_TO_GUIDS_MAPPING_{0}", fetchedUser.smtpAddress).ToLower(); // Saving the keys in all lower case convention
                            object cachedSmtpValue = DM2Cache.CacheImpl.Get(smtpCacheKey);

                            // This check runs after fetchedUser has already been used above, so it
                            // never prevents a null dereference.
                            if (fetchedUser != null)
                            {
                                infoNotAvailableBySMTP.Remove(fetchedUser.smtpAddress);

                                if (retVal.ContainsKey(fetchedUser.smtpAddress))
                                {
                                    // When the address was already served from cache, this is the
                                    // result's copy of the cached list; a GUID it holds is not
                                    // added twice.
                                    guids = retVal[fetchedUser.smtpAddress];
                                }
                                else
                                {
                                    guids = new List<string>();
                                    retVal[fetchedUser.smtpAddress] = guids;
                                }

                                if (!guids.Contains(fetchedUser.userGuid))
                                {
                                    guids.Add(fetchedUser.userGuid);
                                }
                            }

                            if (cachedSmtpValue == null)
                            {
                                // A list is stored only when no entry exists yet. Later GUIDs for
                                // the same address reach it only because the same list object is
                                // shared.
                                DM2Cache.CacheImpl.Add(smtpCacheKey, guids);
                            }

                            //Add DisplayName to cache only if it is not found in cache
                            if (cachedGuidValue == null)
                            {
                                DM2Cache.CacheImpl.Add(guidCacheKey, fetchedUser.displayName);
                            }


                            logger.DebugLvl("dmSecurity::GetSmtpToGuidsMapping", 5, "Found display name = [{0}] for user Guid = [{1}]", fetchedUser.displayName, fetchedUser.userGuid);
                            logger.DebugLvl("dmSecurity::GetSmtpToGuidsMapping" , 5 , "Found following GUIDs: [{0}] for SMTP = [{1}]" , DM2WebLib.Utils.StringUtil.JoinValues("," , guids) , fetchedUser.smtpAddress);

                        }

                        //If some smtp values couldn't be resolved then add them to list so that they won't be processed further later on
                        if (infoNotAvailableBySMTP.Count > 0)
                        {
                            logger.Error("dmSecurity::GetSmtpToGuidsMapping", "No details found for following SMTP addresses :[{0}]", string.Join(",", infoNotAvailableBySMTP.ToArray()));
                        }
                    }
                }
            }

            return retVal;
        }
    }
}
