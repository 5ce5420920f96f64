using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using com.sap.nw.nwbc.model.node;
using com.sap.nw.nwbc.model.runtime;
using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.trace;
using com.sap.nw.nwbc.util.win32;

using Bitmap = System.Drawing.Bitmap;
using Icon = System.Drawing.Icon;

namespace com.sap.nw.nwbc.uiutil.implementation {

    public static class ExtensionMethods {

        /// <summary>
        /// IsNewWindowMode checks if the node is new window mode or not.
        /// </summary>
        /// <param name="node">the source Node</param>
        /// <remarks>Static extension method</remarks>
        public static bool IsNewWindowMode( this Node node ) {
            // A null node counts as not opening in a new window.
            return node != null && ( node.NavigationMode == LsapiNavMode.NewWindow ||
                                     node.NavigationMode == LsapiNavMode.NewExternalWindow ||
                                     node.NavigationMode == LsapiNavMode.NewExternalWindowForTCodeWithoutTransaction ||
                                     node.NavigationMode == LsapiNavMode.NewExternalWindowForTransactionalTCode );
        }

        /// <summary>
        /// FilterChildren gets children of "parent" with the given filter "flags".
        /// </summary>
        /// <param name="parent">the source Node</param>
        /// <param name="flags">flags for filtering the nodes</param>
        /// <remarks>Static extension method</remarks>
        public static async Task<IList<Node>> FilterChildren( this Node parent, FilterFlags flags ) {

            var filtered = new List<Node>();

            if( parent != null ) {
                // The caller's flags only remove children; with no flags set every non-null child
                // is returned in original order.
                var children = await parent.GetChildren();
                if( children != null ) {
                    foreach( var child in children ) {
                        if( child == null ) {
                            // Null entries are logged and skipped instead of being returned.
                            Log.Error( "<null> child in children of: ", parent );
                        } else if( ( flags & FilterFlags.Hidden ) == 0 || !child.IsHidden ) {
                            if( ( flags & FilterFlags.RarelyUsed ) == 0 || !child.IsRarelyUsed ) {
                                filtered.Add( child );
                            }
                        }
                    }
                }
            }

            // Always a new list, empty when parent or its children are null.
            return filtered;
        }

        internal static string Url( this Cookie cookie, string url ) {

            Uri uri = null;
            // Any parse failure is only logged at verbose level and never propagates to the
            // caller.
            try {
                uri = new Uri( url );
            } catch {
                Log.Verbose( "Cookie Url is not a valid uri => ", url );
            }

            var builder = new System.Text.StringBuilder();
            // The scheme follows the cookie's Secure flag, not the scheme of the given url.
            builder.Append( cookie.Secure ? "https://" : "http://" );
            // When the given url cannot be parsed, the cookie's own domain is used as the host
            // instead.
            builder.Append( uri != null ? uri.Host : cookie.Domain );
            if( cookie.Port.IsSet() ) {
                // Cookie.Port keeps the quotes of the Port attribute, e.g. "8080" in quotes.
                builder.Append( ":" + cookie.Port.Trim( '"' ) );
            }
            // An empty cookie path falls back to the root so the URL always ends with a path
            // segment.
            builder.Append( cookie.Path.Length > 0 ? cookie.Path : "/" );

            return builder.ToString();
        }

        /// <summary>
        /// RaiseEvent raises the given event handler with the given source.
        /// </summary>
        /// <param name="eventHandler">the source Event Handler</param>
        /// <param name="source">the source object</param>
        /// <remarks>Static extension method</remarks>
        public static void RaiseEvent( this EventHandler eventHandler, object source ) {
            RaiseEvent( eventHandler, source, EventArgs.Empty );
        }

        /// <summary>
        /// RaiseEvent raises the given event handler with the given source &amp; event arguments.
        /// </summary>
        /// <param name="eventHandler">the source Event Handler</param>
        /// <param name="source">the source object</param>
        /// <param name="args">the class that contains the event data</param>
        /// <remarks>Static extension method</remarks>
        public static void RaiseEvent( this EventHandler eventHandler, object source, EventArgs args ) {
            eventHandler?.Invoke( source, args );
        }

        /// <summary>
        /// HasFlag extension method for enum to help out with .Net 4.0
        /// </summary>
        /// <typeparam name="T">the T type</typeparam>
        /// <param name="e">the Enum type</param>
        /// <param name="flag">the given flag</param>
        /// <returns>boolean value</returns>
        public static bool HasFlag<T>( this Enum e, T flag ) {
            // Both values are unboxed as int, so this only works for enums whose underlying type
            // is int; any other underlying type throws InvalidCastException.
            var value = ( int )( object )e;
            var flagValue = ( int )( object )flag;
            // True when any bit of the flag is set, not all of them; a zero flag always gives
            // false.
            return ( value & flagValue ) != 0;
        }

        public static ImageSource ToImageSource( this Icon icon ) {
            var bitmap = icon.ToBitmap();
            var hBitmap = bitmap.GetHbitmap();
            // The HBITMAP is a copy, so the GDI+ bitmap is no longer needed.
            bitmap.Dispose();
            // CreateBitmapSourceFromHBitmap copies the pixels, so the handle can be deleted right
            // after this call.
            ImageSource wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap( hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions() );
            // The HBITMAP from GetHbitmap is a GDI handle that must be released here, otherwise
            // every conversion would leak one handle.
            if( !Native.DeleteObject( hBitmap ) ) {
                throw new Win32Exception();
            }
            return wpfBitmap;
        }

        public static void AddPropertyChangeHandler<T>( this T instance, DependencyProperty property, EventHandler handler ) where T : DependencyObject {
            AddPropertyChangeHandler( instance, property, handler, typeof( T ) );
        }

        public static void AddPropertyChangeHandler<T>( this T instance, DependencyProperty property, EventHandler handler, Type targetType ) where T : DependencyObject {
            // The descriptor is looked up for targetType, which defaults to the static type T
            // rather than the runtime type of the instance.
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty( property, targetType ).AddValueChanged( instance, handler );
        }

        public static void RemovePropertyChangeHandler<T>( this T instance, DependencyProperty property, EventHandler handler ) where T : DependencyObject {
            RemovePropertyChangeHandler( instance, property, handler, typeof( T ) );
        }

        public static void RemovePropertyChangeHandler<T>( this T instance, DependencyProperty property, EventHandler handler, Type targetType ) where T : DependencyObject {
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty( property, targetType ).RemoveValueChanged( instance, handler );
        }

        internal static int ToInt32Unchecked( this IntPtr value ) {
            // Truncates to the low 32 bits without an overflow check, so large 64-bit pointer
            // values wrap instead of throwing.
            return ( int )value.ToInt64();
        }

        public static string ToPrettySize( this long value, int decimalPlaces = 0 ) {
            // Constants
            const long kb = 1024;
            const long mb = 1048576;
            const long gb = 1073741824;
            const long tb = 1099511627776;

            // Round to specified number of decimal places for better display
            var bytesTb = Math.Round( value / ( double )tb, decimalPlaces );
            var bytesGb = Math.Round( value / ( double )gb, decimalPlaces );
            var bytesMb = Math.Round( value / ( double )mb, decimalPlaces );
            var bytesKb = Math.Round( value / ( double )kb, decimalPlaces );

            // Select the highest value which is larger than 1
            var size = bytesTb > 1 ? $"{bytesTb} TB" :
                        bytesGb > 1 ? $"{bytesGb} GB" :
                        bytesMb > 1 ? $"{bytesMb} MB" :
                        bytesKb > 1 ? $"{bytesKb} KB" :
                        $"{Math.Round( ( double )value, decimalPlaces )} B";

            return size;
        }
    }
}
