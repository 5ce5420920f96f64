using System;

namespace com.sap.nw.nwbc.uiutil.implementation
{
    /// <summary>
    /// RarelyUsed is 1 | 2 = 3, so it filters out both hidden and disabled, and HasFlag(RarelyUsed)
    /// is true only when both bits are set. HasFlag(None) is always true.
    /// </summary>
    [Flags]
    public enum FilterFlags : int
    {
        /// <summary>
        /// no filters at all
        /// </summary>
        None = 0,

        /// <summary>
        /// filter out hidden
        /// </summary>
        Hidden = 1,

        /// <summary>
        /// filter out disabled
        /// </summary>
        Disabled = 2,

        /// <summary>
        /// filter out "rarely used" or "deprecated" features
        /// </summary>
        RarelyUsed = Hidden | Disabled
    }
}
