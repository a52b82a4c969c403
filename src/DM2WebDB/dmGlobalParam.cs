/*
 * Reads global parameters from the indexing gateway by name and caches each reply under the
 * ANALYSISPLANINFO entity. The cache cannot hold null, so a missing or blank reply is stored as a
 * placeholder string and turned back into null on read. As a result, a missing parameter is not
 * fetched again while its cache entry lasts. The properties and GetGlobalParamAsBoolean convert
 * the raw value into a bool or an int, each with its own default.
 */
using System;
using DM2WebLib;
using DM2Cache = DM2WebLib.DM2Cache;
using com.pelvevel.biz.legacy;

namespace DM2WebDB
{
    public class dmGlobalParam
    {
        private const string GET_GLOBALPARAM = "IndexingGateway/GetGlobalParam?paramName={0}";

        public static bool GenerateOriginalAttachmentDuringCI
        {
            get
            {
                bool retVal = false;
                object paramValue = new dmGlobalParam().GetGlobalParam("GenerateOriginalAttachmentDuringCI");
                if (paramValue != null)
                {                                                                                                                                                                                                                                   //Porting CA comments : shouldn't depend on cultreinfo
                    // Any value other than the text False, in any letter case, counts as true, so
                    // "0" or "no" give true; only a null value gives false.
                    retVal = (bool.FalseString.Equals(paramValue.ToString(), StringComparison.InvariantCultureIgnoreCase)) ? false : true;
                }
                return retVal;
            }
        }

        public int ImplicitSearchByDisplayNameForEmailFields
        {
            get
            {
                int retVal = 0;
                object paramValue = GetGlobalParam("ImplicitSearchByDisplayNameForEmailFields");
                if (paramValue != null)
                {
                    // A value that is not a number leaves retVal at 0, because TryParse writes 0
                    // when it fails.
                    int.TryParse(paramValue.ToString(), out retVal);
                }
                return retVal;
            }
        }

        public object GetGlobalParam(string paramName)
        {
            string key = string.Format("GET_GLOBAL_PARAM_{0}", paramName);
            string nullPlaceHolder = String.Format("CV0X12NULLCV0X12VALUECV0X12");
            object value = DM2Cache.CacheImpl.Get(key, DM2Cache.CacheImpl.CacheEntity.ANALYSISPLANINFO);
            if (value == null)
            {
                GlobalInitializer.getLogger().DebugLvl("dmGlobalParam::GetGlobalParam", 3, "Request to get global param [" + paramName + "]");

                string response = CVCoreHttpClient.CvHttpClient.Get((string.Format(GET_GLOBALPARAM, paramName)), true);
                // A reply made only of whitespace is treated like an empty one and becomes null.
                value = string.IsNullOrWhiteSpace(response) ? null : response;

                DM2Cache.CacheImpl.Add(key, value ?? nullPlaceHolder, DM2Cache.CacheImpl.CacheEntity.ANALYSISPLANINFO); //Note:Cache doesn't support storing null values
            }

            // Only a cache hit can carry the placeholder at this point, since a fresh miss already
            // holds null in value.
            if (value != null && value.ToString().Equals(nullPlaceHolder))
            {
                value = null;
            }

            return value;
        }

        public bool GetGlobalParamAsBoolean(string paramName, bool defaultValue)
        {
            bool retVal = defaultValue;
            // A null parameter hands null to TryParse, which fails, so defaultValue is returned.
            // bool.TryParse accepts only true or false text, so a value of "1" also falls back to
            // the default.
            if (!bool.TryParse(GetGlobalParam(paramName)?.ToString(), out retVal))
            {
                retVal = defaultValue;
            }
            return retVal;
        }
    }
}
