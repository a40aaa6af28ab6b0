/*
 * Draws a translucent gray gradient rectangle with a thin dark outline over the adorned element's
 * whole render area. The adorner adds itself to the given layer when constructed and stays until
 * Detach removes it. Hit testing is off, so mouse input passes through to the element underneath.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;

namespace SELLELIN.Controls
{
	public class TargetAdorner : Adorner
	{
		private AdornerLayer adornerLayer;
		private static readonly Brush fillBrush;
		private static readonly Pen outlinePen;

		static TargetAdorner()
		{
			// Brushes and pen are created and frozen once, then shared by every instance; frozen
			// objects cannot be changed afterwards.
			var brush = new SolidColorBrush(Color.FromArgb(150, 40, 40, 40));
			brush.Freeze();

			outlinePen = new Pen();
			outlinePen.Brush = brush;
			outlinePen.Thickness = 0.6;
			outlinePen.Freeze();

			fillBrush = new LinearGradientBrush(
				Color.FromArgb(70, 140, 140, 140),
				Color.FromArgb(70, 40, 40, 40),
				new Point(0, 0),
				new Point(0, 1));
			fillBrush.Freeze();
		}

		public TargetAdorner(UIElement adornedElement, AdornerLayer adornerLayer)
			: base(adornedElement)
		{
			this.adornerLayer = adornerLayer;
			this.IsHitTestVisible = false;
			this.adornerLayer.Add(this);
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			Rect rect;
			CalculateRectangle(out rect);

			drawingContext.DrawRectangle(fillBrush, outlinePen, rect);
		}

		private void CalculateRectangle(out Rect rectangle)
		{
			rectangle = new Rect();
			rectangle.X = 0;
			rectangle.Y = 0;
			rectangle.Width = this.AdornedElement.RenderSize.Width;
			rectangle.Height = this.AdornedElement.RenderSize.Height;
		}

		public void Detach()
		{
			this.adornerLayer.Remove(this);
		}
	}
}
