using System;
using System.Windows;
using System.Windows.Controls;

namespace com.sap.nw.nwbc.uiutil.implementation
{
    /// <summary>
    /// this little internal helper class is mainly used for code reuse. It's ridiculous how much code we need to do this job.
    /// </summary>
    internal static class SnappedUtil
    {
        /// <summary>
        /// returns a size with a width and height that are pixel-rounded up
        /// </summary>
        internal static Size CeilingSize(Size size)
        {
            return new Size(Math.Ceiling(size.Width), Math.Ceiling(size.Height));
        }

        /// <summary>
        /// The (long) cast truncates toward zero, so a fractional value is judged by its integer
        /// part; callers pass values already rounded up.
        /// </summary>
        private static bool IsEven(double value)
        {
            long remainder;
            Math.DivRem((long)value, 2L, out remainder);
            return remainder == 0L;
        }

        /// <summary>
        /// returns a size with a width and height that are pixel-rounded up and an even number
        /// </summary>
        internal static Size EvenCeilingSize(Size size, bool doWidth, bool doHeight)
        {
            // Each axis is evened only when its flag is set; the other axis stays at its plain
            // ceiling.
            var retVal = CeilingSize(size);
            double width = retVal.Width;
            double height = retVal.Height;

            // Bumping an odd ceiling by one keeps the size even, e.g. 13.2 rounds to 14 and stays,
            // while 14.5 rounds to 15 and becomes 16.
            if (doHeight && !IsEven(retVal.Height))
            {
                height += 1.0;
            }

            if (doWidth && !IsEven(retVal.Width))
            {
                width += 1.0;
            }

            return new Size(width, height);
        }
    }

    /// <summary>
    ///  This class is basically a Grid whose only purpose is to round it's size to whole numbers during layout, so that descendant UIElements don't wind up in frational pixel positions.
    /// This in turn minimizes the blurring effect that is caused by the DPI scaling by Windows.
    ///
    /// Why did I pick the Grid class?
    /// 
    /// The reason is that those high-level content control (Page, Window, UserControl, etc.) measure/arrange their contents like a Grid,
    /// so we can be reasonably sure to be snapped along with the content we adorn.
    /// </summary>
    public class SnappedElement : Grid
    {
        /// <summary>
        /// seperating this calcualtion from the core MeasureOverride method aids customization
        /// </summary>
        virtual internal Size CeilingSize(Size size)
        {
            return SnappedUtil.CeilingSize(size);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Exactly one child is required, so an empty element throws here too, not only one
            // with several children.
            if (this.Children.Count != 1)
            {
                throw new System.Data.ConstraintException("SnappedElement allows only one child, not " +
                                                          this.Children.Count);
            }

            this.Children[0].Measure(constraint);
            // Rounding the desired size up, e.g. 100.4 by 20.0 to 101 by 20, keeps the parent
            // placing this element on whole units.
            return this.CeilingSize(this.Children[0].DesiredSize);
        }
    }

    /// <summary>
    /// because we round the contents' sizes up, unused space (slack) can remain after arrangment. Because this helper simply centers the children within the available space, it minimizes the slakc
    /// </summary>
    public class SnappedCenterPositioningHelper : SnappedElement
    {
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            for (int i = 0, n = this.Children.Count; i < n; ++i)
            {
                var child = this.Children[i];
                var size = child.DesiredSize;
                var origin = new Point();

                // Children that are not FrameworkElements get no margin and keep origin 0,0 with
                // their desired size.
                var fe = child as FrameworkElement;
                var margin = fe?.Margin ?? default(Thickness);

                if (fe != null && fe.HorizontalAlignment == HorizontalAlignment.Center)
                    origin.X = Math.Ceiling((arrangeSize.Width - size.Width) / 2.0 + margin.Left - margin.Right);

                if (fe != null && fe.VerticalAlignment == VerticalAlignment.Center)
                    origin.Y = Math.Ceiling((arrangeSize.Height - size.Height) / 2.0 + margin.Top - margin.Bottom);

                double width = size.Width;
                double height = size.Height;
                if (fe != null && fe.HorizontalAlignment == HorizontalAlignment.Stretch)
                    width = Math.Ceiling(arrangeSize.Width);

                if (fe != null && fe.VerticalAlignment == VerticalAlignment.Stretch)
                    height = Math.Ceiling(arrangeSize.Height);

                var rc = new Rect(origin, new Size(width, height));
                child.Arrange(rc);
            }

            // The full arrange size is reported back unchanged, whatever space the children used.
            return arrangeSize;
        }
    }
}
