/*
 * Captures a window's image as a GDI+ Bitmap in two ways. GetControlScreenshot has PrintWindow
 * draw straight into a Graphics over a 32bpp ARGB bitmap. GetControlScreenshot3 draws into a GDI
 * bitmap in a memory DC, falls back to WM_PRINT when PrintWindow fails, then converts. Both return
 * null for a zero handle or a window under one pixel wide or high. The caller disposes the
 * returned Bitmap.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using com.sap.nw.nwbc.util.trace;
using com.sap.nw.nwbc.util.win32;

namespace com.sap.nw.nwbc.uiutil.implementation
{
    public class Win32
    {
        public static Bitmap GetControlScreenshot(IntPtr hWnd)
        {
            if (hWnd == IntPtr.Zero)
                return null;
            var windowRect = Native.GetWindowRect(hWnd);
            if (windowRect.Width < 1 || windowRect.Height < 1)
                return null;
			
            var bitmap = new Bitmap(windowRect.Width, windowRect.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            var graphics = Graphics.FromImage(bitmap);

            var destDeviceContext = graphics.GetHdc();
            // A failed PrintWindow is only logged; the bitmap is still returned with whatever was
            // drawn.
            if (false == Native.PrintWindow(hWnd, destDeviceContext, 0))
            {
                var lastError = Marshal.GetLastWin32Error();
                Log.Debug("GetControlScreenshot.PrintWindow failed with last error #" + lastError);
            }

            // The HDC must be released before Flush and Dispose, since the Graphics cannot be used
            // while its HDC is held.
            graphics.ReleaseHdc(destDeviceContext);
            graphics.Flush();
            graphics.Dispose();
  
            return bitmap;
        }



        public static Bitmap GetControlScreenshot3(IntPtr hWnd)
        {
            if (hWnd == IntPtr.Zero)
                return null;
            var windowRect = Native.GetWindowRect(hWnd);
            if (windowRect.Width < 1 || windowRect.Height < 1)
                return null;

            IntPtr sourceDC = Native.GetWindowDC(hWnd);
            Native.RECT destBounds = default(Native.RECT);
            // The size is read again through the RECT overload, e.g. Left 100 and Right 740 give a
            // width of 640.
            Native.GetWindowRect(hWnd, ref destBounds);
            int destWidth = destBounds.Right - destBounds.Left;
            int destHeight = destBounds.Bottom - destBounds.Top;

            IntPtr destDeviceContext = Native.CreateCompatibleDC(sourceDC);
            IntPtr controlBitmap = Native.CreateCompatibleBitmap(sourceDC, destWidth, destHeight);
            // The previous object is kept so it can be selected back before controlBitmap is
            // deleted.
            IntPtr oldObject = Native.SelectObject(destDeviceContext, controlBitmap);

            // create the bitmap for the screen
            Native.SIZE size = new Native.SIZE(destWidth, destHeight);
            var rect = new Native.RECT(0, 0, size);
            var hBrush = Native.GetStockObject(0);
            // The whole bitmap is filled with a stock brush first, so any area the window leaves
            // unpainted has defined content.
            Native.FillRect(destDeviceContext, ref rect, hBrush);

            //get the screenshot from the control:
            if (false == Native.PrintWindow(hWnd, destDeviceContext, 0))
            {
                var lastError = Marshal.GetLastWin32Error();
                Log.Debug("GetControlScreenshot.PrintWindow failed with last error #" + lastError);

                const int WM_PRINT = 0x0317;
                const int PRF_NONCLIENT = 0x02, PRF_CLIENT = 0x04, PRF_ERASEBKGND = 0x08, PRF_CHILDREN = 0x10;
                // WM_PRINT asks the window to paint its client area, frame, background and
                // children into the memory DC.
                Native.SendMessage(hWnd, WM_PRINT, destDeviceContext, (IntPtr)(PRF_CLIENT | PRF_NONCLIENT | PRF_ERASEBKGND | PRF_CHILDREN));
            }
            else
            {
                var flags = Native.RedrawWindowFlags.Invalidate | Native.RedrawWindowFlags.AllChildren;
                Native.RedrawWindow(hWnd, IntPtr.Zero, IntPtr.Zero, flags);
            }

            Bitmap image = null;
            try
            {
                // FromHbitmap builds a separate GDI+ image, so controlBitmap can be deleted
                // afterwards; on failure null is returned.
                image = Image.FromHbitmap(controlBitmap);
            }
            catch (Exception ex) { Log.LogException(ex, "Image.FromHbitmap() failed"); }

            // restore selection
            Native.SelectObject(destDeviceContext, oldObject);

            //clean up
            Native.ReleaseDC(hWnd, sourceDC);
            Native.DeleteObject(controlBitmap);

            Native.DeleteDC(destDeviceContext);

            return image;
        }
}
}
