using System;
using System.Collections.Generic;

using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace com.sap.nw.nwbc.uiutil.BasicWpfExtensions
{
    /// <summary>
    /// Extensions to simplify working with WPF
    /// </summary>
    public static class BasicWpfExtensions
    {
        /// <summary>
        /// The provided <paramref name="action"/> will be called when the given <paramref name="element"/> is loaded.
        /// If the <paramref name="element"/> is already loaded at call time the action is invoked immediately.
        /// </summary>
        /// <param name="element">The element whose readiness is checked.</param>
        /// <param name="action">The action that will be called when the <paramref name="element"/> is loaded/ready.</param>
        public static void DoWhenLoaded<T>(this T element, Action<T> action) where T : FrameworkElement
        {
            // If the element is already loaded, the action runs synchronously on the calling
            // thread. Otherwise it runs once, on the first Loaded event, because the handler
            // removes itself. If the element never loads, the element keeps the handler and action
            // referenced.
            if (element.IsLoaded)
            {
                // already ready
                action.Invoke(element);
            }
            else
            {
                // not yet ready: need to listen for the loaded event
                RoutedEventHandler handler = null;
                handler = (sender, e) =>
                {
                    element.Loaded -= handler;
                    action.Invoke(element);
                };
                element.Loaded += handler;
            }
        }

        /// <summary>
        /// Returns a Task that completes when the provided <paramref name="element"/> has been loaded.
        /// See also <seealso cref="DoWhenLoaded"/> if you don't want to use the returned <see cref="Task"/>.
        /// </summary>
        /// <param name="element">The element whose readiness is checked.</param>
        /// <returns>A <see cref="Task"/> that completes when the <paramref name="element"/> is loaded/ready.</returns>
        public static Task WaitForLoaded(this FrameworkElement element)
        {
            var tcs = new TaskCompletionSource<object>();
            RoutedEventHandler handler = null;
            handler = (s, e) =>
            {
                element.Loaded -= handler;
                tcs.SetResult(null); // "completed without result". Result is not needed here.
            };
            // The handler is attached before IsLoaded is checked, so a Loaded event raised in
            // between cannot be missed.
            element.Loaded += handler;

            // In case the load event was already fired before attaching the handler...
            if (element.IsLoaded)
            {
                // The handler is detached first so it cannot call SetResult a second time, which
                // would throw.
                element.Loaded -= handler;
                tcs.SetResult(null);
            }

            return tcs.Task;
        }

        #region Helper methods
        /// <summary>
        /// Runs eagerly, in enumeration order. For a List&lt;T&gt;, the instance method
        /// List&lt;T&gt;.ForEach still takes precedence.
        /// </summary>
        public static void ForEach<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
        {
            foreach (var item in source)
            {
                action.Invoke(item);
            }
        }

        public static void SetToVector(this System.Windows.Media.TranslateTransform translateTransform, Vector vector)
        {
            translateTransform.X = vector.X;
            translateTransform.Y = vector.Y;
        }
        public static bool IsConnectedToPresentationSource(this DependencyObject obj)
        {
            // True only while the object is hosted in a presentation source such as a window.
            return PresentationSource.FromDependencyObject(obj) != null;
        }
        /// <summary>
        /// Returns the Parent in the visual tree or logical tree. if the element is not connected to the visual
        /// tree it returns the parent on the logical tree. if the element is not part of both the visual tree and
        /// the logical tree it returns null.
        /// </summary>
        /// <remarks>
        /// The logical tree is the tree you build with XAML and contains xaml elements that derive from FrameworkElement.
        /// A sample for such an element is the Button with it's Content property holding the content (which is maybe the string
        /// "OK" although it doesn't have to be). But the string isn't a visual element.
        /// If you later apply a template to the Button it will expand the tree with additional elements that are part of an inner
        /// visual tree.
        /// It allows you for example to define a Button with a Content that is not only a string but may be something as complex
        /// as a large UserControl with Image, Texts, etc.
        /// Since the FrameworkElements that belong to the styling will be deemed visual elements and will not be part of the logical
        /// tree. But always all visual elements are connected to the logical tree, either directly, or indirectly.
        /// GetParent aceeses the Visual tree first. If it cannot find a parent there, it uses the Parent that exists in the logical
        /// tree (accessible via methods of the LogicalTreeHelper)
        /// </remarks>
        public static DependencyObject GetVisualOrLogicalParent(this DependencyObject sourceElement)
        {
            if (sourceElement == null)
                return null;

            DependencyObject resultElement;

            // VisualTreeHelper.GetParent throws for objects that are not visuals, such as content
            // elements, so those go straight to the logical tree.
            if (sourceElement is Visual)
                resultElement = VisualTreeHelper.GetParent(sourceElement) ?? LogicalTreeHelper.GetParent(sourceElement);
            else
                resultElement = LogicalTreeHelper.GetParent(sourceElement);

            return resultElement;
        }
        #endregion helper methods

        /// <summary>
        /// In-place selection sort using Move, so bound views get one move notification per swap.
        /// It is O(n²) and not stable. Empty and single-item collections are left unchanged. A null
        /// item makes CompareTo throw.
        /// </summary>
        public static void Sort<T>(this System.Collections.ObjectModel.ObservableCollection<T> collection) where T : IComparable<T>
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            for (int i = 0; i < collection.Count - 1; i++)
            {
                int minIndex = i;

                for (int j = i + 1; j < collection.Count; j++)
                {
                    if (collection[j].CompareTo(collection[minIndex]) < 0)
                    {
                        minIndex = j;
                    }
                }

                if (minIndex != i)
                {
                    // Move shifts the items from i to minIndex-1 down by one. The unsorted tail
                    // keeps the same items, so later passes stay correct.
                    collection.Move(minIndex, i);
                }
            }
        }

    }
}
