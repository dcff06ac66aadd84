/*
 * View model for picking views from a source Revit document to import. ViewsSource holds every
 * view; ApplyFilter rebuilds ViewsFilter from it, using the chosen ShowOption and the search text,
 * and runs again whenever either one changes. Selecting a view, or turning on the preview, fetches
 * an image for drafting and sheet views and passes LastTimeModifiedFile from one fetch to the
 * next. Load raises LoadViewsEvent to do the actual import, and CloseWindow closes the source
 * document unless it is the active one.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using GaldaRix.FamilyBrowser.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WT.Revit;


namespace GaldaRix.FamilyBrowser.ViewModel
{
    internal class ImportViewsVM : INotifyPropertyChanged
    {
        private Document _revitSourceDocument;
        private string _viewFilePath;
        private string _filterText;
        /// <summary>
        /// Has to be assigned by whoever creates the view model before Load runs, because Load
        /// calls Raise on it directly.
        /// </summary>
        public ExternalEvent LoadViewsEvent;
        private ShowOption _optionSelected;
        /// <summary>
        /// Filled with every ShowOption member in declaration order, to feed the option picker.
        /// </summary>
        private List<ShowOption> _showOptions = new List<ShowOption>(((ShowOption[])Enum.GetValues(typeof(ShowOption))));
        private ObservableCollection<WTViewInfo> _viewsFilter;
        private ObservableCollection<WTViewInfo> _viewsSource;
        private BitmapImage _imageSource;
        private WTViewInfo _viewSelected;
        private bool _showPreview;
        /// <summary>
        /// Passed into GetImagePath and replaced with the view's TimeExportImage after each
        /// preview, so each fetch receives the stamp from the previous one.
        /// </summary>
        public string LastTimeModifiedFile;

        public event PropertyChangedEventHandler PropertyChanged;

        public ImportViewsVM()
        {
            
        }
        public Document RevitSourceDocument
        {
            get { return _revitSourceDocument; }
            set
            {
                if (Equals(_revitSourceDocument, value))
                {
                    return;
                }

                _revitSourceDocument = value;
                // Every read of a command property builds a new RelayCommand, so raising
                // CloseWindowCmd makes bindings pick up a fresh one.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CloseWindowCmd)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RevitSourceDocument)));
            }
        }
        public string? ViewFilePath
        {
            get { return _viewFilePath; }
            set
            {
                if (string.Equals(_viewFilePath, value, StringComparison.Ordinal))
                {
                    return;
                }

                _viewFilePath = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ViewFilePath)));
            }
        }
        public string? FilterText
        {
            get { return _filterText; }
            set
            {
                if (string.Equals(_filterText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _filterText = value;
                OnFilterTextChanged();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FilterText)));
            }
        }

        private void OnFilterTextChanged()
        {
            ApplyFilter();
        }
        /// <summary>
        /// Clears and refills the same ViewsFilter instance in ViewsSource order, so both
        /// collections must already be assigned. A view is kept if it matches the option's view
        /// types and, when text is given, its title contains that text ignoring case. Example:
        /// ShowSheetsOnly with "a1" keeps only sheets whose title contains "a1".
        /// </summary>
        private void ApplyFilter()
        {
            ViewsFilter.Clear();
            if (!string.IsNullOrWhiteSpace(FilterText))
            {
                foreach (var item in ViewsSource)
                {
                    switch (OptionSelected)
                    {
                        case ShowOption.ShowDraftingViewsOnly:
                            if (item.ViewType != WTViewType.DraftingView)
                                continue;
                            break;
                        case ShowOption.ShowSchedulesAndReportsOnly:
                            // The schedules-and-reports option accepts both schedule views and
                            // legend views.
                            if (item.ViewType != WTViewType.ScheduleView && item.ViewType != WTViewType.LegendView)
                                continue;
                            break;
                        case ShowOption.ShowSheetsOnly:
                            if (!(item.ViewType == WTViewType.SheetView))
                                continue;
                            break;
                        // Any other option value accepts every view type.
                        default:
                            break;
                    }
                    // Lower-casing both sides makes the title match case-insensitive.
                    if (item.Title.ToLower().Contains(FilterText.ToLower()))
                    {
                        ViewsFilter.Add(item);
                    }
                }
            }
            else
            {
                foreach (var item in ViewsSource)
                {
                    switch (OptionSelected)
                    {
                        case ShowOption.ShowDraftingViewsOnly:
                            if (item.ViewType != WTViewType.DraftingView)
                                continue;
                            break;
                        case ShowOption.ShowSchedulesAndReportsOnly:
                            if (item.ViewType != WTViewType.ScheduleView && item.ViewType != WTViewType.LegendView)
                                continue;
                            break;
                        case ShowOption.ShowSheetsOnly:
                            if (!(item.ViewType == WTViewType.SheetView))
                                continue;
                            break;
                        default:
                            break;
                    }
                    ViewsFilter.Add(item);
                }
            }
           
        }
        public List<ShowOption> ShowOptions
        {
            get { return _showOptions; }
            set
            {
                if (Equals(_showOptions, value))
                {
                    return;
                }

                _showOptions = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowOptions)));
            }
        }


        public ShowOption OptionSelected

        {
            get { return _optionSelected; }
            set
            {
                if (_optionSelected == value)
                    return;
                _optionSelected = value;
                OnOptionSelectedChanged();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OptionSelected)));
            }
        }

        private void OnOptionSelectedChanged()
        {
            ApplyFilter();
        }
        public ObservableCollection<WTViewInfo> ViewsFilter
        {
            get { return _viewsFilter; }
            set
            {
                if (Equals(_viewsFilter, value))
                {
                    return;
                }

                _viewsFilter = value;
                // CheckAll and CheckNone work on ViewsFilter, so their bindings are refreshed
                // whenever the collection is replaced.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CheckAllCmd)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CheckNoneCmd)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ViewsFilter)));
            }
        }
        public ObservableCollection<WTViewInfo> ViewsSource
        {
            get { return _viewsSource; }
            set
            {
                if (Equals(_viewsSource, value))
                {
                    return;
                }

                _viewsSource = value;
                // Load inspects ViewsSource, so its command is refreshed whenever ViewsSource is
                // replaced.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LoadCmd)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ViewsSource)));
            }
        }
        public BitmapImage ImageSource
        {
            get { return _imageSource; }
            set
            {
                if (Equals(_imageSource, value))
                {
                    return;
                }
                _imageSource = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ImageSource)));
            }
        }
        public WTViewInfo ViewSelected
        {
            get { return _viewSelected; }
            set
            {
                if (Equals(_viewSelected, value))
                {
                    return;
                }
                _viewSelected = value;
                OnViewSelectedChanged();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ViewSelected)));
            }
        }

        private void OnViewSelectedChanged()
        {
            GetPreviewImage();
        }

        public bool ShowPreview
        {
            get { return _showPreview; }
            set
            {
                if (_showPreview == value)
                {
                    return;
                }

                _showPreview = value;
                OnShowPreviewChanged();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowPreview)));
            }
        }

        private void OnShowPreviewChanged()
        {
            GetPreviewImage();
        }

        /// <summary>
        /// Runs whenever the selection or the preview toggle changes. Only drafting and sheet views
        /// get an image; any other type, no selection, or preview turned off all set ImageSource to
        /// null.
        /// </summary>
        private void GetPreviewImage()
        {
            if (ShowPreview && ViewSelected != null)
            {
                if (ViewSelected.ViewType == WTViewType.DraftingView || ViewSelected.ViewType == WTViewType.SheetView)
                {
                    // GetImagePath has to run first, because ImageSource and TimeExportImage are
                    // read from the view info right after it returns.
                    ViewSelected.GetImagePath(RevitSourceDocument, ViewFilePath,LastTimeModifiedFile);
                    ImageSource = ViewSelected.ImageSource;
                    LastTimeModifiedFile = ViewSelected.TimeExportImage;
                }
                else
                {
                    ImageSource = null;
                }
            }
            else
            {
                ImageSource = null;
            }

        }


        /// <summary>
        /// Splits names at inner capitals without changing case, e.g. ShowSheetsOnly becomes "Show
        /// Sheets Only".
        /// </summary>
        private static List<string> ConvertEnumToStringList<T>() where T : Enum
        {
            List<string> resultList = new List<string>();

            foreach (T value in Enum.GetValues(typeof(T)))
            {
                string enumValue = value.ToString();
                string result = System.Text.RegularExpressions.Regex.Replace(enumValue, "(\\B[A-Z])", " $1");

                resultList.Add(result);
            }

            return resultList;
        }
        /// <summary>
        /// None of these commands has a CanExecute, so each one is always enabled.
        /// </summary>
        public ICommand CheckAllCmd => new RelayCommand(CheckAll);
        public ICommand CheckNoneCmd => new RelayCommand(CheckNone);
        public ICommand LoadCmd => new RelayCommand(Load);
        public ICommand CancelCmd => new RelayCommand<Window>(Cancel);
        public ICommand CheckItemCmd => new RelayCommand<object>(CheckItem);
        public ICommand CloseWindowCmd => new RelayCommand(CloseWindow);


        private void CheckItem(object? e)
        {

        }
        /// <summary>
        /// Ticks only the views currently shown in ViewsFilter; views hidden by the filter keep
        /// their state.
        /// </summary>
        private void CheckAll()
        {
            foreach (var item in ViewsFilter)
            {
                item.IsChecked = true;
            }
        }
        private void CheckNone()
        {
            foreach (var item in ViewsFilter)
            {
                item.IsChecked = false;
            }
        }
        /// <summary>
        /// Checks all of ViewsSource, so ticked views hidden by the current filter still count and
        /// still allow the import to go ahead.
        /// </summary>
        private void Load()
        {
            if (ViewsSource.Any((x) => x.IsChecked))
                LoadViewsEvent.Raise();
            else
                MessageBox.Show("Please select view to import.", "Warning");
        }

        private void Cancel(Window? window)
        {
            window.Close();
        }
        /// <summary>
        /// Does nothing if the source document is no longer valid. It closes the document without
        /// saving only when its path differs from the active document's path, which keeps the
        /// user's open document open. A Revit InvalidOperationException from Close is swallowed.
        /// </summary>
        private void CloseWindow()
        {
            if (!RevitSourceDocument.IsValidObject)
                return;

            if (RevitSourceDocument.PathName != RevitApp.Doc.PathName)
            {
                try
                {
                    RevitSourceDocument.Close(false);
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                {
                }
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
