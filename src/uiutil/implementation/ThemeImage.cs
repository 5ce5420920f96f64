/*
 * Shows WPF images whose paths are resolved against the asset folder of the active theme inside
 * the NwbcThemes resource assembly. Shared static state holds three URIs for the current theme and
 * a list of weak references to every constructed instance. The static constructor points them at
 * the default theme, and SwitchTheme later rebuilds them and walks the list so each live image
 * reloads from the new theme's folder. Loading falls back to the default theme's copy of an image
 * when the themed one fails.
 */
namespace com.sap.nw.nwbc.uiutil.implementation
{
    using System.Windows;
    using com.sap.nw.nwbc.util.trace;
    using System.Collections.Generic;
    using System.Windows.Automation.Peers;
    using System;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using System.Windows.Controls;
    using System.Windows.Data;
    using com.sap.nw.nwbc.model.data;
    using com.sap.nw.nwbc.util;
    using com.sap.nw.nwbc.config;

    public class ThemeImage : Image
    {
        /// <summary>
        /// Starts empty, so the first SwitchTheme call with any nonempty name does the full
        /// refresh, even for the default theme.
        /// </summary>
        static string _previousThemename = "";
        /// <summary>
        /// Weak references let images be collected while still registered; SwitchTheme prunes the
        /// dead entries.
        /// </summary>
        static readonly LinkedList<WeakReference> __AllThemeImagesInUse = new();
        public static string DefaultTheme = CfgUtil.AppsInLightMode() ? "QuartzLight" : "QuartzDark";

        /// <summary>
        /// Kept fixed to the default theme as the fallback location in GetSourceFromRelativePath.
        /// </summary>
        private static readonly Uri DefaultBase = new("pack://application:,,,/NwbcThemes;component/" + DefaultTheme + "/assets/");

        static Uri Base;
        static Uri RelativeBase;
        static Uri ThemeRoot;

        /// <summary>
        /// Inherits lets descendant elements pick up the value; the callback turns each new value
        /// into a loaded Source.
        /// </summary>
        public static readonly DependencyProperty RelativeSourceProperty = DependencyProperty.Register("RelativeSource", typeof(String), typeof(ThemeImage),
              new FrameworkPropertyMetadata("")
              {
                  AffectsRender = true,
                  AffectsMeasure = true,
                  Inherits = true,
                  PropertyChangedCallback = OnRelativeSourcePropertyChanged
              });

        /// <summary>
        /// Sets Base before any instance or static helper can resolve a path.
        /// </summary>
        static ThemeImage()
        {
            UpdateBase(DefaultTheme);
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return null;
        }

        // This method is called whenever a theme change happens
        internal static void SwitchTheme(string newThemeName)
        {
            // A repeated name skips the walk; string Equals here is ordinal and case-sensitive.
            if (_previousThemename.Equals(newThemeName))
            {
                return;
            }

            _previousThemename = newThemeName;
            // Captured before UpdateBase so the old prefix can be cut from existing image URLs
            // below.
            var old = Base;
            UpdateBase(newThemeName);

            // make safe copy of current active image list.
            var all = new LinkedList<WeakReference>(__AllThemeImagesInUse);
            foreach (WeakReference item in all)
            {
                // make the WeakReference into safe ref to avid change while we deal with it...
                ThemeImage img = null;
                // protect against race conditions.
                if (item.IsAlive)
                {
                    img = item.Target as ThemeImage;
                }

                if (img == null)
                {
                    // remove from efficiency list. since no target to repaint
                    __AllThemeImagesInUse.Remove(item);
                    continue;
                }

                // Images without RelativeSource are skipped, so a Source set directly is left on
                // the old theme.
                if (img.RelativeSource == null || img.RelativeSource.Equals(string.Empty))
                {
                    continue;
                }

                if (img is WcIconImage)
                {
                    // Pushing the bound value again lets the property callback reload the image.
                    var bindExpression = BindingOperations.GetBindingExpression(img, RelativeSourceProperty);
                    if (bindExpression != null)
                    {
                        bindExpression.UpdateTarget();
                    }
                }

                var animatedSource = ImageBehavior.GetAnimatedSource(img);
                if (animatedSource != null && !animatedSource.Equals(string.Empty))
                {
                    // reset and set again, this reloads the image.
                    ImageBehavior.SetAnimatedSource(img, null);
                    ImageBehavior.SetAnimatedSource(img, animatedSource);
                    continue;
                }

                if (img.Source is not BitmapImage imageSource)
                {
                    continue;
                }

                // Example: old Base ".../QuartzLight/assets/" and URL
                // ".../QuartzLight/assets/icons/x.png" give "icons/x.png", then resolved under the
                // new Base.
                var oldUrl = imageSource.UriSource.AbsoluteUri;
                if (!oldUrl.StartsWith(old.AbsoluteUri))
                {
                    continue;
                }

                var relUrl = oldUrl.Substring(old.AbsoluteUri.Length);
                img.Source = GetSourceFromRelativePath(relUrl);
            }
        }

        public ThemeImage()
        {
            // AddFirst puts the newest image first; entries leave the list only once their target
            // is gone.
            __AllThemeImagesInUse.AddFirst(new WeakReference(this));
        }

        private static void UpdateBase(string newTheme)
        {
            // The trailing slash matters: resolving "a.png" against it appends, while without it
            // the last segment would be replaced.
            Base = new Uri("pack://application:,,,/NwbcThemes;component/" + newTheme + "/assets/");
            RelativeBase = new Uri("/NwbcThemes;component/" + newTheme + "/assets/", UriKind.Relative);
            ThemeRoot = new Uri("/NwbcThemes;component/" + newTheme + "/", UriKind.Relative);
        }

        public static Uri GetThemeBase()
        {
            return Base;
        }

        public static BitmapSource GetSourceFromRelativePath(string relativePath)
        {
            if (!relativePath.IsSet())
            {
                return null;
            }

            // Standard URI resolution: a path starting with "/" drops the theme folder and
            // resolves from the pack root.
            Uri uriSource = new Uri(Base, relativePath);
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.UriSource = uriSource;
                image.EndInit();
                // Frozen bitmaps can be shared across threads and cannot be changed afterwards.
                image.Freeze();
                return image;
            }
            catch (Exception ex)
            {
                // A missing icon in a non-default theme is expected and only warned about; the
                // full exception is logged only when the URI names the default theme.
                if (!uriSource.AbsoluteUri.Contains("/" + DefaultTheme + "/"))
                {
                    Log.Warn("No themed imaged for: " + uriSource + " : " + ex.Message);
                }
                else
                {
                    Log.LogException(ex, "Failed to load image from resources: " + uriSource);
                }

                // The fallback sits outside the try, so it is neither frozen nor guarded.
                Uri defaultUri = new Uri(DefaultBase, relativePath);
                return new BitmapImage(defaultUri);
            }
        }

        public static Uri GetUriSourceFromRelativePath(string relativePath)
        {
            if (!relativePath.IsSet())
            {
                return null;
            }

            return new Uri(Base, relativePath);
        }

        public static Uri GetRelativeUriSourceFromRelativePath(string relativePath)
        {
            if (!relativePath.IsSet())
            {
                return null;
            }

            // Joined as text, not resolved, so relativePath should not start with "/" or the
            // result holds a double slash.
            var relativeUri = RelativeBase.OriginalString + relativePath;
            return new Uri(relativeUri, UriKind.Relative);
        }

        public static Uri GetThemeRootUriSourceFromRelativePath(string relativePath)
        {
            if (!relativePath.IsSet())
            {
                return null;
            }

            var relativeUri = ThemeRoot.OriginalString + relativePath;
            return new Uri(relativeUri, UriKind.Relative);
        }

        public string RelativeSource
        {
            get { return (string)GetValue(RelativeSourceProperty); }
            set { SetValue(RelativeSourceProperty, value); }
        }

        static void OnRelativeSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var img = (ThemeImage)obj;
                // Null clears the image, while an empty string leaves the current Source in place.
                if (e.NewValue == null)
                {
                    img.Source = null;
                }
                else
                {
                    if (((string)e.NewValue).Equals(string.Empty))
                    {
                        return;
                    }

                    img.Source = GetSourceFromRelativePath((string)e.NewValue);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a wrong cast, is swallowed and the image keeps its
                // previous Source.
                DebugUtil.IgnoreException(ex, ""); // This shouldn't occur in normal operation, but is not showstopper if it ever does, should not be presented to user.
            }
        }
    }

    /// <summary>
    /// SwitchTheme refreshes the RelativeSource binding of this subclass before reloading.
    /// </summary>
    class WcIconImage : ThemeImage
    {
    }
}
