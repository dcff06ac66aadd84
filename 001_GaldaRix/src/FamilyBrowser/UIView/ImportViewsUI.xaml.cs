using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;

namespace GaldaRix.FamilyBrowser.UIView
{
    /// <summary>
    /// ImportViewsUI.xaml 的交互逻辑
    /// </summary>
    public partial class ImportViewsUI : Window
    {
        public ImportViewsUI()
        {
            InitializeComponent();

            // Theme resources are applied after InitializeComponent has loaded the XAML.
            GaldaRix.ThemeManager.ThemeManager.SetResource(this.Resources);
        }
    }
}
