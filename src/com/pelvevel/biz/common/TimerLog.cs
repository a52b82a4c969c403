/*
 * Measures how long a block of work takes with a Stopwatch and, on Dispose, writes one debug line
 * with the elapsed milliseconds through the supplied logger. When used in a using block,
 * construction starts the timing. An uninitialized instance neither times nor logs.
 */
using System;
using System.Diagnostics;
using DM2WebLib;
using static DM2WebLib.EvDebugDM2Wrapper;

namespace com.pelvevel.biz.common
{
    public class TimerLog : IDisposable
    {
        private Stopwatch m_timer;
        private EvDebugDM2Wrapper m_logger;
        private string m_function;
        private int m_logLevel;
        private string m_logline;
        private bool m_print;
        private bool m_IsInitialized;

        public TimerLog(EvDebugDM2Wrapper logger, string function, int logLevel, string logline, bool startNow, bool onDemand)
        {
            // Setup depends on the logger's current level, not on onDemand. For example, a logger
            // level of 5 against a logLevel of 10 leaves the instance uninitialized.
            Initialize(logger, function, logLevel, logline, startNow, (logger.GetLogLevel() >= logLevel));
        }

        public TimerLog(EvDebugDM2Wrapper logger, string function, int logLevel, string logline, bool startNow = true)
        {
            // Always initializes, whatever the logger's level.
            Initialize(logger, function, logLevel, logline, startNow, true);
        }

        public void Dispose()
        {
            // m_print is set only when timing started at construction, so a timer built with
            // startNow false never logs, even after Reset.
            if (m_print && m_IsInitialized)
            {
                m_timer.Stop();
                m_logger.DebugLvl(m_function, m_logLevel, "{0} took {1} milliseconds", new object[] { m_logline, ElapsedMS });
            }
        }

        /// <summary>
        /// Each read stops the timer, so later reads report the same span until Reset is called; it
        /// returns 0 when uninitialized.
        /// </summary>
        public long ElapsedMS
        {
            get
            {                
                long elapsedMilliseconds = 0;
                if (m_IsInitialized)
                {
                    m_timer.Stop();
                    elapsedMilliseconds = m_timer.ElapsedMilliseconds;
                }

                return elapsedMilliseconds;
            }
        }

        /// <summary>
        /// Restarts the timer from zero, and has no effect when uninitialized.
        /// </summary>
        public void Reset()
        {
            if (m_IsInitialized)
            {
                m_timer.Reset();
                m_timer.Start();
            }
        }

        private void Initialize(EvDebugDM2Wrapper logger, string function, int logLevel, string logline, bool startNow, bool onDemand)
        {
            if (onDemand)
            {
                m_IsInitialized = true;
                m_logger = logger;
                m_function = function;
                m_logLevel = logLevel;
                m_logline = logline;
                m_timer = new Stopwatch();
                if (startNow)
                {
                    m_timer.Start();
                    m_print = true;
                }
            }
            else
            {
                m_IsInitialized = false;
            }
        }
    }
}
