/*
 * Draws a straight line from StartPoint to EndPoint with Pen and places two optional child
 * elements: Head centred on EndPoint and Tail centred on StartPoint. The change callbacks for Head
 * and Tail detach the old child and attach the new one as a visual child. They also hook
 * SizeChanged so that each end's RotateTransform keeps its centre in the middle of the child. The
 * directional flags add or remove that same transform on the child. ArrangeOverride computes the
 * line angle, writes it to both rotations, arranges both children, and returns the points'
 * bounding box widened by the children's half sizes. HitTestCore checks the stroked line against a
 * circle of radius 6 around the hit point.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

using SELLELIN.Tools;

namespace SELLELIN.Controls
{
  /// <summary>
  /// Zeichenelement, das einen Pfeil darstellt.
  /// </summary>
  public class Arrow : FrameworkElement
  {
    /// <summary>
    /// Abhängigkeitsprop. Stift für den Pfeil.
    /// </summary>
    public static DependencyProperty PenProperty =
        DependencyProperty.Register(
            "Pen",
            typeof(Pen),
            typeof(Arrow),
            new FrameworkPropertyMetadata(new Pen(Brushes.Black, 2), FrameworkPropertyMetadataOptions.AffectsRender)
        );

    /// <summary>
    /// Abhängigkeitsprop. Startpunkt der Linie.
    /// </summary>
    public static DependencyProperty StartPointProperty =
        DependencyProperty.Register(
            "StartPoint",
            typeof(Point),
            typeof(Arrow),
            new FrameworkPropertyMetadata(new Point(0, 0),
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender)
        );

    /// <summary>
    /// Abhängigkeitsprop. Endpunkt der Linie.
    /// </summary>
    public static DependencyProperty EndPointProperty =
        DependencyProperty.Register(
            "EndPoint",
            typeof(Point),
            typeof(Arrow),
            new FrameworkPropertyMetadata(new Point(0, 0),
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender)
        );

    /// <summary>
    /// Abhängigkeitsprop. Pfeilende.
    /// </summary>
    public static DependencyProperty HeadProperty =
        DependencyProperty.Register(
            "Head",
            typeof(FrameworkElement),
            typeof(Arrow),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
                OnHeadChanged
            )
        );

    /// <summary>
    /// Abhängigkeitsprop. Pfeilende dreht sich nach dem Pfeil.
    /// </summary>
    public static DependencyProperty IsHeadDirectionalProperty =
        DependencyProperty.Register(
            "IsHeadDirectional",
            typeof(bool),
            typeof(Arrow),
            new FrameworkPropertyMetadata(
                true,
                OnHeadDirectionalChanged
            )
        );

    /// <summary>
    /// Abhängigkeitsprop. Pfeilbeginn.
    /// </summary>
    public static DependencyProperty TailProperty =
        DependencyProperty.Register(
            "Tail",
            typeof(FrameworkElement),
            typeof(Arrow),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
                OnTailChanged
            )
        );

    /// <summary>
    /// Abhängigkeitsprop. Pfeilbeginn dreht sich nach dem Pfeil.
    /// </summary>
    public static DependencyProperty IsTailDirectionalProperty =
        DependencyProperty.Register(
            "IsTailDirectional",
            typeof(bool),
            typeof(Arrow),
            new FrameworkPropertyMetadata(
                true,
                OnTailDirectionalChanged
            )
        );

    /// <summary>
    /// One rotation object per end, kept for the element's lifetime and reused when Head or Tail is
    /// replaced; its centre follows the child's half size and its Angle is written in
    /// ArrangeOverride.
    /// </summary>
    private RotateTransform m_rotateHead = new RotateTransform();
    private RotateTransform m_rotateTail = new RotateTransform();

    /// <summary>
    /// Konstruktor.
    /// </summary>
    public Arrow()
    {
      // Pins the element to the top-left corner of its layout slot, so StartPoint and EndPoint are
      // measured from that corner rather than from a centred or stretched position.
      HorizontalAlignment = HorizontalAlignment.Left;
      VerticalAlignment = VerticalAlignment.Top;

      // The default head is an 8x8 filled dot, so OnHeadChanged measures it and sets the rotation
      // centre to (4,4).
      Head = new Ellipse() 
      { 
        Fill = new SolidColorBrush(Colors.Black), 
        Width = 8,
        Height = 8
      };
      // Head is assigned while IsHeadDirectional still holds its default true, so the rotation is
      // attached first and removed again here.
      IsHeadDirectional = false;

      Tail = new Ellipse()
      {
        Fill = new SolidColorBrush(Colors.Black),
        Width = 8,
        Height = 8
      };
      // A round dot looks the same at any angle, so the default tail, like the head, starts
      // without the rotation.
      IsTailDirectional = false;
    }

    #region Stifteigenschaften
    /// <summary>
    /// Der Stift der Linie.
    /// </summary>
    public Pen Pen
    {
      // Defaults to a black pen 2 wide; with null, OnRender draws no line, but the children are
      // still shown.
      get { return (Pen)GetValue(PenProperty); }
      set { SetValue(PenProperty, value); }
    }
    #endregion

    #region StartPointEigenschaften
    /// <summary>
    /// Der Startpunkt der Linie.
    /// </summary>
    public Point StartPoint
    {
      // Changing either point re-runs measure, arrange and render, so the size and the end
      // positions follow the line.
      get { return (Point)GetValue(StartPointProperty); }
      set { SetValue(StartPointProperty, value); }
    }
    #endregion

    #region EndPointEigenschaften
    /// <summary>
    /// Der Endpunkt der Linie.
    /// </summary>
    public Point EndPoint
    {
      get { return (Point)GetValue(EndPointProperty); }
      set { SetValue(EndPointProperty, value); }
    }
    #endregion

    #region HeadEigenschaften
    /// <summary>
    /// Das Pfeilende.
    /// </summary>
    public FrameworkElement Head
    {
      get { return GetValue(HeadProperty) as FrameworkElement; }
      set { SetValue(HeadProperty, value); }
    }

    /// <summary>
    /// Runs on every Head assignment: it first unhooks and detaches the old child, then attaches
    /// the new one.
    /// </summary>
    private static void OnHeadChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      Arrow arrow = obj as Arrow;
      FrameworkElement oldValue = args.OldValue as FrameworkElement;
      if(oldValue != null)
      {
        // Unhooking stops a replaced head from moving the centre of the rotation, which now
        // belongs to the new head.
        oldValue.SizeChanged -= arrow.Head_SizeChanged;
        arrow.RemoveVisualChild(oldValue);
      }

      FrameworkElement newValue = args.NewValue as FrameworkElement;
      if (newValue != null)
      {
        newValue.SizeChanged += arrow.Head_SizeChanged;
        // After this, VisualChildrenCount and GetVisualChild report the new head, so WPF renders
        // it and hit-tests it.
        arrow.AddVisualChild(newValue);
        
        // Measuring with unlimited space gives the child's natural size before the first layout
        // pass, so the rotation centre and the arrange rectangle are already correct on the first
        // arrange.
        newValue.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        arrow.m_rotateHead.CenterX = newValue.DesiredSize.Width / 2.0;
        arrow.m_rotateHead.CenterY = newValue.DesiredSize.Height / 2.0;

        if(arrow.IsHeadDirectional)
          newValue.RenderTransform = TransformUtility.AddTransform(newValue.RenderTransform, arrow.m_rotateHead);
      }
    }

    /// <summary>
    /// Keeps the rotation centre in the middle of the head's rendered size, e.g. 10x6 gives (5,3);
    /// ArrangeOverride uses this centre to position and size the head.
    /// </summary>
    private void Head_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      m_rotateHead.CenterX = e.NewSize.Width / 2.0;
      m_rotateHead.CenterY = e.NewSize.Height / 2.0;
    }

    /// <summary>
    /// Richtung des Head dreht sich in Pfeilrichtung.
    /// </summary>
    public bool IsHeadDirectional
    {
      get { return (bool)GetValue(IsHeadDirectionalProperty); }
      set { SetValue(IsHeadDirectionalProperty, value); }
    }

    private static void OnHeadDirectionalChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      Arrow arrow = obj as Arrow;
      // Without a Head the flag takes effect when one is assigned. Add and remove use the same
      // m_rotateHead instance, so removal finds the transform added earlier.
      if (arrow.Head == null)
        return;
      // True adds the rotation to whatever RenderTransform the head already has; false takes out
      // only that rotation.
      if ((bool)args.NewValue)
      {
        arrow.Head.RenderTransform = TransformUtility.AddTransform(arrow.Head.RenderTransform, arrow.m_rotateHead);
      }
      else
      {
        arrow.Head.RenderTransform = TransformUtility.RemoveTransform(arrow.Head.RenderTransform, arrow.m_rotateHead);
      }
    }
    #endregion

    #region TailEigenschaften
    /// <summary>
    /// Der Pfeilbeginn.
    /// </summary>
    public FrameworkElement Tail
    {
      get { return GetValue(TailProperty) as FrameworkElement; }
      set { SetValue(TailProperty, value); }
    }

    /// <summary>
    /// Mirror of OnHeadChanged for the tail, using m_rotateTail and Tail_SizeChanged.
    /// </summary>
    private static void OnTailChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      Arrow arrow = obj as Arrow;
      FrameworkElement oldValue = args.OldValue as FrameworkElement;
      if (oldValue != null)
      {
        oldValue.SizeChanged -= arrow.Tail_SizeChanged;
        arrow.RemoveVisualChild(oldValue);
      }

      FrameworkElement newValue = args.NewValue as FrameworkElement;
      if (newValue != null)
      {
        newValue.SizeChanged += arrow.Tail_SizeChanged;
        arrow.AddVisualChild(newValue);

        newValue.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        arrow.m_rotateTail.CenterX = newValue.DesiredSize.Width / 2.0;
        arrow.m_rotateTail.CenterY = newValue.DesiredSize.Height / 2.0;

        if (arrow.IsTailDirectional)
          newValue.RenderTransform = TransformUtility.AddTransform(newValue.RenderTransform, arrow.m_rotateTail);
      }
    }

    /// <summary>
    /// Same as Head_SizeChanged, for the tail's rotation centre.
    /// </summary>
    private void Tail_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      m_rotateTail.CenterX = e.NewSize.Width / 2.0;
      m_rotateTail.CenterY = e.NewSize.Height / 2.0;
    }

    /// <summary>
    /// Richtung des Tail dreht sich in Pfeilrichtung.
    /// </summary>
    public bool IsTailDirectional
    {
      get { return (bool)GetValue(IsTailDirectionalProperty); }
      set { SetValue(IsTailDirectionalProperty, value); }
    }

    private static void OnTailDirectionalChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      Arrow arrow = obj as Arrow;
      // Same rules as for the head.
      if (arrow.Tail == null)
        return;
      if ((bool)args.NewValue)
      {
        arrow.Tail.RenderTransform = TransformUtility.AddTransform(arrow.Tail.RenderTransform, arrow.m_rotateTail);
      }
      else
      {
        arrow.Tail.RenderTransform = TransformUtility.RemoveTransform(arrow.Tail.RenderTransform, arrow.m_rotateTail);
      }
    }
    #endregion


    /// <summary>
    /// The line is drawn in this element's own coordinates; the head and tail are drawn separately
    /// as visual children.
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
    /// The constraint is ignored; the desired size is just the span of the two points, e.g. (10,20)
    /// to (40,5) gives 30x15. Room for the ends is added only in ArrangeOverride.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
      Point start = StartPoint;
      Point end = EndPoint;

      return new Size(Math.Abs(start.X - end.X), Math.Abs(start.Y - end.Y));
    }

    protected override Size ArrangeOverride(Size arrangeSize)
    {
      Point start = StartPoint;
      Point end = EndPoint;

      // Sorts the coordinates so that the bounding box has a non-negative width and height
      // whichever way the line runs.
      double left, right;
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

      double top, bottom;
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

      // Atan2 takes dy before dx and returns radians, which are converted to degrees. With WPF's
      // downward y axis, dx=0 and dy=10 gives 90°, pointing down. Both ends receive the same
      // angle.
      double angle = Math.Atan2(end.Y - start.Y, end.X - start.X);
      double degree = ((angle / Math.PI) * 180);

      m_rotateHead.Angle = degree;
      m_rotateTail.Angle = degree;

      // Bounding box of the bare line, before the ends are added.
      Rect bounds = new Rect(left, top, right - left, bottom - top);

      if(Head != null)
      {
        Vector center = new Vector(m_rotateHead.CenterX, m_rotateHead.CenterY);

        // The head's rectangle starts at EndPoint minus its centre and is twice the centre in
        // size, so the head sits centred on the endpoint; e.g. an 8x8 head at (40,5) is arranged
        // at (36,1,8,8).
        double x = EndPoint.X;
        x -= center.X;
        double y = EndPoint.Y;
        y -= center.Y;

        Head.Arrange(new Rect(new Point(x, y), new Size(m_rotateHead.CenterX * 2, m_rotateHead.CenterY * 2)));

        // Half of the head's size is added to the box.
        bounds.Width += center.X;
        bounds.Height += center.Y;

        if (end.X - m_rotateHead.CenterX < start.X - m_rotateTail.CenterX)
          bounds.X -= center.X;
        if (end.Y - m_rotateHead.CenterY < start.Y - m_rotateTail.CenterY)
          bounds.Y -= center.Y;
      }

      if (Tail != null)
      {
        Vector center = new Vector(m_rotateTail.CenterX, m_rotateTail.CenterY);

        double x = StartPoint.X;
        x -= center.X;
        double y = StartPoint.Y;
        y -= center.Y;

        Tail.Arrange(new Rect(new Point(x, y), new Size(m_rotateTail.CenterX * 2, m_rotateTail.CenterY * 2)));

        // Half of the tail's size is added to the box.
        bounds.Width += center.X;
        bounds.Height += center.Y;

        if (start.X - m_rotateTail.CenterX < end.X - m_rotateHead.CenterX)
          bounds.X -= center.X;
        if (start.Y - m_rotateTail.CenterY < end.Y - m_rotateHead.CenterY)
          bounds.Y -= center.Y;
      }



      // Only the size is returned. For (10,20) to (40,5) with both 8x8 ends this is 30+4+4 by
      // 15+4+4, i.e. 38x23.
      return bounds.Size;
    }

    /// <summary>
    /// The order matches VisualChildrenCount: index 0 is Head when there is one, otherwise Tail;
    /// index 1 is reached only when both exist, and it is then Tail.
    /// </summary>
    protected override Visual GetVisualChild(int index)
    {
      switch(index)
      {
        case 0:
          if (Head != null)
            return Head;
          else
            return Tail;
        
        case 1:
          return Tail;

        default:
          return null;
      }
    }

    protected override int VisualChildrenCount
    {
      get 
      {
        // Counts 0, 1 or 2 children, depending on which ends are set.
        int cnt = 0;
        if (Head != null)
          cnt++;
        if (Tail != null)
          cnt++;
        return cnt;
      }
    }

    /// <summary>
    /// A hit is reported when a circle of radius 6 around the point overlaps the stroked line, in
    /// part or in full.
    /// </summary>
    protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
    {
      // The hit point is in element coordinates, the same space in which the line is drawn.
      EllipseGeometry range = new EllipseGeometry(hitTestParameters.HitPoint, 6, 6);

      LineGeometry line = new LineGeometry(StartPoint, EndPoint);
      // The test runs against the stroked outline of the line, so a thicker Pen widens the hit
      // area.
      IntersectionDetail detail = line.StrokeContainsWithDetail(Pen, range);

      // Any overlap counts; Empty or NotCalculated falls through and reports no hit.
      if (detail == IntersectionDetail.Intersects || detail == IntersectionDetail.FullyContains ||
          detail == IntersectionDetail.FullyInside)
        return new PointHitTestResult(this, hitTestParameters.HitPoint);

      return null;
    }
  }
}
