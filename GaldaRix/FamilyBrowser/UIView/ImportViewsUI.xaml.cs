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

        // The source project stays open while the window is; closing the window closes it. A
        // window closed before a project was opened into it has nothing to close.
        private void ImportViewsWindow_Closed(object sender, System.EventArgs e)
        {
            if (DataContext is ViewModel.ImportViewsVM viewModel && viewModel.RevitSourceDocument != null)
                viewModel.CloseWindowCmd.Execute(null);
        }
    }
}
