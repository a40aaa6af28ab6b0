using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SELLELIN.Controls
{
	/// <summary>
	/// Shows the dragged object (the first format of the drag data) through a data template, at a
	/// position given in the adorner layer's coordinates; DragDropUtility moves it with the cursor.
	/// A template selector chooses the template from the drag data itself (the DataObject).
	/// </summary>
	public class DraggedAdorner : Adorner
	{
		private readonly ContentPresenter m_presenter;
		private readonly AdornerLayer m_layer;
		private readonly Point m_origin;
		private double m_left;
		private double m_top;

		public DraggedAdorner(DataObject data, DataTemplate template, DataTemplateSelector templateSelector, FrameworkElement source, AdornerLayer layer)
			: base(source)
		{
			m_layer = layer;

			object content = data;
			string[] formats = data != null ? data.GetFormats() : null;
			if (formats != null && formats.Length > 0)
			{
				content = data.GetData(formats[0]);
			}

			m_presenter = new ContentPresenter();
			m_presenter.Content = content;
			m_presenter.ContentTemplate = templateSelector != null ? templateSelector.SelectTemplate(data, source) : template;
			m_presenter.Opacity = 0.7;
			IsHitTestVisible = false;

			// Positions are given in the layer's coordinates, the adorner draws in the source's.
			m_origin = source.TranslatePoint(new Point(), layer);

			m_layer.Add(this);
		}

		public void SetPosition(double left, double top)
		{
			m_left = left;
			m_top = top;
			m_layer.Update(AdornedElement);
		}

		public void Detach()
		{
			m_layer.Remove(this);
		}

		protected override Size MeasureOverride(Size constraint)
		{
			m_presenter.Measure(constraint);
			return m_presenter.DesiredSize;
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			m_presenter.Arrange(new Rect(finalSize));
			return finalSize;
		}

		protected override Visual GetVisualChild(int index)
		{
			return m_presenter;
		}

		protected override int VisualChildrenCount
		{
			get { return 1; }
		}

		public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
		{
			GeneralTransformGroup result = new GeneralTransformGroup();
			result.Children.Add(base.GetDesiredTransform(transform));
			result.Children.Add(new TranslateTransform(m_left - m_origin.X, m_top - m_origin.Y));
			return result;
		}
	}

	/// <summary>
	/// Marks where a dropped item will be inserted: a line along the first (top/left) or second
	/// (bottom/right) edge of the adorned item.
	/// </summary>
	public class InsertionAdorner : Adorner
	{
		private readonly AdornerLayer m_layer;
		private readonly bool m_isSeparatorHorizontal;
		private static readonly Pen s_pen = CreatePen();

		public InsertionAdorner(bool isSeparatorHorizontal, bool isInFirstHalf, UIElement adornedElement, AdornerLayer adornerLayer)
			: base(adornedElement)
		{
			m_isSeparatorHorizontal = isSeparatorHorizontal;
			IsInFirstHalf = isInFirstHalf;
			m_layer = adornerLayer;
			IsHitTestVisible = false;
			m_layer.Add(this);
		}

		/// <summary>
		/// True to mark the top (or left) edge, false for the bottom (or right) edge.
		/// </summary>
		public bool IsInFirstHalf { get; set; }

		public void Detach()
		{
			m_layer.Remove(this);
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			Size size = AdornedElement.RenderSize;
			Point start;
			Point end;
			if (m_isSeparatorHorizontal)
			{
				double y = IsInFirstHalf ? 0 : size.Height;
				start = new Point(0, y);
				end = new Point(size.Width, y);
			}
			else
			{
				double x = IsInFirstHalf ? 0 : size.Width;
				start = new Point(x, 0);
				end = new Point(x, size.Height);
			}
			drawingContext.DrawLine(s_pen, start, end);
		}

		private static Pen CreatePen()
		{
			Pen pen = new Pen(Brushes.Gray, 2);
			pen.Freeze();
			return pen;
		}
	}
}
