using System;
using System.Diagnostics;

namespace com.sap.nw.nwbc.util.trace
{
    /// <summary>
    /// Writes trace lines to System.Diagnostics.Trace, so the application's listeners receive them.
    /// A line is the time, the thread, the level and the parts joined without separators.
    /// </summary>
    public static class Log
    {
        public static void Verbose(params object[] parts)
        {
            Write("VERBOSE", parts);
        }

        public static void Debug(params object[] parts)
        {
            Write("DEBUG", parts);
        }

        public static void Warn(params object[] parts)
        {
            Write("WARN", parts);
        }

        public static void Error(params object[] parts)
        {
            Write("ERROR", parts);
        }

        public static void LogException(Exception ex, string message)
        {
            Write("ERROR", new object[] { message, Environment.NewLine, ex });
        }

        private static void Write(string level, object[] parts)
        {
            Trace.WriteLine(LogInfrastructure.FormatTime(DateTime.Now) + " [" + LogInfrastructure.GetThreadName() + "] " + level + " " + string.Concat(parts ?? new object[0]));
        }
    }
}
