/*
 * Holds the details of one family file as a bindable object. Every property setter stores the new
 * value and raises PropertyChanged only when the value actually differs. Strings are compared
 * ordinally, flags with !=, and the preview with Equals. Json.NET writes the public properties not
 * marked JsonIgnore, and reads them back through the constructor marked JsonConstructor, whose
 * parameter names match those properties. Bindings therefore see one notification per real change,
 * and a deserialized entry comes back without a preview image.
 */
using Newtonsoft.Json;
using System;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GaldaRix.FamilyBrowser.Model
{
    /// <summary>
    /// Bindable entry for one family file; Name, paths, category and the flags are saved to JSON,
    /// while the preview image and folder tick are not.
    /// </summary>
    public class WTFamilyInfo : INotifyPropertyChanged
    {
        private string m_Name;
        private BitmapSource m_ImgSource;
        private string m_FilePath;
        private bool m_IsSavedInCurrentRevitVersion;
        private string m_Category;
        /// <summary>
        /// Files start ticked, so a new entry is shown until its folder is unticked.
        /// </summary>
        private bool m_IsFolderChecked = true;
        private string m_FolderPath;
        private bool m_IsFavorite;

        public string Name
        {
            get { return m_Name; }
            set
            {
                // The comparison is ordinal and case-sensitive, so renaming "Door" to "door"
                // counts as a change and raises the event. Two null names count as equal and raise
                // nothing.
                if (!String.Equals(m_Name, value, StringComparison.Ordinal))
                {
                    m_Name = value;
                    NotifyPropertyChanged(nameof(Name));
                }
            }
        }

        [JsonIgnore]
        public BitmapSource ImgSource
        {
            get { return m_ImgSource; }
            set
            {
                // The static Equals returns true when both sides are null, so clearing an already
                // empty preview raises no event.
                if (!Equals(m_ImgSource, value))
                {
                    m_ImgSource = value;
                    NotifyPropertyChanged(nameof(ImgSource));
                }
            }
        }
        public string FilePath
        {
            get { return m_FilePath; }
            set
            {
                // As with Name, a change that only alters letter case still notifies listeners.
                if (!String.Equals(m_FilePath, value, StringComparison.Ordinal))
                {
                    m_FilePath = value;
                    NotifyPropertyChanged(nameof(FilePath));
                }
            }
        }
        public bool IsSavedInCurrentRevitVersion
        {
            get => m_IsSavedInCurrentRevitVersion;
            set
            {
                if (m_IsSavedInCurrentRevitVersion != value)
                {
                    m_IsSavedInCurrentRevitVersion = value;
                    NotifyPropertyChanged(nameof(IsSavedInCurrentRevitVersion));
                }
            }
        }
        public string Category
        {
            get => m_Category;
            set
            {
                if (!String.Equals(m_Category, value, StringComparison.Ordinal))
                {
                    m_Category = value;
                    NotifyPropertyChanged(nameof(Category));
                }
            }
        }
        /// <summary>
        /// Because this property is not serialized, a deserialized entry takes its value from the
        /// field initializer and starts ticked.
        /// </summary>
        [JsonIgnore]
        public bool IsFolderChecked
        {
            get => m_IsFolderChecked;
            set
            {
                if (m_IsFolderChecked != value)
                {
                    m_IsFolderChecked = value;
                    NotifyPropertyChanged(nameof(IsFolderChecked));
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
        /// The favorite flag is written to JSON. Of the three constructors, only the
        /// JsonConstructor sets it.
        /// </summary>
        public bool IsFavorite
        {
            get => m_IsFavorite;
            set
            {
                if (m_IsFavorite != value)
                {
                    m_IsFavorite = value;
                    NotifyPropertyChanged(nameof(IsFavorite));
                }
            }
        }

        /// <summary>
        /// Used by Json.NET; the preview is not restored here and must be loaded again from the
        /// file.
        /// </summary>
        [JsonConstructor]
        public WTFamilyInfo(string name, string filePath, bool isSavedInCurrentRevitVersion, string category, string folderPath, bool isFavorite)
        {
            // These assignments go through the setters. No handler can be attached yet, so the
            // null-conditional invoke in NotifyPropertyChanged does nothing during construction.
            this.Name = name;
            this.FilePath = filePath;
            this.IsSavedInCurrentRevitVersion = isSavedInCurrentRevitVersion;
            this.Category = category;
            this.FolderPath = folderPath;
            this.IsFavorite = isFavorite;
        }

        /// <summary>
        /// IsFavorite stays false with this constructor.
        /// </summary>
        public WTFamilyInfo(string name, string filePath, BitmapSource imgSource, bool isSavedInCurrentRevitVersion,
            string category, string folderPath)
        {
            this.Name = name;
            // A null image is accepted and leaves the preview empty, because the setter sees no
            // difference from the default.
            this.ImgSource = imgSource;
            this.FilePath = filePath;
            this.IsSavedInCurrentRevitVersion = isSavedInCurrentRevitVersion;
            this.Category = category;
            this.FolderPath = folderPath;
        }

        /// <summary>
        /// Copies the preview by reference and does not copy IsFavorite or the folder tick, so the
        /// copy starts unfavorited and ticked.
        /// </summary>
        public WTFamilyInfo(WTFamilyInfo wtFamilyInfo)
        {
            this.Name = wtFamilyInfo.Name;
            this.ImgSource = wtFamilyInfo.ImgSource;
            this.FilePath = wtFamilyInfo.FilePath;
            this.IsSavedInCurrentRevitVersion = wtFamilyInfo.IsSavedInCurrentRevitVersion;
            this.Category = wtFamilyInfo.Category;
            this.FolderPath = wtFamilyInfo.FolderPath;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // The null-conditional call reads the delegate once, so raising with no subscribers is
            // a no-op. The argument is the property name from nameof, which keeps it in step with
            // the property if it is renamed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
