using System.Windows;

namespace com.sap.nw.nwbc.uiutil.api
{
    public static class UI
    {
        private static StaThread _thread;

        /// <summary>
        /// Wraps the application's own dispatcher. As the StaThread constructor notes, shutdown
        /// must then be invoked explicitly.
        /// </summary>
        public static StaThread Thread
        {
            get
            {
                // Deferred lookup because at class init time Application.Current.Dispatcher may not be set.
                if (_thread == null)
                {
                    _thread = new StaThread(Application.Current.Dispatcher);
                }
                return _thread;
            }
        }
    }
}
