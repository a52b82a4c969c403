/*
 * Keeps one cached logger wrapper per name, plus two static settings, the level and the file path,
 * that all wrappers share. getLogger creates a wrapper the first time a name is asked for and
 * returns that same instance after that. Initialize sets the default name, loads both settings
 * through the registry wrapper and logs a confirmation line.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

namespace DM2WebLib.Utils
{
    /// <summary>
    /// Hands out the loggers (one per application name) and writes their lines to stderr and, when
    /// Registry:Log:path is set, to that file. The level is Registry:Log:level. Both are read by
    /// Initialize; until then the default application name and level apply and no file is written.
    /// </summary>
    public static class LogUtil
    {
        private const string DEFAULT_APP_NAME = "Backend";
        private const int DEFAULT_LOG_LEVEL = 3;
        /// <summary>
        /// Keyed by application name; GetOrAdd keeps one wrapper per key even if several threads
        /// race to create it.
        /// </summary>
        private static readonly ConcurrentDictionary<string, EvDebugDM2Wrapper> s_loggers = new ConcurrentDictionary<string, EvDebugDM2Wrapper>();
        private static readonly object s_fileLock = new object();
        private static string s_defaultAppName = DEFAULT_APP_NAME;
        private static int s_level = DEFAULT_LOG_LEVEL;
        private static string s_path;

        public static EvDebugDM2Wrapper getLogger()
        {
            return getLogger(null);
        }

        public static EvDebugDM2Wrapper getLogger(string appName)
        {
            // A null or empty name means the current default. For example, after Initialize("Web",
            // ..., true), getLogger() returns the "Web" wrapper, while a "Backend" wrapper made
            // earlier stays in the cache.
            return s_loggers.GetOrAdd(string.IsNullOrEmpty(appName) ? s_defaultAppName : appName, name => new EvDebugDM2Wrapper(name));
        }

        public static void Initialize(string appName, string instanceName, bool isDefaultAppName)
        {
            if (isDefaultAppName && !string.IsNullOrEmpty(appName))
            {
                s_defaultAppName = appName;
            }
            // Loaded before logging, so the level the line reports is the configured one, not the
            // default 3.
            LoadSettings();
            getLogger(appName).DebugLvl("LogUtil:Initialize", 1, "Logging initialized for [{0}] instance [{1}] at level [{2}]", appName, instanceName, Level);
        }

        /// <summary>
        /// Logs msg with the XML of obj when level is at or below the configured level.
        /// </summary>
        public static void LogXMLObject(string function, string msg, object obj, ulong jobId, int level)
        {
            EvDebugDM2Wrapper logger = getLogger();
            // Returns before encoding, so the XML cost is paid only for lines the logger will
            // keep.
            if (level > logger.GetLogLevel())
            {
                return;
            }
            string xml;
            try
            {
                xml = obj == null ? "null" : XmlManagedMsg.XMLEncoder.encode(obj);
            }
            catch (Exception e)
            {
                xml = "(not encodable: " + e.Message + ")";
            }
            logger.DebugLvl(function, level, jobId, "{0} [{1}]", msg, xml);
        }

        internal static int Level
        {
            get { return s_level; }
        }

        internal static void WriteLine(string line)
        {
            try
            {
                Console.Error.WriteLine(line);
                // Read once into a local, so the check and the append use the same path even if
                // the settings are reloaded meanwhile.
                string path = s_path;
                if (!string.IsNullOrEmpty(path))
                {
                    lock (s_fileLock)
                    {
                        File.AppendAllText(path, line + Environment.NewLine);
                    }
                }
            }
            catch (Exception)
            {
                // Logging never throws.
            }
        }

        private static void LoadSettings()
        {
            int level;
            // A value that does not parse as an int, such as "high", falls back to 3; "5" gives 5.
            s_level = int.TryParse(CVRegistryWrapper.readRegistry("Log", "level"), out level) ? level : DEFAULT_LOG_LEVEL;
            string path = CVRegistryWrapper.readRegistry("Log", "path");
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    string dir = Path.GetDirectoryName(Path.GetFullPath(path));
                    if (!string.IsNullOrEmpty(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                }
            }
            catch (Exception)
            {
                // If the folder cannot be resolved or created, file output is turned off instead
                // of Initialize failing.
                path = null;
            }
            s_path = path;
        }
    }
}
