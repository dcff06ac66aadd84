using System.Windows;

namespace GaldaRix.ThumbnailMaker.View
{
    /// <summary>
    /// The Thumbnail Maker's settings; its commands come from the SettingsViewModel that
    /// SettingAction sets as DataContext. Cancel closes it through IsCancel.
    /// </summary>
    public partial class SettingsDialog : Window
    {
        public SettingsDialog()
        {
            this.InitializeComponent();
            RevitParentWindow.SetRevitAsParent(this);
            ThemeManager.ThemeManager.SetResource(this.Resources);
        }
    }
}
