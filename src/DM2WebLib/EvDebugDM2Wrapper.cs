/*
 * Filters and formats log lines for one named application. Each line holds a timestamp, thread id,
 * app name, optional job tag, function and message. The job id lives in a static AsyncLocal, so
 * setJobId on any instance applies to every instance, but only within the calling flow and the
 * async work it starts afterwards. Error and logException skip the level check and are always
 * written.
 */
using System;
using System.Threading;

namespace DM2WebLib
{
    /// <summary>
    /// Writes a log line when the call's level is at or below the configured level. Lines carry the
    /// job id given to the call or set by setJobId. Output goes through LogUtil (stderr, optional file).
    /// </summary>
    public class EvDebugDM2Wrapper
    {
        /// <summary>
        /// Defaults to 0, which Write shows as no job tag.
        /// </summary>
        private static readonly AsyncLocal<ulong> s_jobId = new AsyncLocal<ulong>();
        private readonly string m_appName;

        public EvDebugDM2Wrapper(string appName)
        {
            m_appName = appName;
        }

        public int GetLogLevel()
        {
            return Utils.LogUtil.Level;
        }

        public void setJobId(ulong jobId)
        {
            s_jobId.Value = jobId;
        }

        /// <summary>
        /// With the configured level at 5, calls at level 1 or 5 are written and level 10 is
        /// dropped.
        /// </summary>
        public void DebugLvl(string function, int level, string format, params object[] args)
        {
            if (level <= GetLogLevel())
            {
                Write(function, s_jobId.Value, Format(format, args));
            }
        }

        public void DebugLvl(string function, int level, ulong jobId, string format, params object[] args)
        {
            if (level <= GetLogLevel())
            {
                Write(function, jobId, Format(format, args));
            }
        }

        public void DebugLvl(string function, int level, object obj)
        {
            if (level <= GetLogLevel())
            {
                string text;
                try
                {
                    // Strings pass through unchanged, while other objects are XML-encoded, falling
                    // back to ToString if encoding throws.
                    text = obj == null ? "null" : (obj as string ?? XmlManagedMsg.XMLEncoder.encode(obj));
                }
                catch (Exception)
                {
                    text = obj.ToString();
                }
                Write(function, s_jobId.Value, text);
            }
        }

        public void Error(string function, string format, params object[] args)
        {
            Write(function, s_jobId.Value, "ERROR: " + Format(format, args));
        }

        public void logException(string function, Exception e)
        {
            Write(function, s_jobId.Value, "EXCEPTION: " + (e == null ? "(null)" : e.ToString()));
        }

        private static string Format(string format, object[] args)
        {
            if (format == null)
            {
                return string.Empty;
            }
            if (args == null || args.Length == 0)
            {
                return format;
            }
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                // A mismatched pattern still logs: "{0} {1}" with one argument gives the raw
                // pattern followed by the arguments in brackets.
                return format + " [" + string.Join(", ", args) + "]";
            }
        }

        private void Write(string function, ulong jobId, string message)
        {
            // A job id of 0 leaves the tag out entirely, so lines outside a job have no brackets.
            string job = jobId > 0 ? " [job " + jobId + "]" : string.Empty;
            // The thread id is right-aligned in five characters, and the local clock gives the
            // millisecond timestamp.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,5} {2}{3} {4}: {5}",
                DateTime.Now, Environment.CurrentManagedThreadId, m_appName, job, function, message);
            Utils.LogUtil.WriteLine(line);
        }
    }
}
