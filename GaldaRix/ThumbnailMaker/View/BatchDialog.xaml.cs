using System.Windows;

namespace GaldaRix.ThumbnailMaker.View
{
    /// <summary>
    /// The batch wizard over a PreBatchViewModel: choose, preview the files, process.
    /// </summary>
    public partial class BatchDialog : Window
    {
        public delegate void ProgressGaldaRixDelegate();

        public BatchDialog()
        {
            this.InitializeComponent();
            RevitParentWindow.SetRevitAsParent(this);
            ThemeManager.ThemeManager.SetResource(this.Resources);
        }

        /// <summary>
        /// Run through the dispatcher at Background priority while the batch loop holds the UI
        /// thread, so the progress the bindings already carry gets drawn.
        /// </summary>
        public void UpdateStatus()
        {
            UpdateLayout();
        }
    }
}
