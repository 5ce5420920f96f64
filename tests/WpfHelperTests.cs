/*
 * Covers Animate, which steps a point toward a target and returns false once it stops, and the
 * Sort extension for ObservableCollection.
 */
using System.Collections.ObjectModel;
using System.Windows;
using com.sap.nw.nwbc.uiutil.BasicWpfExtensions;
using com.sap.nw.nwbc.uiutil.implementation;
using Xunit;

namespace UiUtil.Tests
{
    public class WpfHelperTests
    {
        [Fact]
        public void AnimateMovesTowardTheTargetAndStopsThere()
        {
            var position = new Point(0, 0);
            var velocity = new Vector(0, 0);
            var target = new Point(100, 0);
            var steps = 0;
            Point next;
            Vector nextVelocity;

            Assert.True(AnimationHelper.Animate(position, velocity, target, 0.1, 0.2, 50, 0.5, 0.5, out next, out nextVelocity));
            // With these arguments the first step covers 10 of the 100 units to the target.
            Assert.Equal(new Point(10, 0), next);

            // Each step's outputs feed the next call; the 1000-step cap fails the test instead of
            // looping forever.
            while (AnimationHelper.Animate(position, velocity, target, 0.1, 0.2, 50, 0.5, 0.5, out position, out velocity))
            {
                Assert.True(++steps < 1000);
            }

            Assert.Equal(target, position);
            Assert.Equal(new Vector(0, 0), velocity);
        }

        [Fact]
        public void SortOrdersAnObservableCollection()
        {
            var items = new ObservableCollection<int> { 5, 3, 9, 1, 3 };

            // Sort works in place, ascending, and keeps both 3s.
            items.Sort();

            Assert.Equal(new[] { 1, 3, 3, 5, 9 }, items);
        }
    }
}
