/*
 * View model for choosing which types of one family to load. Search text in FilterTypesText shows
 * or hides each type in ListTypes by its "Type Name" parameter, using the IsSearching visibility
 * flag. The check-all and check-none commands tick or untick the whole list, and Load hands the
 * actual loading to LoadFamilyTypesEvent.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaldaRix.FamilyBrowser.Model;
using PropertyChanged;

namespace GaldaRix.FamilyBrowser.ViewModel
{
    internal class SpecifyTypesVM : INotifyPropertyChanged
    {
        private string _filterTypesText;
        private string _familyName;
        private string _familyPath;
        private ObservableCollection<WTFamilyType>? _listTypes;

        /// <summary>
        /// Has to be assigned before Load runs; Load raises it without a null check.
        /// </summary>
        public ExternalEvent LoadFamilyTypesEvent;
        public SpecifyTypesVM()
        {

        }

        public string FilterTypesText
        {
            get { return _filterTypesText; }
            set
            {
                if (string.Equals(_filterTypesText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _filterTypesText = value;
                OnFilterTypesTextChanged();
                OnPropertyChanged(nameof(FilterTypesText));
            }
        }
        /// <summary>
        /// ListTypes has to be set before the search text changes, and every type needs a "Type
        /// Name" entry in ParamValue. Example: "600" shows "600x600" and hides "900x900". Blank
        /// text shows every type.
        /// </summary>
        private void OnFilterTypesTextChanged()
        {
            if (!string.IsNullOrWhiteSpace(FilterTypesText))
            {
                foreach (var item in ListTypes)
                {
                    // Types are hidden through IsSearching rather than removed, so their ticks
                    // survive later searches and the count converter can count the visible ones.
                    if (item.ParamValue["Type Name"].ToString().IndexOf(FilterTypesText, StringComparison.OrdinalIgnoreCase) >= 0)
                        item.IsSearching = Visibility.Visible;
                    else
                        item.IsSearching = Visibility.Collapsed;
                }
            }
            else
            {
                foreach (var item in ListTypes)
                {
                    item.IsSearching = Visibility.Visible;
                }
            }
        }
        public string FamilyName
        {
            get { return _familyName; }
            set
            {
                if (string.Equals(_familyName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _familyName = value;
                OnPropertyChanged(nameof(FamilyName));
            }
        }
        public string FamilyPath
        {
            get { return _familyPath; }
            set
            {
                if (string.Equals(_familyPath, value, StringComparison.Ordinal))
                {
                    return;
                }

                _familyPath = value;
                OnPropertyChanged(nameof(FamilyPath));
            }
        }
        public ObservableCollection<WTFamilyType>? ListTypes
        {
            get { return _listTypes; }
            set
            {
                if (Equals(_listTypes, value))
                {
                    return;
                }

                _listTypes = value;
                // Both commands loop over ListTypes, so their bindings are refreshed when the list
                // is replaced.
                OnPropertyChanged(nameof(CheckAllCmd));
                OnPropertyChanged(nameof(CheckNoneCmd));
                OnPropertyChanged(nameof(ListTypes));
            }
        }
        
        public ICommand CheckAllCmd => new RelayCommand(CheckAll);
        public ICommand CheckNoneCmd => new RelayCommand(CheckNone);
        public ICommand LoadCmd => new RelayCommand(Load);
        public ICommand CancelCmd => new RelayCommand<Window>(Cancel);

        /// <summary>
        /// Ticks every type, including those hidden by the current search.
        /// </summary>
        private void CheckAll()
        {
            foreach (var item in ListTypes)
            {
                item.IsChecked = true;
            }
        }
        private void CheckNone()
        {
            foreach (var item in ListTypes)
            {
                item.IsChecked = false;
            }
        }
        /// <summary>
        /// The window to close comes in as the command parameter.
        /// </summary>
        private void Cancel(Window? window)
        {
            window.Close();
        }
        /// <summary>
        /// Raises the event without checking whether any type is ticked.
        /// </summary>
        private void Load()
        {
            LoadFamilyTypesEvent.Raise();
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

}
