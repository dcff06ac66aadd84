/*
 * Holds what is shown for one family file: a shortened display name, the full name, preview,
 * category and saved-in version. FilePath and the version text are computed from FileName and the
 * version number on every read, and subclasses add the processing state.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace GaldaRix.Controls
{
    public abstract class FamilyFileInfo
    {
        public bool IsAllowed { get; set; }
        public string Name { get; set; }
        public string NameWithoutTrim { get; set; }
        public BitmapSource Image { get; set; }
        public int RevitVersionThatFileWasSavedIn { get; set; }
        public string RevitVersionThatFileWasSavedString => GetRevitVersionThatFileWasSavedString();
        public string FileName { get; set; }
        public string FilePath => GetFilePath();
        public string FileCategory { get; set; }
        public bool IsOverriddernSettingUsed { get; set; }


        public FamilyFileInfo(BitmapSource targetImage, string targetFileName, string fileCategory)
        {
            IsAllowed = true;
            Name = Path.GetFileNameWithoutExtension(targetFileName);
            NameWithoutTrim = Name;
            // Names of 26 or more characters are cut to 23 and given "...". A 30-character name
            // therefore shows as 26 characters, while NameWithoutTrim keeps the full text.
            if (Name.Count() >= 26)
            {
                Name = Name.Remove(23);
                Name += "...";
            }

            Image = targetImage;
            FileName = targetFileName;
            FileCategory = fileCategory;
        }

        private string GetRevitVersionThatFileWasSavedString()
        {
            // Zero or a negative value, such as -1 for an unread version, shows the legacy text. A
            // value of 2022 gives "Revit 2022".
            if (RevitVersionThatFileWasSavedIn > 0)
            {
                return "Revit " + RevitVersionThatFileWasSavedIn;
            }
            return Properties.Resources.FileLegacyVersion;
        }
        private string GetFilePath()
        {
            if (!string.IsNullOrWhiteSpace(FileName))
            {
                // A FileName of C:\Fam\Door.rfa gives C:\Fam\ with the trailing backslash.
                return $"{Path.GetDirectoryName(FileName)}\\";
            }
            return string.Empty;
        }
    }
}
