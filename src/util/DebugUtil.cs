using System;
using com.sap.nw.nwbc.util.trace;

namespace com.sap.nw.nwbc.util
{
    public static class DebugUtil
    {
        /// <summary>
        /// Records that an exception was caught and deliberately ignored, so it still shows in the
        /// trace.
        /// </summary>
        public static void IgnoreException(Exception ex, string context)
        {
            Log.Verbose("Ignored exception in '", context, "': ", ex);
        }
    }
}
