/*
 * Binds a grid column width to a double: a non-null value becomes a pixel GridLength, and null
 * becomes half a star. ConvertBack turns a GridLength back into a double, falling back to 0.5 when
 * the text cannot be parsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace BGR.classes
{
    class CRelativeColumnValueConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// ProvideValue creates this one shared instance on first use and hands it to every XAML
        /// use.
        /// </summary>
        static CRelativeColumnValueConverter g_RelativeColumnValueConverter;

        // need this to provide it in XAML without converter member
        public CRelativeColumnValueConverter()
        {
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (g_RelativeColumnValueConverter == null)
            {
                g_RelativeColumnValueConverter = new CRelativeColumnValueConverter();
            }

            return g_RelativeColumnValueConverter;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // Unboxing requires a boxed double; any other type throws InvalidCastException.
                double fValue = (double)value;
                return new GridLength(fValue, GridUnitType.Pixel);
            }

            // default GridLength Star value
            return new GridLength(0.50f, GridUnitType.Star);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                GridLength fValue = (GridLength)value;

                String sValue = fValue.ToString();
                double fStar = 0.50d;

                // GridLength text carries a star suffix for star widths and is the word Auto for
                // auto widths, so only pixel widths parse. For example, 120 pixels yields 120.0,
                // while any star or auto width yields 0.5.
                if (!Double.TryParse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out fStar))
                {
                    fStar = 0.50d;
                }
        
                return fStar;
            }

            // default GridLength Star value
            return 0.50d;
        }
    }
}
