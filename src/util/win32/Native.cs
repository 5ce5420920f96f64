/*
 * Declares the user32 and gdi32 calls that capture a window into a bitmap, plus SIZE and RECT
 * structs laid out sequentially so they marshal as the native structures. Handles from GetWindowDC
 * go back through ReleaseDC, CreateCompatibleDC through DeleteDC, and bitmaps through
 * DeleteObject. The managed GetWindowRect overload wraps the ref form so callers get the rectangle
 * as a return value.
 */
using System;
using System.Runtime.InteropServices;

namespace com.sap.nw.nwbc.util.win32
{
    /// <summary>
    /// P/Invoke declarations of the user32 and gdi32 calls that render a window into a bitmap.
    /// </summary>
    public static class Native
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct SIZE
        {
            /// <summary>
            /// Field order must stay cx then cy, since the native struct is read by position, not
            /// by name.
            /// </summary>
            public int cx;
            public int cy;

            public SIZE(int cx, int cy)
            {
                this.cx = cx;
                this.cy = cy;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            /// <summary>
            /// Left, Top, Right, Bottom is the native field order, and marshalling depends on it.
            /// </summary>
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            /// <summary>
            /// Right and Bottom are edges, not sizes: RECT(10, 20, new SIZE(100, 50)) gives Right
            /// 110 and Bottom 70, so Width returns 100 and Height 50.
            /// </summary>
            public RECT(int left, int top, SIZE size)
            {
                Left = left;
                Top = top;
                Right = left + size.cx;
                Bottom = top + size.cy;
            }

            public int Width
            {
                get { return Right - Left; }
            }

            public int Height
            {
                get { return Bottom - Top; }
            }
        }

        /// <summary>
        /// The RDW_ flags of RedrawWindow.
        /// </summary>
        [Flags]
        public enum RedrawWindowFlags : uint
        {
            Invalidate = 0x1,
            AllChildren = 0x80
        }

        /// <summary>
        /// The window's rectangle in screen coordinates; all zero when the call fails.
        /// </summary>
        public static RECT GetWindowRect(IntPtr hWnd)
        {
            var rect = default(RECT);
            GetWindowRect(hWnd, ref rect);
            return rect;
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a call that returned false
        /// failed.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PrintWindow(IntPtr hwnd, IntPtr hdcBlt, uint nFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll")]
        public static extern int FillRect(IntPtr hDC, ref RECT lprc, IntPtr hbr);

        /// <summary>
        /// CharSet.Auto binds to the wide SendMessage on Unicode Windows.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, RedrawWindowFlags flags);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int cx, int cy);

        /// <summary>
        /// SelectObject returns the object it replaced; selecting that back before DeleteDC leaves
        /// nothing of ours selected into the DC.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr h);

        [DllImport("gdi32.dll")]
        public static extern IntPtr GetStockObject(int i);

        [DllImport("gdi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr ho);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteDC(IntPtr hdc);
    }
}
