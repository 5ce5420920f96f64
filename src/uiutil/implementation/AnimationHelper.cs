/*
 * Steps a point toward a target like a damped spring, one call per frame: the caller passes each
 * returned value and velocity into the next call until it returns false, at which point the value
 * snaps to the target and the velocity is zero.
 */
using System;
using System.Windows;

namespace com.sap.nw.nwbc.uiutil.implementation {

    public static class AnimationHelper {

        public static readonly Size SizeInfinite = new Size( Double.PositiveInfinity, Double.PositiveInfinity );

        public static bool Animate( Point currentValue, Vector currentVelocity, Point targetValue, double attractionFator, double dampening, double terminalVelocity, double minValueDelta, double minVelocityDelta, out Point newValue, out Vector newVelocity ) {

            var targetDelta = Subtract( targetValue, currentValue );
            // Motion continues while either the remaining distance or the speed is above its
            // threshold.
            if( targetDelta.Length > minValueDelta || currentVelocity.Length > minVelocityDelta ) {
                newVelocity = currentVelocity * ( 1.0 - dampening );
                newVelocity = newVelocity + ( targetDelta * attractionFator );

                if( currentVelocity.Length > terminalVelocity ) {
                    // The scale is based on the incoming speed, not the new one. For example, with
                    // a terminal velocity of 10 and a current speed of 20, the new velocity is
                    // halved.
                    newVelocity = newVelocity * ( terminalVelocity / currentVelocity.Length );
                }

                newValue = currentValue + newVelocity;

                return true;
            }

            newValue = targetValue;
            newVelocity = new Vector();

            return false;
        }

        public static Vector Subtract( this Point point, Point other ) {
            return new Vector( point.X - other.X, point.Y - other.Y );
        }
    }
}
