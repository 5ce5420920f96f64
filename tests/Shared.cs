using com.sap.nw.nwbc.uiutil.api;

namespace UiUtil.Tests
{
    /// <summary>
    /// Mono's Dispatcher.Run serves one dispatcher thread a process, so all tests share one
    /// StaThread.
    /// </summary>
    internal static class Shared
    {
        internal static readonly StaThread Thread = new StaThread("Test STA");
    }
}
