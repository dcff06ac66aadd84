/*
 * Binds an integer selection index to a group of check controls. Each control's ConverterParameter
 * holds its own index: Convert marks the control checked when the two match, and ConvertBack
 * writes that index back only when the control becomes checked.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GaldaRix.Views.Converters
{
    public class IntToBoolConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                int index = (int)value;
                int indexTarget;
                // An unparsable parameter leaves indexTarget at 0, so a bound value of 0 then
                // converts to true. A null parameter or a non-int value throws, and the catch
                // returns false.
                int.TryParse(parameter.ToString(), out indexTarget);
                if (indexTarget == index)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            bool isChecked = (bool)value;
            int indexTarget;
            int.TryParse(parameter.ToString(), out indexTarget);
            // Unchecking returns Binding.DoNothing, so the source keeps the index written by
            // whichever control was checked.
            if (isChecked)
            {
                return indexTarget;
            }
            else
                return Binding.DoNothing;
        }
    }
}
