/*
 * Draws a picture over the top-left corner of the adorned element at the picture's own rendered
 * size, without scaling it to the element. The picture is either an Image control passed in by the
 * caller or a bitmap loaded from a URI string.
 */
using System;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace GaldaRix.FamilyBrowser.UIView
{
    public class ImageAdorner: Adorner
    {
        private readonly Image _image;
        public ImageAdorner(UIElement adornedElement,Image image) : base(adornedElement)
        {
            _image = image;
        }
        public ImageAdorner(UIElement adornedElement, string imgSource) : base(adornedElement)
        {
            BitmapImage bitmapImage = new BitmapImage(new Uri(imgSource));
            _image = new Image { Source = bitmapImage };
            // Never placed in a layout, so it is arranged here at the bitmap's size for OnRender.
            _image.Arrange(new Rect(new Size(bitmapImage.Width, bitmapImage.Height)));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            Rect adornedElementRect = new Rect(AdornedElement.RenderSize);
            // For a caller's Image, RenderSize comes from that control's own last layout, so an
            // Image that was never laid out gives a zero-size rectangle.
            Rect myRect = new Rect(adornedElementRect.TopLeft, _image.RenderSize);
            drawingContext.DrawImage(_image.Source, myRect);
        }
    }
}
