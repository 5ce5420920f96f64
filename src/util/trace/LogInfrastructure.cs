using System;
using System.Threading;

namespace com.sap.nw.nwbc.util.trace
{
    public static class LogInfrastructure
    {
        /// <summary>
        /// The current thread's name, or "#" and its managed id when it has none.
        /// </summary>
        public static string GetThreadName()
        {
            var thread = Thread.CurrentThread;
            return thread.Name ?? ("#" + thread.ManagedThreadId);
        }

        /// <summary>
        /// Time of day down to milliseconds, e.g. "14:03:27.125".
        /// </summary>
        public static string FormatTime(DateTime time)
        {
            return time.ToString("HH:mm:ss.fff");
        }
    }
}
