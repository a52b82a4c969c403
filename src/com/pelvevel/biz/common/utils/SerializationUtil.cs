/*
 * Serializes any object to unindented XML text, returning null when given null or when encoding
 * throws, since exceptions are logged instead of raised.
 */
using DM2WebLib.Defines;
using DM2WebLib.Utils;
using DM2DNX.SystemMonitoring;
using System;
using XmlManagedMsg;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.common.utils
{
    public class SerializationUtil
    {
        /// <summary>
        /// Encoding Wrapper to un-distruct Vutils.Encode*
        /// </summary>
        /// <param name="obj">object to serialize to XML</param>
        public static string EncodeWrapper(object obj)
        {
            const String functionName = "utils::EncodeWrapper";
            String xmlResponse = null;
            try
            {
                // A null object gives null without creating an encoder.
                if (obj != null)
                {
                    XMLEncoder encoder = new XMLEncoder();
                    // Without indentation the XML comes back as a single string with no added
                    // whitespace between elements.
                    encoder.SetNoIndent();
                    xmlResponse = encoder.encodeObject(obj);
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(functionName, ex);
            }
            return xmlResponse;
        }
    }
}
