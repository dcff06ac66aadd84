/*
 * Counts the family types currently shown by the search filter.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using GaldaRix.FamilyBrowser.Model;

namespace GaldaRix.FamilyBrowser.ViewModel
{
    public class IsSearchingCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a ReadOnlyObservableCollection of objects gets counted, e.g. three types with
            // two marked Visible gives 2; any other value gives 0.
            if (value is ReadOnlyObservableCollection<object> itemsSource)
            {
                return itemsSource.Cast<WTFamilyType>().Count(x => x.IsSearching == Visibility.Visible);
            }
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
