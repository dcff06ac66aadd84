/*
 * Keeps a two-field form of a folder, its name and path, for saving with Newtonsoft.Json. Files,
 * subfolders and the view flags of WTFolderInfo are not carried over. Setters notify only on an
 * ordinal change.
 */
namespace GaldaRix.FamilyBrowser.Model
{
    using System;
    using System.ComponentModel;
    using Newtonsoft.Json;

    internal class WTSaveFolderInfo : INotifyPropertyChanged
    {
        private string m_FolderName;
        private string m_FolderPath;

        public string FolderName
        {
            get => m_FolderName;
            set
            {
                if (!String.Equals(m_FolderName, value, StringComparison.Ordinal))
                {
                    m_FolderName = value;
                    NotifyPropertyChanged(nameof(FolderName));
                }
            }
        }

        public string FolderPath
        {
            get => m_FolderPath;
            set
            {
                if (!String.Equals(m_FolderPath, value, StringComparison.Ordinal))
                {
                    m_FolderPath = value;
                    NotifyPropertyChanged(nameof(FolderPath));
                }
            }
        }
        
        /// <summary>
        /// Newtonsoft.Json builds instances through this constructor, matching its parameter names
        /// to the saved FolderName and FolderPath properties.
        /// </summary>
        [JsonConstructor]
        public WTSaveFolderInfo(string folderName, string folderPath)
        {
            this.FolderName = folderName;
            this.FolderPath = folderPath;
        }

        /// <summary>
        /// Takes the name and path from an existing tree node, so FolderInfo must not be null.
        /// </summary>
        public WTSaveFolderInfo(WTFolderInfo FolderInfo)
        {
            this.FolderName = FolderInfo.FolderName;
            this.FolderPath = FolderInfo.FolderPath;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
