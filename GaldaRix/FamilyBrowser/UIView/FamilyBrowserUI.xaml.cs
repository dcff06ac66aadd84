using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Autodesk.Revit.UI;
using GaldaRix.FamilyBrowser.Model;
using GaldaRix.ViewModel;

namespace GaldaRix.FamilyBrowser.UIView
{
    /// <summary>
    /// The Family Browser's dockable pane, over the FamilyBrowserVM that Ribbon sets as DataContext.
    /// </summary>
    public partial class FamilyBrowserUI : Page, IDockablePaneProvider
    {
        private Point dragStart;

        public FamilyBrowserUI()
        {
            InitializeComponent();
            ThemeManager.ThemeManager.SetResource(this.Resources);
        }

        private FamilyBrowserVM ViewModel => DataContext as FamilyBrowserVM;

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
        }

        // Folders and favourites are read the first time the pane is shown, and saved when it goes
        // and when Revit shuts down (Ribbon.OnShutdown).
        private void FamilyBrowserUI_Loaded(object sender, RoutedEventArgs e) => ViewModel?.LoadedWindow();

        private void FamilyBrowserUI_Unloaded(object sender, RoutedEventArgs e) => ViewModel?.CloseWindow();

        // TreeView.SelectedItem can't be bound, so the selection is handed on here; it starts the scan.
        private void FolderTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is WTFolderInfo folder)
                ViewModel.SelectedFolder = folder;
        }

        private void FamilyList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(null);
        }

        /// <summary>
        /// A drag of a family out of the list hands it to Revit, which loads it when it is dropped
        /// in a view; a file of a later Revit version is refused with its message.
        /// </summary>
        private void FamilyList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            var moved = dragStart - e.GetPosition(null);
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            var item = FindParent<ListViewItem>(e.OriginalSource as DependencyObject);
            if (!(item?.DataContext is WTFamilyInfo family))
                return;

            LoadedFamilyDropHandler handler;
            try
            {
                handler = new LoadedFamilyDropHandler(family.Name, family.FilePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }

            var layer = AdornerLayer.GetAdornerLayer(item);
            var adorner = new DraggableAdorner(item);
            layer?.Add(adorner);
            try
            {
                UIApplication.DoDragDrop(family.FilePath, handler);
            }
            finally
            {
                layer?.Remove(adorner);
            }
        }

        // A TreeView does not select on right-click, and a click on the entry it already shows
        // selected raises no SelectedItemChanged (after Add folder another folder is current). So a
        // click on an entry selects it and hands its folder on, and the list and menu act on it.
        private void FolderEntry_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var entry = (FrameworkElement)sender;
            var item = FindParent<TreeViewItem>(entry);
            if (item != null)
                item.IsSelected = true;
            if (entry.DataContext is WTFolderInfo folder)
                ViewModel.SelectedFolder = folder;
        }

        private static T FindParent<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
                element = VisualTreeHelper.GetParent(element);
            return element as T;
        }
    }
}
