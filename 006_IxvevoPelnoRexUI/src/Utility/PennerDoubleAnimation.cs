using System;

namespace Ixvevo.PelnoRex.UI.Utility
{
    /// <summary>
    /// Robert Penner's easing equations. Each takes the elapsed time t, the start value b, the
    /// change c and the duration d, and gives the value at t.
    /// </summary>
    public static class PennerDoubleAnimation
    {
        /// <summary>
        /// The equations by name, as PennerDoubleAnimationTypeConverter reads them from text.
        /// </summary>
        public enum Equations
        {
            Linear,
            QuadEaseInOut,
            SineEaseIn,
            QuartEaseIn
        }

        public static double Linear(double t, double b, double c, double d)
        {
            return c * t / d + b;
        }

        /// <summary>
        /// Accelerates over the first half and decelerates over the second.
        /// </summary>
        public static double QuadEaseInOut(double t, double b, double c, double d)
        {
            t /= d / 2;
            if (t < 1)
            {
                return c / 2 * t * t + b;
            }
            t -= 1;
            return -c / 2 * (t * (t - 2) - 1) + b;
        }

        public static double SineEaseIn(double t, double b, double c, double d)
        {
            return -c * Math.Cos(t / d * (Math.PI / 2)) + c + b;
        }

        public static double QuartEaseIn(double t, double b, double c, double d)
        {
            t /= d;
            return c * t * t * t * t + b;
        }
    }
}
