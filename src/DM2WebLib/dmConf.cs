/*
 * Reads settings through CVRegistryWrapper.readRegistry from two sections and turns their text
 * into typed values. The numeric and boolean readers fall back to the caller's default when the
 * text does not parse. The specific getters pass fixed setting names and defaults to those
 * readers. decodePass stands apart: it only turns Base64 into UTF-8 text.
 */
using System;
using System.Text;

namespace DM2WebLib
{
    /// <summary>
    /// Typed access to the settings the code reads, through CVRegistryWrapper.readRegistry.
    /// </summary>
    public static class dmConf
    {
        private const string INDEX_GATEWAY = "Indexgateway";
        private const string WEB_SEARCH_SERVER = "WebSearchServer";

        public static string getRestoreFolderPath()
        {
            return CVRegistryWrapper.readRegistry(INDEX_GATEWAY, "sRestoreFolder");
        }

        /// <summary>
        /// The content extractor's preview URL (it contains "/genPreview/").
        /// </summary>
        public static string GetContentPreviewServiceURL(ExtractorServiceCallMode mode)
        {
            return CVRegistryWrapper.readRegistry(INDEX_GATEWAY, "sContentPreviewServiceURL");
        }

        public static int getCIPreviewTimeoutInMS()
        {
            // Gives 120000 ms, two minutes, when the setting is missing or not a number.
            return (int)GetWebSearchServerRegistrySettingAsNumber("nCIPreviewTimeoutInMS", 120000);
        }

        public static bool isGenerateCommonPreviewEnabled()
        {
            return GetWebSearchServerRegistrySettingAsBoolean("bGenerateCommonPreview", false);
        }

        public static bool IsCIDiagnosticEnabled()
        {
            return GetWebSearchServerRegistrySettingAsBoolean("bCIDiagnostic", false);
        }

        public static bool IsCIFailedOnlyEnabled()
        {
            return GetWebSearchServerRegistrySettingAsBoolean("bCIFailedOnly", false);
        }

        public static long GetWebSearchServerRegistrySettingAsNumber(string name, long defaultValue)
        {
            long value;
            // A value such as "30000" gives 30000; "30s" or a missing value gives defaultValue.
            return long.TryParse(CVRegistryWrapper.readRegistry(WEB_SEARCH_SERVER, name), out value) ? value : defaultValue;
        }

        public static bool GetWebSearchServerRegistrySettingAsBoolean(string name, bool defaultValue)
        {
            string text = CVRegistryWrapper.readRegistry(WEB_SEARCH_SERVER, name);
            bool value;
            long number;
            // True or false in any letter case is tried first. Then "0" gives false and any other
            // integer, for example "1" or "-1", gives true. Anything else gives defaultValue.
            if (bool.TryParse(text, out value))
            {
                return value;
            }
            return long.TryParse(text, out number) ? number != 0 : defaultValue;
        }

        /// <summary>
        /// Base64 decode of UTF-8 text; null for null or input that is not Base64.
        /// </summary>
        public static string decodePass(string encoded)
        {
            // Checked first because Convert.FromBase64String throws on null.
            if (encoded == null)
            {
                return null;
            }
            try
            {
                // For example, "YWJj" gives "abc".
                return Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
