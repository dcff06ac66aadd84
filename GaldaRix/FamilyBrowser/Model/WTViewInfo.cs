/*
 * Holds one Revit view's identity and check state for a WPF list, and raises PropertyChanged
 * through SetField whenever a property actually changes. GetImagePath stamps a file's last write
 * time. It exports the view as an image into the temp folder when that stamp differs from the
 * caller's, or when this instance has not exported yet. It then loads the matching JPEG from the
 * temp folder into ImageSource and stores the stamp in TimeExportImage.
 */
using ComboBox = System.Windows.Controls.ComboBox;
using TextBox = System.Windows.Controls.TextBox;
using ListView = System.Windows.Controls.ListView;
using DataGrid = System.Windows.Controls.DataGrid;
using Binding = System.Windows.Data.Binding;
using BindingMode = System.Windows.Data.BindingMode;
using CheckBox = System.Windows.Controls.CheckBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using Autodesk.Revit.DB;
using GaldaRix.FamilyBrowser.ViewModel;
using System.ComponentModel;
using System.Windows.Data;

namespace GaldaRix.FamilyBrowser.Model
{
    class WTViewInfo : INotifyPropertyChanged
    {
        private string _name;
        private string _title;
        private bool _isChecked;
        private WTViewType _viewType;
        private ElementId _viewTypeId;
        private ElementId _viewId;
        private List<ElementId> _relatedViews;
        private BitmapImage _imageSource;
        private string _timeExportImage;

        public string Name { get => _name; set => SetField(ref _name, value); }
        public string Title { get => _title; set => SetField(ref _title, value); }
        public bool IsChecked { get => _isChecked; set => SetField(ref _isChecked, value); }
        public WTViewType ViewType { get => _viewType; set => SetField(ref _viewType, value); }
        public ElementId ViewTypeId { get => _viewTypeId; set => SetField(ref _viewTypeId, value); }
        public ElementId ViewId { get => _viewId; set => SetField(ref _viewId, value); }
        public List<ElementId> RelatedViews { get => _relatedViews; set => SetField(ref _relatedViews, value); }

        /// <summary>
        /// Set after the first export call returns and never reset, so later calls export again
        /// only on a stamp mismatch.
        /// </summary>
        private bool IsExportedImage = false;
        public WTViewInfo(
            string name, 
            string viewTitle, 
            WTViewType viewType, 
            ElementId viewId,
            ElementId viewTypeId,
            List<ElementId> relatedViews = null)
        {
            Name = name;
            Title = viewTitle;
            ViewType = viewType;
            ViewId = viewId;
            RelatedViews = relatedViews;
            ViewTypeId = viewTypeId;
        }

        public BitmapImage ImageSource { get => _imageSource; set => SetField(ref _imageSource, value); }
        public string TimeExportImage { get => _timeExportImage; set => SetField(ref _timeExportImage, value); }

        /// <summary>
        /// filePath is read only for its last write time; passing back TimeExportImage from an
        /// earlier call as checkLastTimeExportedImage skips the export while that file is
        /// unchanged.
        /// </summary>
        public void GetImagePath(Document sourceDoc, string filePath, string checkLastTimeExportedImage)
        {
            // The stamp has second resolution and is used both as the export prefix and in the
            // expected image name, so both uses must keep this format.
            string lastTime = File.GetLastWriteTime(filePath).ToString("ddMMyyyyHHmmss");

            if(checkLastTimeExportedImage != lastTime || !IsExportedImage)
            {
                string tempPath = Path.GetTempPath().ToString();

                // Create an image export option object     
                ImageExportOptions options = new ImageExportOptions();
                options.SetViewsAndSheets(new List<ElementId>() { ViewId });
                options.ExportRange = ExportRange.SetOfViews;
                options.FilePath = tempPath + lastTime;
                options.ZoomType = ZoomFitType.FitToPage;

                // Export the image
                sourceDoc.ExportImage(options);
                IsExportedImage = true;
            }

            // Dots are replaced first, then colons: the title "Level 1: Plan.A" becomes "Level 1 -
            // Plan-A", giving "<stamp> - Level 1 - Plan-A.jpg". The lookup runs even when no
            // export happened in this call.
            string tempImageName = lastTime + " - " + Title.Replace(".", "-").Replace(":", " -") + ".jpg";
            string tempImagePath = System.IO.Path.Combine(Path.GetTempPath(), tempImageName);
            if (File.Exists(tempImagePath))
            {
                ImageSource = new BitmapImage(new Uri(tempImagePath));
            }
            else
            {
                // Clearing the image keeps one from an earlier stamp from staying on screen.
                ImageSource = null;
            }
            TimeExportImage = lastTime;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Values that are equal under the default comparer are neither stored nor announced,
            // so assigning the same list or id again raises no event.
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
