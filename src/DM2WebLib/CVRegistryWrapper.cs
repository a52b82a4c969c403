using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Configuration;

namespace DM2WebLib
{
    /// <summary>
    /// Reads the "registry" settings Registry:{section}:{key} from the configuration handed over once
    /// at start by Configure (appsettings.json gives the defaults). An absent or empty restore folder
    /// gives the default below, under the temp folder; any other absent or empty value gives null.
    /// </summary>
    public class CVRegistryWrapper
    {
        private static IConfiguration s_configuration;

        private static readonly Dictionary<string, string> s_defaults = new Dictionary<string, string>
        {
            { "Indexgateway:sRestoreFolder", Path.Combine(Path.GetTempPath(), "backend-restore") },
        };

        public static void Configure(IConfiguration configuration)
        {
            s_configuration = configuration;
        }

        public static string readRegistry(string section, string key)
        {
            string name = section + ":" + key;
            string value = s_configuration?["Registry:" + name];
            if (string.IsNullOrEmpty(value))
            {
                s_defaults.TryGetValue(name, out value);
            }
            return value;
        }

        public static string GetWebserverURL()
        {
            return readRegistry("Indexgateway", "sWebServerURL");
        }

        public static string GetWebserverClientName()
        {
            return readRegistry("Indexgateway", "sWebServerClientName");
        }

        public static string GetCSHostName()
        {
            return readRegistry("CommServe", "sCSHOSTNAME");
        }

        public static string GetCSGUID()
        {
            return readRegistry("CommServe", "sCSGUID");
        }
    }
}
