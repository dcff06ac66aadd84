/*
 * Shows a bound number as text and parses edited text back to a double, falling back to "0.0" or
 * 0.0 instead of surfacing errors.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GaldaRix.Views.Converters
{
    public class StringToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                               object parameter, CultureInfo culture)
        {
            try
            {
                // ToString formats with the current culture, not the culture argument; a null
                // value throws here, and the method then returns "0.0".
                return value.ToString();
            }
            catch (Exception ex)
            {
            }
            return "0.0";
        }
        public object ConvertBack(object value, Type targetType,
                               object parameter, CultureInfo culture)
        {
            try
            {
                // Unparsable text leaves check at 0, so "abc" binds back as 0.0.
                double.TryParse(value.ToString(), out double check);
                return check;
            }
            catch
            {
            }
            return 0.0;
        }
    }
}
