/*
 * Turns the JSON text of a content analysis reply into a PreviewResponse. processResponse passes
 * the text to parseJSONResponseNew, which fills ref outputs with the search-text and preview
 * paths, a "lat,long" location, an error number and a list of name/value custom properties, and
 * returns whether the reply counts as successful. Each attribute value is read from its "set"
 * member by getJsonSetValue, or by getJsonSetDateValue for entity_dt_date. processResponse then
 * keeps each path only when the matching operation bit was requested. GetValueFromJson and
 * GetOperationTypeFromJson read a different layout, keyed by opType and dataList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using AppMsg;
using DM2ContentIndexingMsg;
using DM2WebLib;

using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// The only state is the logger. Each processResponse call works on fresh locals, so results
    /// never carry over from one reply to the next.
    /// </summary>
    public class ProcessDoAnalysisResponse
    {
        private global::DM2WebLib.EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();

        private const string RESPONSES = "responses";
        private const string OPTYPE = "opType";
        private const string SEARCHTEXT = "SEARCHTEXT";
        private const string PREVIEW = "PREVIEW";
        private const string DATALIST = "dataList";
        private const string OPTTYPEDATA = "optTypedata";
        private const string ATTRKEY = "attrKey";
        private const string FILEPATH = "FilePath";
        private const string SEARCHFILEPATH = "SearchTextFilePath";
        private const string PREVIEWFILEPATH = "PreviewFilePath";
        private const string ATTRVALUE = "attrValue";
        private const string SUCCESS = "SUCCESS";
        private const string STATUS = "status";
        private const string GEO_LAT = "geo:lat";
        private const string GEO_LONG = "geo:long";
        private const string ERRNO = "errno";
        private const string RER = "RER";
        private const string NER = "SP_NER";
        private const string RERRESULTS = "RERResults";
        private const string NERRESULTS = "SP_NERResults";
        private const string ERRORCODE = "ErrorCode";
        private const string ERRORMESSAGE = "ErrorMessage";
        private const string ENTITY_DT_DATE = "entity_dt_date";
        private const string ENTITYPREFIX = "entity_";
        private const string CONTENTID = "contentid";
        /// <summary>
        /// This is the string form of the 10000 that the ERRORCODE case compares as a number. The
        /// post-switch success check compares text against it, so the two must stay equal.
        /// </summary>
        private const string SUCCESSERRORCODE = "10000";
        
        /// <summary>
        /// Reads the string at "opType". If the key is missing or cannot be read, the exception is
        /// logged and an empty string is returned instead of null.
        /// </summary>
        private string GetOperationTypeFromJson(JObject item)
        {
            string methodName = "SearchUtils:GetOperationTypeFromJson";
            string opType = "";
            try
            {
                opType = item.GetValue(OPTYPE).Value<string>();
            }
            catch (Exception ex)
            {
                logger.logException(methodName, ex);
                opType = "";
            }

            return opType;
        }

        /// <summary>
        /// Returns the attrValue of the first optTypedata entry whose attrKey equals attrName, but
        /// only when the item's opType matches operationType. The comparison is case-sensitive. It
        /// returns null when the type differs, no entry matches or an exception is logged. A
        /// matching entry with a blank value is returned as is and also logged.
        /// </summary>
        private string GetValueFromJson(JObject item, string attrName, string operationType)
        {
            string methodName = "SearchUtils:GetValueFromJson";
            string attrval = null;
            try
            {
                if (String.Compare(GetOperationTypeFromJson(item), operationType) == 0)
                {
                    var dataList = item.GetValue(DATALIST);
                    if (dataList != null)
                    {
                        JArray jArray = (JArray)dataList.Value<JToken>(OPTTYPEDATA);

                        if (jArray != null)
                        {
                            foreach (JToken arefsrinfo in jArray)
                            {
                                JObject item2 = (JObject)arefsrinfo;
                                if (String.Compare(item2.GetValue(ATTRKEY).ToString(), attrName) == 0)
                                {
                                    attrval = item2.GetValue(ATTRVALUE).ToString();
                                    if (!string.IsNullOrWhiteSpace(attrval))
                                        break;

                                    logger.DebugLvl(methodName, 1, "Empty value for input [{0}]", attrName);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logException(methodName, ex);
            }

            return attrval;
        }
        
        /// <summary>
        /// Prefixes a property key, so "dt_date" becomes "entity_dt_date", the key that
        /// parseJSONResponseNew routes to date parsing.
        /// </summary>
        private string getEntityNameForProperty(string propKey)
        {
            return ENTITYPREFIX + propKey;

        }

        /// <summary>
        /// Takes the "set" member of an attribute object and turns it into strings:
        /// {"set":["a","b"]} gives ["a","b"], and a single value such as {"set":5} gives ["5"]. A
        /// missing "set" throws, which callers pass up to the parse-wide catch.
        /// </summary>
        private List<string> getJsonSetValue(JObject jObject)
        {
            List<string> sArray = new List<string>();
            dynamic dynObject = jObject;
            var jtoken = dynObject.set;
            if (jtoken.Type == JTokenType.Array)
            {
                foreach(var s in jtoken)
                {
                    sArray.Add(Convert.ToString(s));
                }
            }
            else
            {
                sArray.Add(Convert.ToString(jtoken));
            }

            return sArray;

        }

        /// <summary>
        /// A single "set" value is read as an array of one date.
        /// </summary>
        private List<string> getJsonSetDateValue(JObject jObject)
        {
            string methodName = "ProcessDoAnalysisResponse:getJsonSetDateValue";
            List<string> sArray = new List<string>();
            dynamic dynObject = jObject;
            var jtoken = dynObject.set;
            // Wrapping the single value lets one loop handle both shapes.
            if (jtoken.Type != JTokenType.Array)
            {
                jtoken = new JArray(jtoken);
            }
            if (jtoken.Type == JTokenType.Array)
            {
                foreach (var s in jtoken)
                {
                    try
                    {
                        // The explicit conversion accepts date tokens and parseable date strings.
                        // A value that fails is logged and skipped while the other elements are
                        // kept, so the list may end up shorter than the "set", or empty.
                        DateTime date = (DateTime)s;
                        // A local time (a value with an offset) is converted to UTC before the Z is
                        // written.
                        if (date.Kind == DateTimeKind.Local) date = date.ToUniversalTime();
                        // Utc and Unspecified values are written unchanged with a Z appended. Only
                        // Local values are shifted first.
                        string strDt = date.ToString("yyyy-MM-ddTHH:mm:ssZ");
                        if(strDt != null) sArray.Add(strDt.Trim('\"'));
                    }
                    catch(Exception excp)
                    {
                        logger.DebugLvl(methodName, 1, "Exception" + excp.StackTrace.ToString() + ".");
                    }
                }
            }

            return sArray;

        }

        /// <summary>
        /// Walks an array of objects whose keys are attribute names and fills the ref outputs.
        /// Returns true only when a status of SUCCESS or an all-success ErrorCode list was seen, no
        /// ErrorCode list failed and the whole reply was parsed.
        /// </summary>
        private bool parseJSONResponseNew(string jsonStr, ref string searchTextPath, ref string previewPath, ref string geoLocation,
                                          ref NameValueMaps customPropList, ref int iErrNo)
        {
            // The expected input is an array of objects such as
            // [{"status":{"set":"SUCCESS"},"ErrorCode":{"set":["10000"]}}], where each key maps to
            // an object holding "set".
            string methodName = "SearchUtils:parseJSONResponseNew";
            bool bIsDoAnalysis = false;
            bool bErrorCodeFailed = false;
            string geoLat = null;
            string geoLon = null;
            JArray arfsoutput;

            try
            {
                // Input that is not a JSON array, such as a bare object, throws here and ends in
                // the catch with a false result.
                arfsoutput = JArray.Parse(jsonStr);
                if (arfsoutput != null)
                {
                    foreach (dynamic item in arfsoutput)
                    {
                        var items = item.Properties();

                        foreach (JProperty pair in items)
                        {
                            string key = pair.Name;
                            bool isCustemProp = true;
                            // contentid is never treated as a custom property.
                            if (key.CompareTo(CONTENTID) == 0) continue;

                            // Going through dynamic, a value that is not an object fails this
                            // conversion. That throws and aborts the rest of the parse, including
                            // the items that follow.
                            JObject jsetObj = item.GetValue(key);
                            List<string> values = null;

                            switch (key)
                            {
                                case GEO_LAT:
                                    isCustemProp = false;
                                    values = getJsonSetValue(jsetObj);
                                    // Only the first element counts; an empty "set" array gives
                                    // null.
                                    geoLat = values.FirstOrDefault();
                                    break;
                                case GEO_LONG:
                                    isCustemProp = false;
                                    values = getJsonSetValue(jsetObj);
                                    geoLon = values.FirstOrDefault();
                                    break;
                                case SEARCHFILEPATH:
                                    isCustemProp = false;
                                    values = getJsonSetValue(jsetObj);
                                    searchTextPath = values.FirstOrDefault();
                                    break;
                                case PREVIEWFILEPATH:
                                    isCustemProp = false;
                                    values = getJsonSetValue(jsetObj);
                                    previewPath = values.FirstOrDefault();
                                    break;
                                case ERRNO:
                                     values = getJsonSetValue(jsetObj);
                                    // Convert.ToInt32 of null gives 0, so an empty set stores 0,
                                    // while non-numeric text throws. ERRNO and ERRORCODE both
                                    // write iErrNo, so the key that comes later in the reply wins.
                                    iErrNo = Convert.ToInt32(values.FirstOrDefault());
                                    isCustemProp = false;
                                    break;
                                case STATUS:
                                    values = getJsonSetValue(jsetObj);
                                    // A status other than SUCCESS leaves the flag as it was. A
                                    // SUCCESS status cannot override an earlier failed ErrorCode
                                    // list. status is not excluded, so its values also become a
                                    // custom property.
                                    if (string.Compare(values.FirstOrDefault(), SUCCESS) == 0)
                                        bIsDoAnalysis = !bErrorCodeFailed;
                                    break;
                                case ERRORCODE:
                                    values = getJsonSetValue(jsetObj);
                                    foreach (string s in values)
                                    {
                                        // Only the first non-success code is kept, so
                                        // ["10000","20","30"] stores 20. A list that is all 10000
                                        // leaves iErrNo untouched.
                                        var errcode = Convert.ToInt32(s);
                                        if (errcode != 10000)
                                        {
                                            iErrNo = errcode;
                                            break;
                                        }
                                    }
                                    isCustemProp = false;
                                    break;
                                case ERRORMESSAGE:
                                    // The message is dropped without reading "set", so a malformed
                                    // ErrorMessage cannot abort the parse.
                                    isCustemProp = false;
                                    break;
                                case ENTITY_DT_DATE:
                                    // Dates come back as UTC strings and are stored as a custom
                                    // property like any other key.
                                    values = getJsonSetDateValue(jsetObj);
                                    break;
                                default:
                                    values = getJsonSetValue(jsetObj);
                                    break;
                            }

                           // Runs after the switch so it can reuse the parsed codes: success holds
                           // only if every value equals SUCCESSERRORCODE, e.g. ["10000","10000"]
                           // gives true and ["10000","20"] gives false. An empty list leaves it
                           // true unless an earlier list failed.
                           if (key.CompareTo(ERRORCODE) == 0)
                            {

                                // This overwrites any result set by an earlier "status" key in the
                                // same reply, but a failing code in an earlier item stays a
                                // failure.
                                bIsDoAnalysis = !bErrorCodeFailed;
                                if (values != null && values.Count > 0)
                                {
                                   foreach (string s in values)
                                    {
                                        if(s.CompareTo(SUCCESSERRORCODE) != 0)
                                        {
                                            bIsDoAnalysis = false;
                                            bErrorCodeFailed = true;
                                        }
                                    }
                                }
                            }
                            // Every key that no case excluded, including status, entity_dt_date
                            // and all unknown keys, is added in reply order. Duplicate keys across
                            // items produce separate entries. Empty lists are not added.
                            if (isCustemProp && values != null && values.Count > 0)
                            {
                                NameValueMap prop = new NameValueMap();
                                prop.name = key;
                                prop.values = new List<string>();
                                prop.values = values;
                                customPropList.nameValues.Add(prop);
                            }

                        }
                    }

                    // Both parts are required, so a lone latitude yields no location. For example,
                    // " 12.5" and "7.25 " give "12.5,7.25".
                    if (!string.IsNullOrWhiteSpace(geoLon) && !string.IsNullOrWhiteSpace(geoLat))
                    {
                        geoLocation = string.Format("{0},{1}", geoLat.Trim(), geoLon.Trim());
                    }
                }
                else
                {
                    logger.DebugLvl(methodName, 1, "Unable to convert input string to JArray.");
                }
            }
            catch (Exception ex)
            {
                // Outputs and custom properties filled before the failure keep their values, even
                // though the result is forced to false.
                logger.DebugLvl(methodName, 2, "Failed to process the DoAnalysis response.");
                logger.logException(methodName, ex);
                bIsDoAnalysis = false;
            }

            return bIsDoAnalysis;
        }

        /// <summary>
        /// extractionType is tested bit by bit, so a single call can request both the preview and
        /// the text path. Custom properties, location and error number are copied whatever bits are
        /// set.
        /// </summary>
        public PreviewResponse processResponse(string jsonStr, CEOperationType extractionType)
        {
            string methodName = "SearchUtils:processResponse";

            PreviewResponse response = null;
            NameValueMaps customPropList = new NameValueMaps();
            customPropList.nameValues = new List<NameValueMap>();
            string searchTextPath = null;
            string previewPath = null;
            string geoLocation = null;

            int errnum = 0;
            bool bIsProcessed = false;
            logger.DebugLvl(methodName, 10, "DoAnalysis response[{0}].", jsonStr);

            response = new PreviewResponse();
            // The ref outputs start as null and 0, and a failed parse leaves any that were not yet
            // reached at those values.
            bIsProcessed = parseJSONResponseNew(jsonStr, ref searchTextPath, ref previewPath, ref geoLocation,
                                               ref customPropList, ref errnum);

            // A path that was not requested stays unset on the response even when the reply
            // supplied it.
            if ((extractionType & CEOperationType.eCEOP_CONTENT_PREVIEW) == CEOperationType.eCEOP_CONTENT_PREVIEW)
            {
                if (!string.IsNullOrWhiteSpace(previewPath))
                {
                    logger.DebugLvl(methodName, 5, "Previewpath [{0}].", previewPath);
                    response.PreviewPath = previewPath;
                }
                else
                {
                    logger.DebugLvl(methodName, 1, "Failed while getting PreviewPath.");
                }
            }

            if ((extractionType & CEOperationType.eCEOP_TEXT_EXTRACTION) == CEOperationType.eCEOP_TEXT_EXTRACTION)
            {
                if (!string.IsNullOrWhiteSpace(searchTextPath))
                {
                    response.SearchTextPath = searchTextPath;
                    logger.DebugLvl(methodName, 5, "SearchTextPath [{0}].", searchTextPath);
                }
                else
                {
                    logger.DebugLvl(methodName, 1, "Failed while getting SearchTextPath.");
                }
            }

            response.CustomProperties = customPropList;
            response.GeoLocationTags = geoLocation;
            response.ErrNo = errnum;
            // Success comes only from the parse result, so a reply can carry paths and properties
            // yet still report false when an ErrorCode list failed or parsing stopped partway.
            response.Success = bIsProcessed;
            return response;
        }

    }
}
