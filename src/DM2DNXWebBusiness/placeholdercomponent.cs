/*
 * Adds a typed lookup for query parameters held as strings, returning a caller-given default when
 * the key is absent or the value cannot be converted.
 */
using System;
using System.Collections.Generic;
using com.pelvevel.biz.legacy;


namespace DM2DNXWebBusiness
{
    public class PlaceHolder
    {
        public PlaceHolder()
        {
        }
    }

    public static class QueryUtils
    {
        public static T Get<T>(this Dictionary<string, string> qparams, string paramName, T defaultvalue)
        {
            var outputObj = defaultvalue;

            try
            {
                if (qparams.ContainsKey(paramName))
                {
                    // For example, "42" with T int gives 42, while "abc" throws FormatException
                    // and the default is kept. A null dictionary also throws here and is caught,
                    // so the default is returned.
                    outputObj = (T)Convert.ChangeType(qparams[paramName], typeof(T));
                }
            }
            catch (Exception exp)
            {
                GlobalInitializer.getLogger().DebugLvl("QueryUtils:Get", 1, "Failed to convert query param {0} to type {1}: Reason:[{2}]", paramName, typeof(T), exp.Message);
            }

            return outputObj;
        }
    }


}
