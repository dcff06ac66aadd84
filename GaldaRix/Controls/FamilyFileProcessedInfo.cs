/*
 * Result entry for one family after processing, holding the before and after images and a
 * Processed flag that the visibility properties read. ShowError and ShowContextMenu are recomputed
 * from Processed on every read, are always opposite, and ignore assignment. The explicit
 * conversion turns a pre-processed entry into an unprocessed result that shows the warning image.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace GaldaRix.Controls
{
    public class FamilyFileProcessedInfo : FamilyFileInfo
    {
        public bool Processed { get; set; }
        public BitmapSource BeforeProcessingImage { get; set; }
        public string NotProcessedReason { get; set; }
        public Visibility ShowUpgraded { get; set; }
        public Visibility ShowError { get => GetShowError(); set { } }
        public Visibility ShowContextMenu { get => GetShowContextMenu(); set { } }
        private Visibility GetShowContextMenu()
        {
            if (Processed)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
        private Visibility GetShowError()
        {
            if (Processed)
                return Visibility.Collapsed;
            return Visibility.Visible;
        }
        public FamilyFileProcessedInfo(BitmapSource targetBeforeProcessingImage, BitmapSource targetImage, string targetFileName, string category)
            : base(targetImage, targetFileName, category)
        {
            BeforeProcessingImage = targetBeforeProcessingImage;
            ShowUpgraded = Visibility.Collapsed;
            ShowError = Visibility.Collapsed;
        }

        public static explicit operator FamilyFileProcessedInfo(FamilyFilePreProcessedInfo preProcessedInfo)
        {

            if (preProcessedInfo == null) return null;

            // The pre-processing image becomes BeforeProcessingImage, and the null image is
            // replaced at once by the warning image. Processed stays false, so ShowError is
            // Visible, and NotProcessedReason is not copied.
            return new FamilyFileProcessedInfo(preProcessedInfo.Image, null, preProcessedInfo.FileName, preProcessedInfo.FileCategory)
            {
                RevitVersionThatFileWasSavedIn = preProcessedInfo.RevitVersionThatFileWasSavedIn,
                Image = Utils.Images.ConvertBitmapSource("warning64Framed.png")
            };
        }
    }
}
