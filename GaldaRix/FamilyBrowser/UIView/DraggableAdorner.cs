/*
 * Paints a rectangle the size of a ListViewItem over that item, using a clone of its background,
 * and ignores hit tests. CenterOffset is minus half the size, e.g. (-50, -10) for a 100 by 20
 * item; nothing here applies it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace GaldaRix.FamilyBrowser.UIView
{
    public class DraggableAdorner : Adorner
    {
        private Rect renderRect;
        private Brush renderBrush;
        public Point CenterOffset;
        public DraggableAdorner(ListViewItem adornedElement) : base(adornedElement)
        {
            this.renderRect = new Rect(adornedElement.RenderSize);
            this.IsHitTestVisible = false;

            this.renderBrush = adornedElement.Background.Clone();
            this.CenterOffset = new Point(-this.renderRect.Width / 2, -this.renderRect.Height / 2);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(this.renderBrush, null, this.renderRect);
        }
    }
}
