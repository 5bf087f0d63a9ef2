/*
 * Maps a bound bool to Visibility. True gives Visible, while false, null or any non-bool gives
 * Collapsed, which also frees the element's layout space. ConvertBack throws
 * NotSupportedException, so this converter is for one-way bindings only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace QuavoLin.UI.Helpers
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value as bool? ?? false) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
