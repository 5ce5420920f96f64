using System;
using System.Collections.Generic;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Media;

//
// See http://www.codeproject.com/Tips/709258/Basic-WPF-extensions-to-IEnumerable-and-to-other-W
//

namespace com.sap.nw.nwbc.uiutil.BasicWpfExtensions
{
    public static class BasicWpfExtensions
    {
        #region WPF

        /// <summary>
        /// Performs the action immediately if the element is loaded, otherwise waits until it is loaded.
        /// </summary>
        public static void DoWhenLoaded<T>(this T element, Action<T> action) where T : FrameworkElement
        {
            if (element.IsLoaded)
            {
                action(element);
            }
            else
            {
                // Declared before it is assigned so the lambda can unsubscribe itself. The action
                // then runs once even if Loaded fires again. If the element never loads, the
                // action never runs.
                RoutedEventHandler handler = null;
                handler = (sender, e) =>
                {
                    element.Loaded -= handler;
                    action(element);
                };
                element.Loaded += handler;
            }
        }

        #endregion

        /// <summary>
        /// Performs the given action on every element of the collection.
        /// The collection's elements themselves are not modified,
        /// but can be if the elements are reference objects and the
        /// given action modifies their properties.
        /// </summary>
        public static void ForEach<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
        {
            foreach (TSource entry in source)
            {
                action(entry);
            }
        }

        public static void SetToVector(this TranslateTransform translateTransform, Vector vector)
        {
            translateTransform.X = vector.X;
            translateTransform.Y = vector.Y;
        }

        public static bool IsConnectedToPresentationSource(this DependencyObject obj)
        {
            // Null when the object is not hosted in any window or other presentation source.
            return (PresentationSource.FromDependencyObject(obj) != null);
        }

        public static DependencyObject GetVisualOrLogicalParent(this DependencyObject sourceElement)
        {
            if (sourceElement == null)
                return null;

            // VisualTreeHelper accepts only visuals, so other objects use the logical tree. A
            // visual with no visual parent falls back to its logical parent.
            return sourceElement is Visual
                     ? VisualTreeHelper.GetParent(sourceElement) ?? LogicalTreeHelper.GetParent(sourceElement)
                     : LogicalTreeHelper.GetParent(sourceElement);
        }

        //
        // See https://stackoverflow.com/questions/4749766/how-can-i-sort-an-observablecollectionstring-sorting-on-insert
        //
        public static void Sort<T>(this ObservableCollection<T> collection) where T : IComparable<T>
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            // Selection sort done with Move. Only a strictly smaller item moves, and Move shifts
            // the others, so equal items keep their order. E.g. [3,1,2] becomes [1,3,2] after
            // Move(1,0), then [1,2,3] after Move(2,1). Each Move raises its own CollectionChanged.
            for (var i = 0; i < collection.Count - 1; i++)
            {
                var swappableIndex = i;
                for (var j = i + 1; j < collection.Count; j++)
                {
                    if (collection[j].CompareTo(collection[swappableIndex]) < 0)
                    {
                        swappableIndex = j;
                    }
                }

                if (swappableIndex != i)
                {
                    collection.Move(swappableIndex, i);
                }
            }
        }
    }
}
