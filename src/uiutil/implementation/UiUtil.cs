using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace com.sap.nw.nwbc.uiutil.implementation
{
    public static class UiUtil
    {
        /// <summary>
        /// Raised by FireIsRunningInRemoteAppModeChanged, which ThemeManager calls after each theme
        /// switch.
        /// </summary>
        public static event EventHandler IsRunningInRemoteAppModeChanged;

        public static void FireIsRunningInRemoteAppModeChanged()
        {
            IsRunningInRemoteAppModeChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// The bitmap encoded in format ("PNG", "BMP" or "JPG") at bitsPerPixel ("32" or "24"),
        /// as Base64.
        /// </summary>
        public static string GetBase64FromBitmap(BitmapSource bitmap, string format, string bitsPerPixel)
        {
            BitmapEncoder encoder;
            switch (format.ToUpperInvariant())
            {
                case "BMP":
                    encoder = new BmpBitmapEncoder();
                    break;
                case "JPG":
                    encoder = new JpegBitmapEncoder();
                    break;
                default:
                    encoder = new PngBitmapEncoder();
                    break;
            }
            var pixelFormat = bitsPerPixel == "24" ? PixelFormats.Bgr24 : PixelFormats.Bgra32;
            encoder.Frames.Add(BitmapFrame.Create(new FormatConvertedBitmap(bitmap, pixelFormat, null, 0)));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Renders the visual at the given dpi; a FrameworkElement at its actual size, any other
        /// visual at the bounds of its content.
        /// </summary>
        public static BitmapSource GetBitmapForVisual(Visual visual, double dpiX, double dpiY)
        {
            var element = visual as FrameworkElement;
            var size = element != null ? new Size(element.ActualWidth, element.ActualHeight) : VisualTreeHelper.GetDescendantBounds(visual).Size;
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(size.Width * dpiX / 96), (int)Math.Ceiling(size.Height * dpiY / 96), dpiX, dpiY, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }
    }
}
