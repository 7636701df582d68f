using System;
using System.Windows;

namespace BGR.classes.utils
{
    public class common
    {
        /// <summary>
        /// Rounds half away from zero: 2.5 gives 3, -2.5 gives -3.
        /// </summary>
        public static int roundToInt(double fValue)
        {
            return (int)Math.Round(fValue, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Height of the primary monitor in device independent units, the unit of Window.Height.
        /// </summary>
        public static double GetMonitorHeight()
        {
            return SystemParameters.PrimaryScreenHeight;
        }
    }
}
