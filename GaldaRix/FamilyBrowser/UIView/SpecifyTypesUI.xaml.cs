/*
 * Code-behind for the family-type picker window, plus a converter that turns enum values into
 * readable text. When the grid would auto-generate its columns, the handler cancels all of them
 * and instead builds one read-only text column for each key in the first type's ParamValue
 * dictionary, placing them after the checkbox column. A left press anywhere on a row flips that
 * type's IsChecked flag, finding the row through a visual-tree walk.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace GaldaRix.FamilyBrowser.UIView
{
    /// <summary>
    /// Interaction logic for SpecifyTypesUI.xaml
    /// </summary>
    public partial class SpecifyTypesUI : Window
    {
        public SpecifyTypesUI()
        {
            InitializeComponent();
            ThemeManager.ThemeManager.SetResource(Resources);
        }

        /// <summary>
        /// Fires once for each public property of the item type. Only the ParamValue call rebuilds
        /// columns, and every call ends by cancelling its own column.
        /// </summary>
        private void DataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            var sendDataGrid = sender as DataGrid;
            if (e.PropertyName == "ParamValue")
            {
                // Removing from index 1 keeps the first column and discards columns left over from
                // an earlier rebuild, so headers are not duplicated.
                while (sendDataGrid.Columns.Count > 1)
                {
                    sendDataGrid.Columns.RemoveAt(1);
                }
                // The grid's default view over ListTypes (an ObservableCollection) is a ListCollectionView.
                ListCollectionView listCollectionView = CollectionViewSource.GetDefaultView(sendDataGrid.ItemsSource) as ListCollectionView;

                // An empty list has no item to take headers from, so it keeps only the checkbox column.
                if (listCollectionView != null && listCollectionView.Count > 0)
                {
                    Model.WTFamilyType sampleItem = (Model.WTFamilyType)listCollectionView.GetItemAt(0);

                    var itemsAsDict = sampleItem.ParamValue;
                    // Walking the keys in reverse and inserting each at index 1 keeps dictionary
                    // order. For keys A, B, C the columns become [0,C], then [0,B,C], then
                    // [0,A,B,C].
                    foreach (KeyValuePair<string, object> item in itemsAsDict.Reverse())
                    {
                        // Headers come only from the first item, so a key that appears only in
                        // later items gets no column.
                        var column = new DataGridTextColumn
                        {
                            Header = item.Key,
                            Binding = new Binding("ParamValue[" + item.Key + "]")
                            {
                                Mode = BindingMode.TwoWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            },
                            IsReadOnly = true,
                        };
                        sendDataGrid.Columns.Insert(1, column);
                        // Each column gets its own style: text centred vertically, aligned left,
                        // with a 5-unit margin on each side.
                        Style style = new Style();
                        style.TargetType = typeof(TextBlock);
                        Setter setter = new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

                        style.Setters.Add(setter);
                        style.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left));
                        style.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(5, 0, 5, 0)));


                        column.ElementStyle = style;
                        column.Width = DataGridLength.Auto;

                    }
                }
            }
            e.Cancel = true;
        }

        /// <summary>
        /// A left press on a row ticks or unticks its type and marks the event handled, so the grid's
        /// own click selection and the tick box's edit mode never run; Load reads only IsChecked.
        /// </summary>
        private void DataGridRowPreviewMouseDownHandler(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A press outside any row, such as on a header, returns null and leaves the event
                // to the grid's normal handling.
                DataGridRow row = GetVisualParentByType((FrameworkElement)e.OriginalSource, typeof(DataGridRow)) as DataGridRow;
                if (row != null)
                {
                    var type = (Model.WTFamilyType)row.Item;
                    type.IsChecked = !type.IsChecked;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Returns startObject itself if it already matches the type; otherwise the nearest visual
        /// ancestor of that type; or null once the root is passed.
        /// </summary>
        public static DependencyObject GetVisualParentByType(DependencyObject startObject, Type type)
        {
            DependencyObject parent = startObject;
            while (parent != null)
            {
                if (type.IsInstanceOfType(parent))
                    break;
                else
                    parent = VisualTreeHelper.GetParent(parent);
            }
            return parent;
        }
    }
}

namespace GaldaRix.FamilyBrowser.ViewModel
{
    /// <summary>
    /// One-way only. ShowDraftingViewsOnly becomes "Show Drafting Views Only" after the regex, then
    /// "show drafting views only", then "Show drafting views only". Values that are not enums pass
    /// through unchanged.
    /// </summary>
    public class EnumToFormattedStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Enum)
            {
                string output = value.ToString();
                output = System.Text.RegularExpressions.Regex.Replace(output, "(\\B[A-Z])", " $1").ToLowerInvariant();
                output = char.ToUpper(output[0]) + output.Substring(1);

                return output;
            }
            else
                return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
