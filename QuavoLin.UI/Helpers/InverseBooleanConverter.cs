/*
 * Negates bool values in both binding directions; anything else, including null, is handed back
 * unchanged.
 */
using System;
using System.Windows.Data;

namespace QuavoLin.UI.Helpers
{
    //Inverts boolen for binding purposes
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool booleanValue)
                return !booleanValue;
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Mirrors Convert, so a round trip returns the original bool.
            if (value is bool booleanValue)
                return !booleanValue;
            return value;
        }
    }
}
