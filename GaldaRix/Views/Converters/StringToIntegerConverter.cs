/*
 * Shows a bound integer as text and converts edited text back to an Int32, using "0" or 0 when a
 * conversion fails.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GaldaRix.Views.Converters
{
    public class StringToIntegerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                               object parameter, CultureInfo culture)
        {
            try
            {
                return value.ToString();
            }
            catch (Exception ex)
            {
            }
            return "0";
        }
        public object ConvertBack(object value, Type targetType,
                               object parameter, CultureInfo culture)
        {
            try
            {
                // Convert.ToInt32 accepts only whole-number text within Int32 range; "12.5", "abc"
                // or "3000000000" throw, and the catch returns 0.
                return System.Convert.ToInt32(value.ToString());
            }
            catch
            {
            }
            return 0;
        }
    }
}
