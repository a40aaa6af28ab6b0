/*
 * Draws a straight line from StartPoint to EndPoint with Pen and places two optional child
 * elements on it: Head centred on EndPoint and Tail centred on StartPoint. The Head and Tail
 * change callbacks attach each child as a visual child, measure it and centre a per-end
 * RotateTransform on it. ArrangeOverride sets both rotations' Angle from the line's direction and
 * positions the children. The IsHeadDirectional and IsTailDirectional flags decide whether that
 * rotation is put into, or taken out of, the child's RenderTransform.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using SELLELIN.Tools;

namespace SELLELIN.Controls
{
	public class Arrow : FrameworkElement
	{
		/// <summary>
		/// Shared with the Head's RenderTransform; its CenterX and CenterY hold half the Head's
		/// size and are also read by ArrangeOverride as the Head's half-extent.
		/// </summary>
		RotateTransform m_rotateHead = new RotateTransform();
		RotateTransform m_rotateTail = new RotateTransform();
		public Arrow()
		{
			HorizontalAlignment = HorizontalAlignment.Left;
			VerticalAlignment = VerticalAlignment.Top;

			// The default ends are 8x8 black circles. Head is assigned while IsHeadDirectional
			// still has its registered default of true, so the rotation is added. Setting the flag
			// to false afterwards then passes it to RemoveTransform.
			var head = new Ellipse();
			head.Fill = new SolidColorBrush(Colors.Black);
			head.Width = 8;
			head.Height = 8;
			Head = head;
			IsHeadDirectional = false;

			var tail = new Ellipse();
			tail.Fill = new SolidColorBrush(Colors.Black);
			tail.Width = 8;
			tail.Height = 8;
			Tail = tail;
			IsTailDirectional = false;
		}

		/// <summary>
		/// The default Pen is a single instance held in the metadata and used by every Arrow that
		/// does not set its own.
		/// </summary>
		public static DependencyProperty PenProperty =
		  DependencyProperty.Register(
			"Pen",
			typeof(Pen),
			typeof(Arrow),
			new FrameworkPropertyMetadata(new Pen(Brushes.Black, 2), FrameworkPropertyMetadataOptions.AffectsRender));
		public Pen Pen
		{
			get { return GetValue(PenProperty) as Pen; }
			set { SetValue(PenProperty, value); }
		}

		/// <summary>
		/// Changing either end point re-measures, re-arranges and redraws the arrow.
		/// </summary>
		public static DependencyProperty StartPointProperty =
		  DependencyProperty.Register(
			"StartPoint",
			typeof(Point),
			typeof(Arrow),
			new FrameworkPropertyMetadata(new Point(0, 0),
			  FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
		public Point StartPoint
		{
			get { return (Point)GetValue(StartPointProperty); }
			set { SetValue(StartPointProperty, value); }
		}

		public static DependencyProperty EndPointProperty =
		  DependencyProperty.Register(
			"EndPoint",
			typeof(Point),
			typeof(Arrow),
			new FrameworkPropertyMetadata(new Point(0, 0),
			  FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
		public Point EndPoint
		{
			get { return (Point)GetValue(EndPointProperty); }
			set { SetValue(EndPointProperty, value); }
		}

		public static DependencyProperty HeadProperty =
		  DependencyProperty.Register(
			"Head",
			typeof(FrameworkElement),
			typeof(Arrow),
			new FrameworkPropertyMetadata(
			  null,
			  FrameworkPropertyMetadataOptions.AffectsArrange |
			  FrameworkPropertyMetadataOptions.AffectsRender,
			  OnHeadChanged));
		public FrameworkElement Head
		{
			get { return GetValue(HeadProperty) as FrameworkElement; }
			set { SetValue(HeadProperty, value); }
		}
		/// <summary>
		/// Detaches the old element, both its size handler and its visual child, before attaching
		/// the new one, so only the current Head is parented to the arrow.
		/// </summary>
		private static void OnHeadChanged(
		  DependencyObject obj,
		  DependencyPropertyChangedEventArgs args)
		{
			var arrow = obj as Arrow;
			var oldHead = args.OldValue as FrameworkElement;
			if (oldHead != null)
			{
				oldHead.SizeChanged -= arrow.Head_SizeChanged;
				arrow.RemoveVisualChild(oldHead);
			}
			var newHead = args.NewValue as FrameworkElement;
			if (newHead != null)
			{
				newHead.SizeChanged += arrow.Head_SizeChanged;
				arrow.AddVisualChild(newHead);

				// Measuring with unbounded space gives the new head's natural size at once, so the
				// rotation centre is valid before any SizeChanged; an 8x8 ellipse gives a centre
				// of (4,4).
				newHead.Measure(new Size(
				  double.PositiveInfinity,
				  double.PositiveInfinity));
				arrow.m_rotateHead.CenterX = newHead.DesiredSize.Width * 0.5;
				arrow.m_rotateHead.CenterY = newHead.DesiredSize.Height * 0.5;
				if (arrow.IsHeadDirectional)
				{
					newHead.RenderTransform =
					  TransformUtility.AddTransform(
						newHead.RenderTransform,
						arrow.m_rotateHead);
				}
			}
		}
		/// <summary>
		/// Keeps the rotation centred when the head is resized after assignment.
		/// </summary>
		private void Head_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			m_rotateHead.CenterX = e.NewSize.Width * 0.5;
			m_rotateHead.CenterY = e.NewSize.Height * 0.5;
		}

		public static DependencyProperty IsHeadDirectionalProperty =
		  DependencyProperty.Register(
			"IsHeadDirectional",
			typeof(bool),
			typeof(Arrow),
			new FrameworkPropertyMetadata(
			  true,
			  OnHeadDirectionalChanged));
		public bool IsHeadDirectional
		{
			get { return (bool)GetValue(IsHeadDirectionalProperty); }
			set { SetValue(IsHeadDirectionalProperty, value); }
		}
		/// <summary>
		/// Ignores the flag change while no Head is set.
		/// </summary>
		private static void OnHeadDirectionalChanged(
		  DependencyObject obj,
		  DependencyPropertyChangedEventArgs args)
		{
			var arrow = obj as Arrow;
			if (arrow.Head == null)
			{
				return;
			}
			if ((bool)args.NewValue)
			{
				// With no Head set, the flag takes effect when a Head is later assigned.
				arrow.Head.RenderTransform =
				  TransformUtility.AddTransform(
					arrow.Head.RenderTransform,
					arrow.m_rotateHead);
			}
			else
			{
				arrow.Head.RenderTransform =
				  TransformUtility.RemoveTransform(
					arrow.Head.RenderTransform,
					arrow.m_rotateHead);
			}
		}

		public static DependencyProperty TailProperty =
		  DependencyProperty.Register(
			"Tail",
			typeof(FrameworkElement),
			typeof(Arrow),
			new FrameworkPropertyMetadata(
			  null,
			  FrameworkPropertyMetadataOptions.AffectsArrange |
			  FrameworkPropertyMetadataOptions.AffectsRender,
			  OnTailChanged));
		public FrameworkElement Tail
		{
			get { return GetValue(TailProperty) as FrameworkElement; }
			set { SetValue(TailProperty, value); }
		}
		/// <summary>
		/// Mirrors OnHeadChanged for the Tail, using m_rotateTail and Tail_SizeChanged.
		/// </summary>
		private static void OnTailChanged(
		  DependencyObject obj,
		  DependencyPropertyChangedEventArgs args)
		{
			var arrow = obj as Arrow;
			var oldTail = args.OldValue as FrameworkElement;
			if (oldTail != null)
			{
				oldTail.SizeChanged -= arrow.Tail_SizeChanged;
				arrow.RemoveVisualChild(oldTail);
			}
			var newTail = args.NewValue as FrameworkElement;
			if (newTail != null)
			{
				newTail.SizeChanged += arrow.Tail_SizeChanged;
				arrow.AddVisualChild(newTail);

				newTail.Measure(new Size(
				  double.PositiveInfinity,
				  double.PositiveInfinity));
				arrow.m_rotateTail.CenterX = newTail.DesiredSize.Width * 0.5;
				arrow.m_rotateTail.CenterY = newTail.DesiredSize.Height * 0.5;
				if (arrow.IsTailDirectional)
				{
					newTail.RenderTransform =
					  TransformUtility.AddTransform(
						newTail.RenderTransform,
						arrow.m_rotateTail);
				}
			}
		}
		private void Tail_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			m_rotateTail.CenterX = e.NewSize.Width * 0.5;
			m_rotateTail.CenterY = e.NewSize.Height * 0.5;
		}

		public static DependencyProperty IsTailDirectionalProperty =
		  DependencyProperty.Register(
			"IsTailDirectional",
			typeof(bool),
			typeof(Arrow),
			new FrameworkPropertyMetadata(
			  true,
			  OnTailDirectionalChanged));
		public bool IsTailDirectional
		{
			get { return (bool)GetValue(IsTailDirectionalProperty); }
			set { SetValue(IsTailDirectionalProperty, value); }
		}
		private static void OnTailDirectionalChanged(
		  DependencyObject obj,
		  DependencyPropertyChangedEventArgs args)
		{
			var arrow = obj as Arrow;
			if (arrow.Tail == null)
			{
				return;
			}
			if ((bool)args.NewValue)
			{
				arrow.Tail.RenderTransform =
				  TransformUtility.AddTransform(
					arrow.Tail.RenderTransform,
					arrow.m_rotateTail);
			}
			else
			{
				arrow.Tail.RenderTransform =
				  TransformUtility.RemoveTransform(
					arrow.Tail.RenderTransform,
					arrow.m_rotateTail);
			}
		}

		/// <summary>
		/// With a null Pen no line is drawn, and only the child elements are shown.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
			if (Pen != null)
			{
				drawingContext.DrawLine(Pen, StartPoint, EndPoint);
			}
			base.OnRender(drawingContext);
		}

		/// <summary>
		/// The desired size is the bounding box of the two points only, without Head or Tail; start
		/// (10,20) and end (40,5) give 30x15.
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			var start = StartPoint;
			var end = EndPoint;
			return new Size(
			  Math.Abs(start.X - end.X),
			  Math.Abs(start.Y - end.Y));
		}

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			var start = StartPoint;
			var end = EndPoint;
			double left, right, top, bottom;
			// Orders the coordinates so the rectangle has non-negative width and height whichever
			// way the arrow points.
			if (start.X > end.X)
			{
				left = end.X;
				right = start.X;
			}
			else
			{
				left = start.X;
				right = end.X;
			}
			if (start.Y > end.Y)
			{
				top = end.Y;
				bottom = start.Y;
			}
			else
			{
				top = start.Y;
				bottom = end.Y;
			}
			// Gives the line direction in degrees, from -180 to 180; start (0,0) and end (10,10)
			// give atan2(10,10) = 45, and a line pointing straight left gives 180. Both ends get
			// the same angle.
			double angle = Math.Atan2(end.Y - start.Y, end.X - start.X) / Math.PI * 180;
			m_rotateHead.Angle = angle;
			m_rotateTail.Angle = angle;
			var rect = new Rect(left, top, right - left, bottom - top);
			if (Head != null)
			{
				// The head box is twice the rotation centre on each axis, placed so its centre
				// sits on EndPoint; with centre (4,4) and EndPoint (40,5) it is arranged at (36,1)
				// with size 8x8.
				var centerVect = new Vector(m_rotateHead.CenterX, m_rotateHead.CenterY);
				var x = EndPoint.X;

				x = x - centerVect.X;
				var y = EndPoint.Y;
				y = y - centerVect.Y;
				Head.Arrange(
				  new Rect(
					new Point(x, y), // Center around the point
					new Size(
					  m_rotateHead.CenterX * 2,
					  m_rotateHead.CenterY * 2)));
				// Grows the reported rectangle by half the head size on each axis.
				rect.Width += centerVect.X;
				rect.Height += centerVect.Y;
				if (end.X - m_rotateHead.CenterX < start.X - m_rotateTail.CenterX)
				{
					rect.X -= centerVect.X;
				}
				if (end.Y - m_rotateHead.CenterY < start.Y - m_rotateTail.CenterY)
				{
					rect.Y -= centerVect.Y;
				}
			}
			if (Tail != null)
			{
				// Places the Tail the same way, centred on StartPoint.
				var centerVect = new Vector(m_rotateTail.CenterX, m_rotateTail.CenterY);
				var x = StartPoint.X;

				x = x - centerVect.X;
				var y = StartPoint.Y;
				y = y - centerVect.Y;
				Tail.Arrange(
				  new Rect(
					new Point(x, y), // Center around the point
					new Size(
					  m_rotateTail.CenterX * 2,
					  m_rotateTail.CenterY * 2)));
				rect.Width += centerVect.X;
				rect.Height += centerVect.Y;
				if (start.X - m_rotateTail.CenterX < end.X - m_rotateHead.CenterX)
				{
					rect.X -= centerVect.X;
				}
				if (start.Y - m_rotateTail.CenterY < end.Y - m_rotateHead.CenterY)
				{
					rect.Y -= centerVect.Y;
				}
			}
			// Only the size of the combined rectangle is returned to the layout system.
			return rect.Size;
		}

		/// <summary>
		/// Index 0 is Head when present, otherwise Tail. Given VisualChildrenCount, index 1 is only
		/// reached when both exist, and it is then Tail.
		/// </summary>
		protected override Visual GetVisualChild(int index)
		{
			switch (index)
			{
				case 0:
					return (Head == null) ? Tail : Head;
				case 1:
					return Tail;
			}
			return null;
		}

		/// <summary>
		/// Counts 0, 1 or 2 children, matching the elements attached in the change callbacks.
		/// </summary>
		protected override int VisualChildrenCount
		{
			get
			{
				int result = 0;
				if (Head != null)
				{
					result++;
				}
				if (Tail != null)
				{
					result++;
				}
				return result;
			}
		}

		protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
		{
			// A circle of radius 6 around the pointer, tested against the line stroked with Pen,
			// so the pen's thickness widens the area that counts as a hit.
			var mouse = new EllipseGeometry(hitTestParameters.HitPoint, 6, 6);
			var line = new LineGeometry(StartPoint, EndPoint);
			// Any overlap of the circle and the stroked line counts as a hit here.
			var result = line.StrokeContainsWithDetail(Pen, mouse);
			if (result == IntersectionDetail.Intersects ||
			  result == IntersectionDetail.FullyContains ||
			  result == IntersectionDetail.FullyInside)
			{
				return new PointHitTestResult(this, hitTestParameters.HitPoint);
			}
			// Returning null reports no hit on the line.
			return null;
		}
	}
}
