using com.sap.nw.nwbc.uiutil.api;
using System;
using System.Windows;

namespace com.sap.nw.nwbc.core.implementation
{
    /// <summary>
    /// Contract for windows that can be listed and captured. GetHWND supplies the handle passed to
    /// capture code, and the events let callers react to closing and resizing.
    /// </summary>
    public interface IScreenshotWindow
    {
        /// <summary>
        /// Closes the window
        /// </summary>
        void CloseWindow();

        void ActivateWindow();

        /// <summary>
        /// Returns the Title of the window
        /// </summary>
        /// <returns>The title</returns>
        string GetTitle();

        /// <summary>
        /// For eventual sorting
        /// </summary>
        string GetSortCriterium();

        /// <summary>
        /// Returns the handle of the window
        /// </summary>
        /// <returns>The HWND</returns>
        IntPtr GetHWND();

        /// <summary>
        /// Gets notified when the Window gets closed
        /// </summary>
        event System.ComponentModel.CancelEventHandler Closing;

        event SizeChangedEventHandler SizeChanged;

        WindowState WindowState { get; set; }

        bool IsStandaloneWindow { get; }

    }

}
