/*
 * Shows a hit-test-transparent picture of an element in the adorner layer. The picture is painted
 * from the element through a VisualBrush and moved by a fixed offset. The rectangle carrying the
 * picture is the adorner's single visual child, so measuring, arranging and rendering all pass
 * through it. The offset is added on top of the layer's own placement transform.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GaldaRix.FamilyBrowser.UIView
{
    /// <summary>
    /// Hosts a picture of the dragged element as its visual child and shifts it by offset during a
    /// drag; the element itself stays in its own parent.
    /// </summary>
    public class DragAdorner : Adorner
    {
        private readonly UIElement adorningElement;
        private readonly Point offset;

        public DragAdorner(UIElement adornedElement, Point offset) : base(adornedElement)
        {
            // The rectangle's size is read once from the element's current RenderSize, so a later
            // resize of the element does not resize the picture.
            adorningElement = new Rectangle//被拖动的视图
            {
                Width = adornedElement.RenderSize.Width,
                Height = adornedElement.RenderSize.Height,
                Fill = new VisualBrush(adornedElement),
            };
            // Registering the child here, together with VisualChildrenCount and GetVisualChild, is
            // what lets WPF render and lay out the rectangle.
            AddVisualChild(adorningElement);
            this.offset = offset;
            IsHitTestVisible = false;
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            return adorningElement;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            adorningElement.Measure(constraint);
            return adorningElement.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            adorningElement.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        

        protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
        {
            return null;
        }
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return null;
        }
        /// <summary>
        /// Example: an offset of (10, -5) shifts the picture 10 units right and 5 units up from
        /// where the layer would otherwise place it.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(offset.X, offset.Y));
            return result;
        }
    }
}
