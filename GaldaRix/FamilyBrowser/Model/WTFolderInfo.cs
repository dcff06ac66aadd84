/*
 * Represents a node in a folder tree of family files and raises PropertyChanged whenever a bound
 * property changes. Each node holds the family entries found in its folder in FilePaths and its
 * child nodes in Subfolders. Both are ObservableCollections, so adding or removing items also
 * updates bound views. Setters compare with the stored value first, strings ordinally and
 * collections by reference, and notify only on a real change. WTSaveFolderInfo copies just
 * FolderName and FolderPath from a node.
 */
namespace GaldaRix.FamilyBrowser.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;

    public class WTFolderInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// New nodes start visible, not enabled on the tree view, and checked until a setter
        /// changes them.
        /// </summary>
        private Visibility visibility = Visibility.Visible;

        public Visibility Visibility
        {
            get => visibility;
            set
            {
                if (visibility != value)
                {
                    visibility = value;
                    OnPropertyChanged("Visibility");
                }
            }
        }

        private bool isEnableOnTreeView = false;

        public bool IsEnableOnTreeView
        {
            get => isEnableOnTreeView;
            set
            {
                if (isEnableOnTreeView != value)
                {
                    isEnableOnTreeView = value;
                    OnPropertyChanged("IsEnableOnTreeView");
                }
            }
        }

        private bool isChecked = true;

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        private string folderName;

        public string FolderName
        {
            get => folderName;
            set
            {
                if (!String.Equals(folderName, value, StringComparison.Ordinal))
                {
                    folderName = value;
                    OnPropertyChanged("FolderName");
                }
            }
        }

        private string folderPath;

        public string FolderPath
        {
            get => folderPath;
            set
            {
                if (!String.Equals(folderPath, value, StringComparison.Ordinal))
                {
                    folderPath = value;
                    OnPropertyChanged("FolderPath");
                }
            }
        }

        private string hierarchyPath;

        public string HierarchyPath
        {
            get => hierarchyPath;
            set
            {
                if (!String.Equals(hierarchyPath, value, StringComparison.Ordinal))
                {
                    hierarchyPath = value;
                    OnPropertyChanged("HierarchyPath");
                }
            }
        }

        /// <summary>
        /// This initial collection is replaced by the copy the constructor makes.
        /// </summary>
        private ObservableCollection<WTFamilyInfo> filePaths = new ObservableCollection<WTFamilyInfo>();

        public ObservableCollection<WTFamilyInfo> FilePaths
        {
            get => filePaths;
            set
            {
                // Collections compare by reference, so only assigning a different collection
                // instance notifies; changing items inside it does not raise this property.
                if (!Equals(filePaths, value))
                {
                    filePaths = value;
                    OnPropertyChanged("FilePaths");
                }
            }
        }

        private ObservableCollection<WTFolderInfo> subfolders;

        public ObservableCollection<WTFolderInfo> Subfolders
        {
            get => subfolders;
            set
            {
                if (!Equals(subfolders, value))
                {
                    subfolders = value;
                    OnPropertyChanged("Subfolders");
                }
            }
        }

        /// <summary>
        /// filePathsInFolder is copied into a new collection, so later changes to the caller's list
        /// do not show here, and it must not be null. A null subfolders becomes an empty
        /// collection, so Subfolders starts non-null.
        /// </summary>
        public WTFolderInfo(string folderName, string folderPath, string hierarchyPath, List<WTFamilyInfo> filePathsInFolder, ObservableCollection<WTFolderInfo> subfolders = null)
        {
            FolderName = folderName;
            FolderPath = folderPath;
            HierarchyPath = hierarchyPath;
            FilePaths = new ObservableCollection<WTFamilyInfo>(filePathsInFolder);
            Subfolders = subfolders ?? new ObservableCollection<WTFolderInfo>();
        }

        /// <summary>
        /// Setters pass their property name explicitly. CallerMemberName only fills in the name
        /// when a caller omits it.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
