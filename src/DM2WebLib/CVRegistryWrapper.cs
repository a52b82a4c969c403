using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Configuration;

namespace DM2WebLib
{
    /// <summary>
    /// Reads the "registry" settings Registry:{section}:{key} from the configuration handed over once
    /// at start by Configure. An absent or empty value gives the default below (this machine), or null
    /// for a key with no default.
    /// </summary>
    public class CVRegistryWrapper
    {
        private static IConfiguration s_configuration;
        private static int s_generation;

        private static readonly Dictionary<string, string> s_defaults = new Dictionary<string, string>
        {
            { "Indexgateway:sWebServerURL", "http://127.0.0.1:8090/SearchSvc/CVWebService.svc" },
            { "Indexgateway:sWebServerClientName", "" },
            { "Indexgateway:sRestoreFolder", Path.Combine(Path.GetTempPath(), "backend-restore") },
            { "Indexgateway:sContentPreviewServiceURL", "http://127.0.0.1:8091/genPreview/" },
            { "CommServe:sCSHOSTNAME", "127.0.0.1" },
            { "CommServe:sCSCLIENTNAME", "localcs" },
            { "CommServe:sCSGUID", "5f0c3e2a-9b41-4d7e-8a6c-1e2d3b4c5a69" },
            { "WebSearchServer:nCIPreviewTimeoutInMS", "120000" },
            { "WebSearchServer:bGenerateCommonPreview", "false" },
            { "WebSearchServer:bCIDiagnostic", "false" },
            { "WebSearchServer:bCIFailedOnly", "false" },
            { "ActiveMQ:sHost", "127.0.0.1" },
            { "ActiveMQ:nPort", "61613" },
            { "Log:level", "3" },
            { "Log:path", Path.Combine(Path.GetTempPath(), "backend-logs", "backend.log") },
        };

        /// <summary>
        /// Changes each time Configure is called, so that readers caching a value know to read again.
        /// </summary>
        internal static int Generation
        {
            get { return s_generation; }
        }

        public static void Configure(IConfiguration configuration)
        {
            s_configuration = configuration;
            s_generation++;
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
