/*
 * Declares an attached ImageSource property for Image elements whose change callback copies each
 * new value into the image's Source, so setting or binding AnimatedSource decides what the image
 * shows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace com.sap.nw.nwbc.model.data
{
    /// <summary>
    /// The attached property AnimatedSource: an image shows the source it is set to.
    /// </summary>
    public static class ImageBehavior
    {
        public static readonly DependencyProperty AnimatedSourceProperty = DependencyProperty.RegisterAttached("AnimatedSource", typeof(ImageSource), typeof(ImageBehavior),
            new PropertyMetadata(null, OnAnimatedSourceChanged));

        public static ImageSource GetAnimatedSource(Image image)
        {
            return (ImageSource)image.GetValue(AnimatedSourceProperty);
        }

        public static void SetAnimatedSource(Image image, ImageSource value)
        {
            image.SetValue(AnimatedSourceProperty, value);
        }

        /// <summary>
        /// Runs on every change, a reset to null included, which clears Source; the cast takes obj
        /// to be an Image, as the typed accessors ensure.
        /// </summary>
        private static void OnAnimatedSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((Image)obj).Source = (ImageSource)e.NewValue;
        }
    }
}
