/*
 * Converts a bound double using a string parameter. A plain number is added to the value, and a
 * "%"-prefixed number reduces the value by that percentage.
 */
using System;
using System.Windows.Data;

namespace QuavoLin.UI.Helpers
{
    public class AddConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double number && parameter is string offsetText)
            {
                if (offsetText.StartsWith("%"))
                {
                    // Every "%" is removed before parsing. For example, value 200 with parameter
                    // "%25" gives 200 - 200 * 0.25 = 150.
                    if (double.TryParse(offsetText.Replace("%", ""), out var percentOffset))
                    {
                        return number - (number * (percentOffset / 100.0));
                    }
                }
                else if (double.TryParse(offsetText, out var offset))
                {
                    return number + offset;
                }
            }

            // A non-double value, a non-string parameter or text that does not parse returns the
            // input unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only.
            throw new NotSupportedException();
        }
    }
}
