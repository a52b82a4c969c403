/*
 * Supports REST calls for collection creation and routing: one method adds a configSet or template
 * URL parameter chosen from a schema type, and two methods read JSON replies. The parsers copy a
 * reported error into the caller's ref errorCode and errorMsg and return whether the call
 * succeeded. Both return false at once if errorMsg is already set on entry, so an earlier error is
 * never overwritten. Malformed JSON makes JObject.Parse throw to the caller.
 */
using System;
using Newtonsoft.Json.Linq;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.sea
{
    public class SEAHttpUtils
    {
        /// <summary>
        /// Example: "vmindex" adds configSet=fsindexV2, while an unlisted type such as "custom1"
        /// adds template=custom1. A null or blank schemaType and "default" add nothing, and
        /// matching is case-sensitive, so "Default" is passed on as a template.
        /// NameValueCollection.Add appends, so a second call adds a second value under the same
        /// key.
        /// </summary>
        public static void AdditionalParamsForCollectionCreation(System.Collections.Specialized.NameValueCollection urlParams, string schemaType)
        {            
            if(!string.IsNullOrWhiteSpace(schemaType))
            {
                switch(schemaType)
                {
                    case "default":
                        break;
                    case "fsindex":
                        urlParams.Add("configSet", "fsindexV2");
                        break;
                    case "usermbx":
                        urlParams.Add("configSet", "usermbxV2");
                        break;
                    case "journalmbx":
                    case "contentstorembx":
                        urlParams.Add("configSet", "journalmbxV2");                                            
                        break;
                    case "vmindex":
                        urlParams.Add("configSet", "fsindexV2");
                        break;
                    case "vmindexversion":
                        urlParams.Add("configSet", "fsindexV2");
                        break;                    
                    case "azuread":
                        urlParams.Add("configSet", "azureadindexV2");
                        break;
                    case "dynamic365":
                        urlParams.Add("configSet", "dynamic365indexV2");
                        break;
                    case "onedriveindex":
                        urlParams.Add("configSet", "fsindexV2");
                        break;
                    case "sharepointindex":
                        urlParams.Add("configSet", "fsindexV2");
                        break;
                    case "idxlogs":
                        urlParams.Add("configSet", "idxlogsV2");
                        break;
                    case "file":
                        urlParams.Add("configSet", "fsindexV2");
                        break;
                    case "teams":
                        urlParams.Add("configSet", "fsindexV2");
                        break;
                    default:
                        urlParams.Add("template", schemaType);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns false for a blank reply or an errorMsg already set on entry; otherwise fails
        /// only when the error object is present and its code is above zero, so an error object
        /// with code 0 or a negative code still counts as success.
        /// </summary>
        public static bool ParseCollectionRestResp(string restResp, ref int errorCode, ref String errorMsg)
        {
            JObject joResp = string.IsNullOrWhiteSpace(restResp) ? null : JObject.Parse(restResp);
            int resultErrorCode = 0;

            if (joResp == null || !String.IsNullOrWhiteSpace(errorMsg))
                return false;

            if (!IsJTokenNullOrEmpty(joResp[SeaConstants.SchemaConsts.errorObj.ToString()]))
            {
                // The cast throws if the error object has no usable code, and the exception
                // reaches the caller.
                if ((resultErrorCode = (int)joResp[SeaConstants.SchemaConsts.errorObj.ToString()][SeaConstants.SchemaConsts.errorCode.ToString()]) > 0)
                {
                    // The caller's current errorCode is passed along with the reply's code, so the
                    // value written back depends on both.
                    errorCode = SeaErrorCodeUtil.GetErrorCode(resultErrorCode, errorCode);
                    errorMsg = (string)joResp[SeaConstants.SchemaConsts.errorObj.ToString()][SeaConstants.SchemaConsts.errorMessage.ToString()];
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Unlike ParseCollectionRestResp, a reply without an error code field returns false; when
        /// that field is present, errorCode and errorMsg are always overwritten, even for a code of
        /// 0, and the response field decides the result.
        /// </summary>
        public static bool ParseRoutingResp(string routingResp, ref int errorCode, ref String errorMsg)
        {
            bool retVal = false;
            JObject joResp = string.IsNullOrWhiteSpace(routingResp) ? null : JObject.Parse(routingResp);            
            if (joResp == null || !String.IsNullOrWhiteSpace(errorMsg))
                retVal = false;
            else if (!IsJTokenNullOrEmpty(joResp[SeaConstants.SEARESTRespConsts.errorCode.ToString()]))
            {                
                errorCode = SeaErrorCodeUtil.GetErrorCode((int)joResp[SeaConstants.SEARESTRespConsts.errorCode.ToString()], errorCode);                
                errorMsg = (string)joResp[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];
                // bool.TryParse ignores case, so "true" or a JSON true, which converts to "True",
                // gives true; a missing or unparsable value leaves false.
                bool.TryParse((string)joResp[SeaConstants.SEARESTRespConsts.response.ToString()], out retVal);                
            }
            return retVal;
        }
        /// <summary>
        /// Counts a missing token, JSON null, an empty array, an empty object or an empty string as
        /// empty; 0 and false are values, so a zero error code is not empty.
        /// </summary>
        static bool IsJTokenNullOrEmpty(JToken token)
        {
            return (token == null) ||
                   (token.Type == JTokenType.Array && !token.HasValues) ||
                   (token.Type == JTokenType.Object && !token.HasValues) ||
                   (token.Type == JTokenType.String && token.ToString() == String.Empty) ||
                   (token.Type == JTokenType.Null);
        }
    }
}
