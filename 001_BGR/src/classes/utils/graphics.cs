using System;
using System.Linq;
using System.Windows;

namespace BGR.classes.utils
{
    public class graphics
    {

        /// <summary>
        /// correcting rectangle, so that the width/height got a positive value
        /// </summary>
        /// <param name="rectangle"></param>
        /// <returns></returns>
        public static System.Windows.Rect correctRectangle(System.Windows.Rect rectangle)
        {
            // A negative height moves Y to the other edge and flips the sign. Example: Y=10,
            // Height=-4 gives Y=6, Height=4.
            if (rectangle.Height < 0)
            {
                rectangle.Y = rectangle.Y + rectangle.Height;
                rectangle.Height = -rectangle.Height;
            }

            if (rectangle.Width < 0)
            {
                rectangle.X = rectangle.X + rectangle.Width;
                rectangle.Width = -rectangle.Width;
            }

            return rectangle;
        }


        /// <summary>
        /// cuts the given value to the given range
        /// </summary>
        /// <param name="value"></param>
        /// <param name="r1"></param>
        /// <param name="r2"></param>
        /// <returns></returns>
        public static double cutdoubleValueToRange(double value, double r1, double r2)
        {
            // Math.Max is applied last, so if r1 > r2 the result is always r1. Example: value 5 in
            // [0, 3] gives 3.
            return Math.Max(r1, Math.Min(value, r2));
        }

        /// <summary>
        /// Cuts the given value to the given range
        /// </summary>
        /// <param name="value"></param>
        /// <param name="x1"></param>
        /// <param name="x2"></param>
        /// <returns></returns>
        public static int cutIntValueToRange(int value, int x1, int x2)
        {
            return Math.Max(x1, Math.Min(value, x2));
        }

        /// <summary>
        /// Cuts the given point to the given rectangle.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="x1">The x1.</param>
        /// <param name="y1">The y1.</param>
        /// <param name="x2">The x2.</param>
        /// <param name="y2">The y2.</param>
        public static void cutPointToRect(ref Point point, double x1, double y1, double x2, double y2)
        {
            // Bounds are inclusive. The point is a struct passed by ref, so the caller's value is
            // changed in place.
            point.X = cutdoubleValueToRange(point.X, x1, x2);
            point.Y = cutdoubleValueToRange(point.Y, y1, y2);
        }
    }
}
