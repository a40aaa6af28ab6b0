using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SELLELIN.Controls
{
    /// <summary>
    /// Adorner that draws a translucent rectangle over the adorned element.
    /// </summary>
    public class TargetAdorner : Adorner
    {
        private AdornerLayer adornerLayer = null;
        static Brush fillBrush = null;
        static Pen outlinePen = null;
        /// <summary>
        /// Runs once per type: the brush and pen are frozen so every instance can share them and
        /// WPF skips change tracking on them.
        /// </summary>
        static TargetAdorner()
        {
            // Alpha 150 of 255 gives a partly see-through dark outline; the fill below uses alpha
            // 70 for a lighter top-to-bottom gradient.
            SolidColorBrush color = new SolidColorBrush(Color.FromArgb(150, 40, 40, 40));
            color.Freeze();
            outlinePen = new Pen { Brush = color, Thickness = 0.6 };
            outlinePen.Freeze();

            fillBrush = new LinearGradientBrush(Color.FromArgb(70, 140, 140, 140), Color.FromArgb(70, 40, 40, 40), new Point(0, 0), new Point(0, 1));
            fillBrush.Freeze();
        }

        /// <summary>
        /// Construct a new target adorner.
        /// </summary>
        /// <param name="adornedElement">The element to be decorated.</param>
        /// <param name="adornerLayer">The layer for drawing these decorations.</param>
        public TargetAdorner(UIElement adornedElement, AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            this.adornerLayer = adornerLayer;
            // Hit testing is off so mouse input passes through the overlay to the adorned element.
            this.IsHitTestVisible = false;
            // The adorner adds itself to the layer it was given, and Detach removes it from that
            // same layer.
            this.adornerLayer.Add(this);
        }

        /// <summary>
        /// When overridden in a derived class, participates in rendering operations that are directed by the layout system. The rendering instructions for this element are not used directly when this method is invoked, and are instead preserved for later asynchronous use by layout and drawing.
        /// </summary>
        /// <param name="drawingContext">The drawing instructions for a specific element. This context is provided to the layout system.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect rectangle;

            // Determine the boundaries
            CalculateRectangle(out rectangle);

            drawingContext.DrawRectangle(fillBrush, outlinePen, rectangle);
        }

        /// <summary>
        /// Calculate the boundaries of the adorned element
        /// </summary>
        /// <param name="rectangle">The rectangle to return the boundaries</param>
        private void CalculateRectangle(out Rect rectangle)
        {
            // Adorner coordinates match the adorned element's, so the origin plus RenderSize
            // covers the whole element.
            rectangle = new Rect();
            rectangle.X = 0;
            rectangle.Y = 0;
            rectangle.Width = AdornedElement.RenderSize.Width;
            rectangle.Height = AdornedElement.RenderSize.Height;
        }

        /// <summary>
        /// Detach the adorners
        /// </summary>
        public void Detach()
        {
            adornerLayer.Remove(this);
        }
    }
}
