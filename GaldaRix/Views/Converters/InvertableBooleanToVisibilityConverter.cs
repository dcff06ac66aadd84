/*
 * Maps a bool to Visibility, with a ConverterParameter of "Normal" or "Inverted" choosing the
 * direction. The mapping is one-way, since ConvertBack returns null.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace GaldaRix.Views.Converters
{
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class InvertableBooleanToVisibilityConverter : IValueConverter
    {
        enum Parameters
        {
            Normal, Inverted
        }
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter must be exactly "Normal" or "Inverted"; anything else, or a null
            // parameter, throws from Enum.Parse.
            var mode = (Parameters)Enum.Parse(typeof(Parameters), (string)parameter);
            // A null value ends Collapsed in both modes: Normal keeps false, while Inverted
            // presets true, which then inverts to Collapsed.
            bool boolean = false;
            if (mode == Parameters.Inverted)
                boolean = true;
            if (value != null)
                boolean = (bool)value;

            if (mode == Parameters.Inverted)
                return !boolean ? Visibility.Visible : Visibility.Collapsed;
            return boolean ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType,
             object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
