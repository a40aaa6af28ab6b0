/*
 * Draws a filled arrow from StartPoint to EndPoint as a single closed path. Each arrange pass
 * calls UpdateArrow, which resolves both points against the container's actual size using their
 * Origin values. It builds the outline in a local frame where x runs along the arrow and y across
 * it, then maps every vertex through a rotate-then-translate group into container coordinates.
 * Geometry properties only request layout and rely on that arrange pass to redraw, while the Fill,
 * Stroke and StrokeThickness callbacks copy their values straight onto the path.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace SELLELIN.Controls;

/// <summary>
/// Interaction logic for SolidArrow.xaml
/// </summary>
public partial class SolidArrow : UserControl
{
    /// <summary>
    /// Shared by every UpdateArrow call; the angle, centre and offsets are overwritten at the start
    /// of each rebuild, before any vertex is transformed.
    /// </summary>
    private TransformGroup transform = new TransformGroup();
    private RotateTransform rotate = new RotateTransform();
    private TranslateTransform translate = new TranslateTransform();

    public SolidArrow()
    {
        InitializeComponent();

        // Order matters: a TransformGroup applies its children in sequence, so vertices are first
        // rotated about the tail centre and then moved to the start point.
        transform.Children.Add(rotate);
        transform.Children.Add(translate);
    }

    #region Plot Properties

    /// <summary>
    /// StartPoint, EndPoint, TailWidth and HeadSize carry AffectsMeasure and AffectsRender, but
    /// their change callbacks are empty, so the arrow is rebuilt only when layout reaches
    /// ArrangeOverride.
    /// </summary>
    public static readonly DependencyProperty StartPointProperty = DependencyProperty.Register(
                                 "StartPoint", typeof(Point), typeof(SolidArrow),
                                 new FrameworkPropertyMetadata(new Point(0, 0),
                                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                                    FrameworkPropertyMetadataOptions.AffectsRender,
                                    OnStartPointChanged));

    public Point StartPoint
    {
        get { return (Point)GetValue(StartPointProperty); }
        set { SetValue(StartPointProperty, value); }
    }

    public static readonly DependencyProperty EndPointProperty = DependencyProperty.Register(
                                 "EndPoint", typeof(Point), typeof(SolidArrow),
                                 new FrameworkPropertyMetadata(new Point(0, 0),
                                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                                    FrameworkPropertyMetadataOptions.AffectsRender,
                                    OnEndPointChanged));

    public Point EndPoint
    {
        get { return (Point)GetValue(EndPointProperty); }
        set { SetValue(EndPointProperty, value); }
    }

    /// <summary>
    /// Chooses which corner, edge centre or centre of the container StartPoint is measured from
    /// (see GetAbsPoint); only AffectsMeasure is set here.
    /// </summary>
    public static readonly DependencyProperty StartPointOriginProperty = DependencyProperty.Register(
                                 "StartPointOrigin", typeof(Origin), typeof(SolidArrow),
                                 new FrameworkPropertyMetadata(Origin.TopLeft,
                                    FrameworkPropertyMetadataOptions.AffectsMeasure));

    public Origin StartPointOrigin
    {
        get { return (Origin)GetValue(StartPointOriginProperty); }
        set { SetValue(StartPointOriginProperty, value); }
    }

    public static readonly DependencyProperty EndPointOriginProperty = DependencyProperty.Register(
                                 "EndPointOrigin", typeof(Origin), typeof(SolidArrow),
                                 new FrameworkPropertyMetadata(Origin.TopLeft,
                                    FrameworkPropertyMetadataOptions.AffectsMeasure));

    public Origin EndPointOrigin
    {
        get { return (Origin)GetValue(EndPointOriginProperty); }
        set { SetValue(EndPointOriginProperty, value); }
    }

    /// <summary>
    /// Full thickness of the shaft across the arrow, default 7.
    /// </summary>
    public static readonly DependencyProperty TailWidthProperty = DependencyProperty.Register(
                                 "TailWidth", typeof(double), typeof(SolidArrow),
                                 new FrameworkPropertyMetadata(7.0,
                                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                                    FrameworkPropertyMetadataOptions.AffectsRender,
                                    OnTailWidthChanged));

    public double TailWidth
    {
        get { return (double)GetValue(TailWidthProperty); }
        set { SetValue(TailWidthProperty, value); }
    }

    /// <summary>
    /// Width is the head's length along the arrow and Height its span across it; the default is 9
    /// by 12.
    /// </summary>
    public static readonly DependencyProperty HeadSizeProperty = DependencyProperty.Register(
                                 "HeadSize", typeof(Size), typeof(SolidArrow),
                                 new FrameworkPropertyMetadata(new Size(9, 12),
                                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                                    FrameworkPropertyMetadataOptions.AffectsRender,
                                    OnHeadSizeChanged));

    public Size HeadSize
    {
        get { return (Size)GetValue(HeadSizeProperty); }
        set { SetValue(HeadSizeProperty, value); }
    }

    public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
                                 "Fill", typeof(Brush), typeof(SolidArrow),
                                 new FrameworkPropertyMetadata(default(Brush),
                                    FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnFillChanged)));

    public Brush Fill
    {
        get { return (Brush)GetValue(FillProperty); }
        set { SetValue(FillProperty, value); }
    }

    public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
                                 "Stroke", typeof(Brush), typeof(SolidArrow),
                                 new FrameworkPropertyMetadata(default(Brush),
                                    FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnStrokeChanged)));

    public Brush Stroke
    {
        get { return (Brush)GetValue(StrokeProperty); }
        set { SetValue(StrokeProperty, value); }
    }

    public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
                                 "StrokeThickness", typeof(double), typeof(SolidArrow),
                                 new FrameworkPropertyMetadata(1.0,
                                    FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnStrokeThicknessChanged)));

    public double StrokeThickness
    {
        get { return (double)GetValue(StrokeThicknessProperty); }
        set { SetValue(StrokeThicknessProperty, value); }
    }

    #endregion //Plot Properties

    #region DP CallBacks

    /// <summary>
    /// Pushed to the path immediately, since a brush does not change the outline.
    /// </summary>
    private static void OnFillChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        if (obj is SolidArrow gc)
        {
            gc.path.Fill = args.NewValue as Brush;
        }
    }

    private static void OnStrokeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        if (obj is SolidArrow gc)
        {
            gc.path.Stroke = args.NewValue as Brush;
        }
    }

    private static void OnStartPointChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
    }

    private static void OnEndPointChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
    }

    private static void OnTailWidthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
    }

    private static void OnHeadSizeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
    }

    /// <summary>
    /// Copied to the path here; UpdateArrow also reads it to size and inset the outline.
    /// </summary>
    private static void OnStrokeThicknessChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        if (obj is SolidArrow gc)
        {
            double newVal = (double)args.NewValue;

            gc.path.StrokeThickness = newVal;
        }
    }

    #endregion //DP CallBacks

    #region Plot Methods

    /// <summary>
    /// Recomputes the transforms and the whole outline; it reads the container's ActualWidth and
    /// ActualHeight, so it has to run after the base arrange.
    /// </summary>
    private void UpdateArrow()
    {
        Point start = GetAbsPoint(StartPoint, StartPointOrigin);
        Vector offset = Point.Subtract(GetAbsPoint(EndPoint, EndPointOrigin), start);

        translate.X = start.X;
        translate.Y = start.Y;

        // Atan2 keeps the quadrant; with y pointing down, an end point 100 below the start gives
        // 90 degrees, so the arrow points down.
        double rads = Math.Atan2(offset.Y, offset.X);
        rotate.Angle = rads * (180 / Math.PI);

        double length = Math.Abs(offset.Length);
        // Never shorter than the head, so a zero-length arrow still shows a full head, pointing
        // along x because Atan2(0, 0) is 0.
        length = Math.Max(HeadSize.Width, length);

        // Total local height. Rotating about (0, height/2) and shifting Y up by the same half puts
        // the local centreline on the start point; the defaults give 13 and 6.5.
        double height = Math.Max(TailWidth, HeadSize.Height) + StrokeThickness;
        rotate.CenterX = 0;
        rotate.CenterY = height / 2;

        translate.Y -= rotate.CenterY;

        // Shaft length before the head begins, clamped so it never goes negative.
        double length2 = Math.Max(0, length - HeadSize.Width);
        // How far the head sticks out past the shaft on each side; the defaults give (12 - 7) / 2
        // = 2.5.
        double taper = (HeadSize.Height - TailWidth) / 2;

        PathGeometry pathData = new PathGeometry();
        PathFigure pathFigure = new PathFigure();
        double offStroke = StrokeThickness / 2; // draw in the middle of the line

        // Shifting by half the stroke keeps the stroked edge within 0..height across the arrow:
        // with the defaults the head spans y 0.5 to 12.5, and its stroke reaches 0 to 13.
        length += offStroke;
        length2 += offStroke;

        // Head wider than shaft. With the defaults and an arrow 100 long, the shaft runs from y 3
        // to 10 out to x 91.5, the head corners sit at y 0.5 and 12.5, and the tip is at (100.5,
        // 6.5).
        if (taper > 0)
        {
            double taper2 = HeadSize.Height - taper;
            taper += offStroke;
            taper2 += offStroke;

            double headCenter = HeadSize.Height / 2 + offStroke;
            double headEnd = HeadSize.Height + offStroke;

            pathFigure.StartPoint = transform.Transform(new Point(offStroke, taper));

            pathFigure.Segments.Add(new LineSegment(
                                transform.Transform(new Point(length2, taper)), true));
            pathFigure.Segments.Add(new LineSegment(
                               transform.Transform(new Point(length2, offStroke)), true));
            pathFigure.Segments.Add(new LineSegment(
                               transform.Transform(new Point(length, headCenter)), true));
            pathFigure.Segments.Add(new LineSegment(
                               transform.Transform(new Point(length2, headEnd)), true));
            pathFigure.Segments.Add(new LineSegment(
                               transform.Transform(new Point(length2, taper2)), true));
            pathFigure.Segments.Add(new LineSegment(
                               transform.Transform(new Point(offStroke, taper2)), true));
            pathFigure.Segments.Add(new LineSegment(
                               transform.Transform(new Point(offStroke, taper)), true));
        }
        else
        {
            // Head no wider than shaft: the outline keeps the shaft's full width and steps inward
            // at length2 to form the head base before the tip, so the head is cut from the shaft's
            // width instead of flaring out.
            taper = Math.Abs(taper) + offStroke;

            double taper2 = TailWidth + offStroke;
            double headCenter = TailWidth / 2 + offStroke;

            pathFigure.StartPoint = transform.Transform(new Point(offStroke, offStroke));

            pathFigure.Segments.Add(new LineSegment(
                                transform.Transform(new Point(length2, offStroke)), true));

            pathFigure.Segments.Add(new LineSegment(
                                transform.Transform(new Point(length2, taper)), true));

            pathFigure.Segments.Add(new LineSegment(
                               transform.Transform(new Point(length, headCenter)), true));

            pathFigure.Segments.Add(new LineSegment(
                               transform.Transform(new Point(length2, taper2 - taper)), true));
            pathFigure.Segments.Add(new LineSegment(
                               transform.Transform(new Point(length2, taper2)), true));
            pathFigure.Segments.Add(new LineSegment(
                               transform.Transform(new Point(offStroke, taper2)), true));
            pathFigure.Segments.Add(new LineSegment(
                               transform.Transform(new Point(offStroke, offStroke)), true));
        }

        // Closing and filling lets Fill cover the whole arrow; the frozen figure and geometry are
        // read-only, and each pass replaces the old geometry with a new one.
        pathFigure.IsClosed = true;
        pathFigure.IsFilled = true;
        pathFigure.Freeze();

        pathData.Figures.Add(pathFigure);
        pathData.Freeze();

        path.Data = pathData;
    }

    /// <summary>
    /// Turns a point given relative to an origin into container coordinates. For Right and Bottom
    /// origins the coordinate is subtracted, so positive values move inward: with a container width
    /// of 200, TopRight and X 20 give 180. Centre origins add to the midpoint, and TopLeft or any
    /// unlisted value returns p unchanged.
    /// </summary>
    private Point GetAbsPoint(Point p, Origin o)
    {
        switch (o)
        {
            case Origin.TopCenter:
                return new Point(container.ActualWidth / 2 + p.X, p.Y);
            case Origin.TopRight:
                return new Point(container.ActualWidth - p.X, p.Y);
            case Origin.CenterLeft:
                return new Point(p.X, container.ActualHeight / 2 + p.Y);
            case Origin.CenterCenter:
                return new Point(container.ActualWidth / 2 + p.X, container.ActualHeight / 2 + p.Y);
            case Origin.CenterRight:
                return new Point(container.ActualWidth - p.X, container.ActualHeight / 2 + p.Y);
            case Origin.BottomLeft:
                return new Point(p.X, container.ActualHeight - p.Y);
            case Origin.BottomCenter:
                return new Point(container.ActualWidth / 2 + p.X, container.ActualHeight - p.Y);
            case Origin.BottomRight:
                return new Point(container.ActualWidth - p.X, container.ActualHeight - p.Y);
            default:
                return p;
        }
    }

    #endregion //Plot Methods

    /// <summary>
    /// Runs after the base arrange so the container sizes used by GetAbsPoint are current, which
    /// means resizing the control also redraws the arrow.
    /// </summary>
    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        Size baseRes = base.ArrangeOverride(arrangeBounds);
        UpdateArrow();
        return baseRes;
    }
}
