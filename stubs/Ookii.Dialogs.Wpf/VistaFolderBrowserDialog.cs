// Small working replacement for Ookii.Dialogs.Wpf's folder dialog, written from the add-in's calls;
// it hands the work on to the framework's folder browser dialog. RootFolder is kept but not handed
// on: the framework's dialog would show nothing outside it, and the user must reach any folder.
using System;
using System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; } = "";
        public Environment.SpecialFolder RootFolder { get; set; } = Environment.SpecialFolder.Desktop;
        public string SelectedPath { get; set; } = "";

        public bool? ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { Description = Description, SelectedPath = SelectedPath })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
