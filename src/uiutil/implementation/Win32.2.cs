using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Packaging;
using System.Runtime.InteropServices;
using System.Security;
using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.trace;
using com.sap.nw.nwbc.util.win32;

namespace com.sap.nw.nwbc.uiutil.implementation
{
    /// <summary>
    /// Captures a window's pixels into a GDI+ bitmap. Both methods return null for a zero handle or
    /// a window with no area, and the caller owns and must dispose the returned bitmap.
    /// </summary>
    public class Win32
    {

        public static Bitmap GetControlScreenshot(IntPtr hWnd)
        {
            if (hWnd == IntPtr.Zero) return null;

            Native.RECT r = Native.GetWindowRect(hWnd);
            if (r.Width < 1 || r.Height < 1) return null;

            // A new 32bpp ARGB bitmap starts fully transparent, so if PrintWindow fails the result
            // is a blank image rather than null.
            Bitmap canvas = new Bitmap(r.Width, r.Height, PixelFormat.Format32bppArgb);
            Graphics graphics = Graphics.FromImage(canvas);
            IntPtr hCanvasDc = graphics.GetHdc();

            if(!Native.PrintWindow(hWnd, hCanvasDc, 0))
            {
                int error = Marshal.GetLastWin32Error();
                Log.Debug("GetControlScreenshot.PrintWindow failed with last error #" + error);
            }
            // The Graphics cannot be used while its HDC is held, so the HDC must be released
            // before Flush and Dispose.
            graphics.ReleaseHdc(hCanvasDc);
            graphics.Flush();
            graphics.Dispose();
            return canvas;
        }
        public static Bitmap GetControlScreenshot3(IntPtr hWnd)
        {
            if (hWnd == IntPtr.Zero) return null;

            Native.RECT r = Native.GetWindowRect(hWnd);
            if (r.Width < 1 || r.Height < 1) return null;

            IntPtr hDC = Native.GetWindowDC(hWnd);

            Native.RECT rcWnd = default(Native.RECT);
            Native.GetWindowRect(hWnd, ref rcWnd);

            // offscreen DC device context
            int cx = rcWnd.Right - rcWnd.Left;
            int cy = rcWnd.Bottom - rcWnd.Top;
            // Sizes come from the full window rectangle, e.g. Left 100 and Right 740 give cx 640.
            // The memory DC and bitmap match the window DC's format.
            IntPtr hdcMemory1 = Native.CreateCompatibleDC(hDC);
            IntPtr hBitmap1 = Native.CreateCompatibleBitmap(hDC, cx, cy);
            // The previous bitmap is kept so it can be selected back before hBitmap1 is deleted,
            // because GDI does not delete a bitmap that is still selected into a DC.
            IntPtr hPreviousBitmap = Native.SelectObject(hdcMemory1, hBitmap1);

            // paint the background white
            Native.SIZE size = new Native.SIZE(cx, cy);
            Native.RECT rect = new Native.RECT(0, 0, size);
            // CreateCompatibleBitmap leaves its pixels undefined, so this fill is what shows
            // wherever the window does not paint.
            IntPtr hBrushWhite = Native.GetStockObject(Native.StockObjects.WHITE_BRUSH);
            Native.FillRect(hdcMemory1, ref rect, hBrushWhite);

            if (!Native.PrintWindow(hWnd, hdcMemory1, 0))
            {
                int error = Marshal.GetLastWin32Error();
                Log.Debug("GetControlScreenshot.PrintWindow failed with last error #" + error);
                // If PrintWindow fails, the window is asked to draw itself into the memory DC
                // through WM_PRINT instead.
                Native.SendMessage(hWnd, Native.WM_PRINT, hdcMemory1, (IntPtr)30);
            }
            else Native.RedrawWindow(hWnd, IntPtr.Zero, IntPtr.Zero, Native.RedrawWindowFlags.Invalidate | Native.RedrawWindowFlags.AllChildren);

            Bitmap canvas = null;
            try
            {
                // FromHbitmap copies the pixels, so hBitmap1 can still be deleted below. If the
                // copy fails, null is returned.
                canvas = Bitmap.FromHbitmap(hBitmap1);
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "Image.FromHbitmap() failed");
            }
            // Cleanup order matters: restore the old bitmap, release the window DC, then delete
            // the bitmap and the memory DC.
            Native.SelectObject(hdcMemory1, hPreviousBitmap);
            Native.ReleaseDC(hWnd, hDC);
            Native.DeleteObject(hBitmap1);
            Native.DeleteDC(hdcMemory1);

            return canvas;
        }
    }

    // a simple zip implementation:

    public sealed class ZipFile : IDisposable
    {
        private Package _package;

        /// <summary>
        /// Package.Open with only a path uses OpenOrCreate with read/write access, and the file
        /// stays open until Dispose.
        /// </summary>
        public ZipFile(string zipFilename)
        {
            _package = Package.Open(zipFilename);
        }

        /// <summary>
        /// Adds a copy of the file as a part named after its file name. Any failure is logged and
        /// swallowed, so the package just lacks that entry.
        /// </summary>
        public void AddFile(string logfile, string pathInsideZip, bool compress)
        {
            try
            {
                var tmpFile = CreateTempFile("");
                // File.Copy needs a destination that does not exist yet, which CreateTempFile
                // ensures by deleting its placeholder.
                File.Copy(logfile, tmpFile);
                _AddFileToPackage(logfile, tmpFile, pathInsideZip, _package, compress);
                File.Delete(tmpFile);
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "Failed to add file to support package: " + logfile);
            }
        }

        /// <summary>
        /// The text goes to a temp file first (UTF-8, no BOM) and the part is named after
        /// contentname. Errors are logged, not thrown.
        /// </summary>
        public void AddContent(string content, string contentname, string pathInsideZip, bool compress)
        {
            try
            {
                var tmpFile = CreateTempFile("");
                File.WriteAllText(tmpFile, content);
                _AddFileToPackage(contentname, tmpFile, pathInsideZip, _package, compress);
                File.Delete(tmpFile);
            }
            catch (Exception ex)
            {
                Log.Error("Exception in AddContent: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns a path that does not exist yet, e.g. "tmp5.tmp" at 14:30:05.123 with extension
        /// "" gives "tmp5.tmp143005123".
        /// </summary>
        public static string CreateTempFile(string extension)
        {
            var tmpFile = Path.GetTempFileName();
            var tmpFileWithExt = tmpFile + DateTime.Now.ToString("HHmmssfff") + extension;
            try
            {
                // delete the temp file because the temp names are unique and will not collide, and extension files may be written later
                File.Delete(tmpFile);
            }
            catch (Exception ex)
            {
                DebugUtil.IgnoreException(ex, "ZipUtil.CreateTempFile");
            }
            return tmpFileWithExt;
        }

        private static void _AddFileToPackage(string nameInsideZip, string tmpFile, string pathInsideZip, Package package, bool compress)
        {
            using (FileStream fileStream = File.Open(tmpFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                // Only the file name is used, so folders in nameInsideZip never reach the package.
                // E.g. "my log#2.txt" with path "logs" becomes logs\my_log_2.txt.
                string filename = Path.GetFileName(nameInsideZip);
                // '#' would start a URI fragment, and CreatePartUri does not accept a fragment in
                // a part name.
                filename = filename.Replace("#", "_");
                filename = filename.Replace(" ", "_");  // zip file does not support spaces
                pathInsideZip = pathInsideZip ?? "";        // otherwise Path.Combine in next line can fail
                filename = Path.Combine(pathInsideZip, filename);
                Uri partUriDocument = new Uri(filename, UriKind.Relative);

                Uri UriPartT = PackUriHelper.CreatePartUri(partUriDocument);
                // A part name can exist only once. Adding the same name twice throws here and the
                // caller logs it. Every part is typed text/plain.
                PackagePart packagePart = package.CreatePart(UriPartT, "text/plain", compress ? CompressionOption.Maximum : CompressionOption.NotCompressed);
                Stream stream = packagePart.GetStream();

                // Copies in 16384-byte chunks. A read or write error is logged and leaves the part
                // holding whatever was already copied.
                byte[] buffer = new byte[0x4000];
                int nRead;
                try
                {
                    while ((nRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        stream.Write(buffer, 0, nRead);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Exception in _AddFileToPackage: " + ex.Message);
                }
            }
        }

        public void Dispose()
        {
            // Close writes the package out. Clearing the field makes a second Dispose a no-op.
            if (_package != null)
            {
                _package.Close();
                _package = null;
            }
        }
    }
}
