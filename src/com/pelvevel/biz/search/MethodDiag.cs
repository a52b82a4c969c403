/*
 * Serialises work on each subclient within this process: building the object takes a one-slot
 * named lock, and Dispose gives it back, so callers wrap their work in a using block. If the wait
 * runs past the timeout, the constructor throws instead. The derived no-log class takes the same
 * lock but writes no log lines.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using DM2WebLib.Utils;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Serialises the operations on one subclient in this process: the constructor takes the lock
    /// named lockPrefix + subclientId, waiting up to timeoutMs, and Dispose releases it. The lock is
    /// not reentrant.
    /// </summary>
    public class MethodDiag : IDisposable
    {
        /// <summary>
        /// There is one semaphore per lock name, created on first use and kept for the life of the
        /// process. Because it has a single slot, a thread that already holds a subclient's lock
        /// blocks if it asks for that lock again.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> s_locks =
            new ConcurrentDictionary<string, SemaphoreSlim>();

        private readonly string taskName;
        private readonly EdgeOperationType operationType;
        private readonly string lockName;
        private readonly bool logEnabled;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private SemaphoreSlim heldLock;

        public MethodDiag(string taskName, EdgeOperationType operationType, int subclientId, object request,
            object response, string lockPrefix, int timeoutMs)
            : this(taskName, operationType, subclientId, request, response, lockPrefix, timeoutMs, true)
        {
        }

        protected MethodDiag(string taskName, EdgeOperationType operationType, int subclientId, object request,
            object response, string lockPrefix, int timeoutMs, bool logEnabled)
        {
            this.taskName = taskName;
            this.operationType = operationType;
            this.logEnabled = logEnabled;
            // A null prefix counts as empty, so prefix "L" with subclient 7 gives "L7", and no
            // prefix gives "7".
            lockName = (lockPrefix ?? string.Empty) + subclientId;

            SemaphoreSlim namedLock = s_locks.GetOrAdd(lockName, name => new SemaphoreSlim(1, 1));
            if (logEnabled)
            {
                LogUtil.getLogger().DebugLvl(taskName, 5, "Waiting for lock [{0}] for operation [{1}]", lockName, operationType);
            }
            if (namedLock.Wait(timeoutMs) == false)
            {
                if (logEnabled)
                {
                    LogUtil.getLogger().Error(taskName, "Timed out after [{0}] ms waiting for lock [{1}]", timeoutMs, lockName);
                }
                // heldLock is still null here, and a constructor that throws hands no object to a
                // using block, so no Dispose runs.
                throw new TimeoutException(string.Format("Timed out waiting for lock [{0}]", lockName));
            }
            heldLock = namedLock;
            if (logEnabled)
            {
                LogUtil.getLogger().DebugLvl(taskName, 5, "Acquired lock [{0}] for operation [{1}] on subclient [{2}]", lockName, operationType, subclientId);
            }
        }

        public void Dispose()
        {
            // Swapping the field to null atomically means a second Dispose finds null and returns,
            // so the slot is released only once.
            SemaphoreSlim namedLock = Interlocked.Exchange(ref heldLock, null);
            if (namedLock == null)
            {
                return;
            }
            namedLock.Release();
            if (logEnabled)
            {
                // The stopwatch started at construction, so the time shown includes the wait for
                // the lock.
                LogUtil.getLogger().DebugLvl(taskName, 5, "Released lock [{0}] for operation [{1}] after [{2}] ms", lockName, operationType, stopwatch.ElapsedMilliseconds);
            }
        }
    }
}
