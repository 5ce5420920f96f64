/*
 * Defines a hierarchy of exceptions that carry a DPI value judged invalid together with a message.
 * All derive from InvalidOperationException, so a handler for that type also catches them.
 * Subclasses add context: an int method result, then a monitor or window handle, or a WinForms
 * Control or WPF Visual.
 */
using System;

namespace com.sap.nw.nwbc.uiutil.implementation
{
    /// <summary>
    /// this exception is used mainly for debugging.
    /// we do that, because the calculations perform rounding assumptions that may not be accurate on certain systems
    /// </summary>
    public class InvalidDpiException : InvalidOperationException
    {
        /// <summary>
        /// The DPI value is stored as given, and the message goes to the base exception.
        /// </summary>
        public InvalidDpiException(double invalidDpi, string message) : base(message)
        {
            this.InvalidDpi = invalidDpi;
        }

        public double InvalidDpi { get; }
    }

    /// <summary>
    /// Catching this type covers both the monitor and window variants below.
    /// </summary>
    public class Win32DpiAwarenessException : InvalidDpiException
    {
        /// <summary>
        /// The hr value is stored unchanged in DpiMethodResult.
        /// </summary>
        public Win32DpiAwarenessException(int hr, double invalidDpi, string message) : base(invalidDpi, message)
        {
            this.DpiMethodResult = hr;
        }

        public int DpiMethodResult { get; }
    }

    public class MonitorDpiAwarenessException : Win32DpiAwarenessException
    {
        public MonitorDpiAwarenessException(IntPtr hmon, int hr, double invalidDpi, string message) : base(hr,
            invalidDpi, message)
        {
            this.MonitorHandle = hmon;
        }

        public IntPtr MonitorHandle { get; }
    }

    public class WindowDpiAwarenessException : Win32DpiAwarenessException
    {
        public WindowDpiAwarenessException(IntPtr hwnd, int hr, double invalidDpi, string message) : base(hr, invalidDpi,
            message)
        {
            this.WindowHandle = hwnd;
        }

        public IntPtr WindowHandle { get; }
    }

    /// <summary>
    /// This type and the Visual variant derive directly from InvalidDpiException, so they carry no
    /// method result.
    /// </summary>
    public class ControlDpiAwarenessException : InvalidDpiException
    {
        public ControlDpiAwarenessException(System.Windows.Forms.Control control, double invalidDpi, string message) :
            base(invalidDpi, message)
        {
            this.Control = control;
        }

        public System.Windows.Forms.Control Control { get; }
    }

    public class VisualDpiAwarenessException : InvalidDpiException
    {
        public VisualDpiAwarenessException(System.Windows.Media.Visual visual, double invalidDpi, string message) :
            base(invalidDpi, message)
        {
            this.Visual = visual;
        }

        public System.Windows.Media.Visual Visual { get; }
    }
}
