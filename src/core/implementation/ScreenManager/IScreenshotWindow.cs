/*
 * Contract for a window that can be closed, activated, titled, sorted and resized through
 * WindowState, exposes its native handle, and raises Closing and SizeChanged events.
 */
using System;

using com.sap.nw.nwbc.util.trace;

namespace com.sap.nw.nwbc.core.implementation.ScreenManager
{
    #region IScreenshotWindow

    public interface IScreenshotWindow
    {
        /// <summary>
        /// Closing uses CancelEventHandler, so a handler can set e.Cancel to ask that the close be
        /// stopped.
        /// </summary>
        event System.ComponentModel.CancelEventHandler Closing;

        event System.Windows.SizeChangedEventHandler SizeChanged;

        void CloseWindow();

        void ActivateWindow();

        String GetTitle();

        String GetSortCriterium();

        IntPtr GetHWND();

        System.Windows.WindowState WindowState
        {
            get;
            set;
        }

        bool IsStandaloneWindow
        {
            get;
        }
    }

    #endregion
}
