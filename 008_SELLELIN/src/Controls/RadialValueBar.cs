/*
 * Draws a ring-shaped bar whose filled arc shows where Value lies between MinValue and MaxValue.
 * The value-change callbacks clamp Value into that range, and every property change forces a
 * redraw. Measure and arrange take the offered size. DefiningGeometry then builds a closed figure
 * from the current RenderSize: an outer elliptical arc, a radial line inward by BarThickness, an
 * inner arc back to the start angle, and a line closing the shape. At a full range it returns two
 * nested ellipses instead. OnRender fills and strokes that geometry with a pen built from the
 * Shape stroke properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SELLELIN.Controls
{
    public class RadialValueBar : Shape
    {
        /// <summary>
        /// The value at which the bar is empty. Raising it above Value pulls Value up.
        /// </summary>
        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }
        /// <summary>
        /// Gets or sets the upper bounds of the value range supported by the 
        /// radial bar.
        /// </summary>
        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
        /// <summary>
        /// Gets or sets the current value of the bar.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// Gets or sets the primary direction in which angles are swept.
        /// </summary>
        public SweepDirection Rotation
        {
            get { return (SweepDirection)GetValue(RotationProperty); }
            set { SetValue(RotationProperty, value); }
        }
        /// <summary>
        /// The ring's width in pixels, measured inward from the outer ellipse. The inner ellipse
        /// radii are the outer ones minus this value.
        /// </summary>
        public double BarThickness
        {
            get { return (double)GetValue(BarThicknessProperty); }
            set { SetValue(BarThicknessProperty, value); }
        }
        /// <summary>
        /// The start angle in degrees. At 0 the arc starts at the right-hand edge, and positive
        /// values move the start counterclockwise on screen.
        /// </summary>
        public double RotationOffset
        {
            get { return (double)GetValue(RotationOffsetProperty); }
            set { SetValue(RotationOffsetProperty, value); }
        }

        /// <summary>
        /// Assigning Value here runs OnValueChanged, which also checks the upper bound.
        /// </summary>
        private static void OnMinValueChanged(DependencyObject obj,
                    DependencyPropertyChangedEventArgs args)
        {
            RadialValueBar s = obj as RadialValueBar;
            if (s != null)
            {
                s.Value = Math.Max(s.MinValue, s.Value);
            }
        }
        /// <summary>
        /// Lowering MaxValue below Value pulls Value down to it.
        /// </summary>
        private static void OnMaxValueChanged(DependencyObject obj,
                    DependencyPropertyChangedEventArgs args)
        {
            RadialValueBar s = obj as RadialValueBar;
            if (s != null)
            {
                s.Value = Math.Min(s.MaxValue, s.Value);
            }
        }
        /// <summary>
        /// Reassigning Value inside its own callback fires the callback again. The second call sees
        /// an in-range value and changes nothing.
        /// </summary>
        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            RadialValueBar s = obj as RadialValueBar;
            if (s != null)
            {
                if (s.Value > s.MaxValue)
                    s.Value = s.MaxValue;
                else if (s.Value < s.MinValue)
                    s.Value = s.MinValue;
            }
        }
        /// <summary>
        /// The bar takes all the finite space offered and draws to fit RenderSize.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // An infinite side takes the bar's own thickness on both sides, the least it draws in.
            double least = 2 * BarThickness;
            return new Size(double.IsInfinity(availableSize.Width) ? least : availableSize.Width,
                            double.IsInfinity(availableSize.Height) ? least : availableSize.Height);
        }
        /// <summary>
        /// Returning finalSize unchanged makes RenderSize equal to the arranged size, which
        /// DefiningGeometry reads.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            // A new pen is built on each render, so changes to Stroke or its related properties
            // appear at the next redraw.
            Pen pen = new Pen(this.Stroke, this.StrokeThickness);
            pen.DashCap = this.StrokeDashCap;
            pen.EndLineCap = this.StrokeEndLineCap;
            pen.LineJoin = this.StrokeLineJoin;
            pen.MiterLimit = this.StrokeMiterLimit;
            pen.StartLineCap = this.StrokeStartLineCap;
            drawingContext.DrawGeometry(this.Fill, pen, this.DefiningGeometry);
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Default range is 0 to 100. All three value properties use AffectsRender, so any change
        /// redraws the bar.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
                     DependencyProperty.Register("MinValue", typeof(double), typeof(RadialValueBar),
                     new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnMinValueChanged));

        public static readonly DependencyProperty MaxValueProperty =
                      DependencyProperty.Register("MaxValue", typeof(double), typeof(RadialValueBar),
                      new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.AffectsRender, OnMaxValueChanged));
        /// <summary>
        /// Identifies the Value dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
                        DependencyProperty.Register("Value",
                        typeof(double), typeof(RadialValueBar),
                        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnValueChanged
                                                ));

        public static readonly DependencyProperty RotationProperty = DependencyProperty.Register("Rotation", typeof(System.Windows.Media.SweepDirection), typeof(RadialValueBar), new FrameworkPropertyMetadata(System.Windows.Media.SweepDirection.Clockwise, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BarThicknessProperty = DependencyProperty.Register("BarThickness", typeof(double), typeof(RadialValueBar), new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty RotationOffsetProperty = DependencyProperty.Register("RotationOffset", typeof(double), typeof(RadialValueBar), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        protected override Geometry DefiningGeometry
        {
            get
            {
                double width = this.RenderSize.Width;
                double height = this.RenderSize.Height;
                double halfWidth = width / 2;
                double halfHeight = height / 2;
                double Range = (MaxValue - MinValue);
                // Fraction of the range that is filled. Min 0, Max 100 and Value 25 give 0.25,
                // which is 90 degrees or π/2 radians.
                double RangePercent = (Value - MinValue) / Range;
                double AngleDegrees = 360.0 * RangePercent;
                double AngleRadians = Math.PI * RangePercent * 2;
                // A full sweep cannot be drawn as one arc. Two ellipses are returned instead, and
                // the default EvenOdd fill rule of GeometryGroup leaves the inner one hollow.
                if (AngleDegrees >= 360)
                {
                    GeometryGroup ggroup = new GeometryGroup();
                    ggroup.Children.Add(new EllipseGeometry(new Rect(this.RenderSize)));
                    double thick = BarThickness;
                    ggroup.Children.Add(new EllipseGeometry(new Rect(thick, thick, width - thick * 2, height - thick * 2)));
                    return ggroup;
                }

                // Points are placed at halfHeight - y, so positive angles turn counterclockwise on
                // screen. Negating the angles makes the clockwise sweep go the other way.
                if (Rotation == System.Windows.Media.SweepDirection.Clockwise)
                {
                    AngleDegrees = -AngleDegrees;
                    AngleRadians = -AngleRadians;
                }

                // After the shift, AngleDegrees - RotationOffset again gives the signed sweep used
                // for IsLargeArc.
                AngleDegrees += RotationOffset;

                double OffsetAngleRadians = RotationOffset * Math.PI / 180;
                AngleRadians += OffsetAngleRadians;

                double offsetCos = Math.Cos(OffsetAngleRadians);
                double offsetSin = Math.Sin(OffsetAngleRadians);
                double ansCos = Math.Cos(AngleRadians);
                double ansSin = Math.Sin(AngleRadians);

                PathGeometry group = new PathGeometry();
                PathFigure pf = new PathFigure();
                pf.IsClosed = true;
                pf.IsFilled = true;
                double x = halfWidth * offsetCos;
                double y = halfHeight * offsetSin;
                // Start point on the outer ellipse at the offset angle. With offset 0 this is
                // (width, halfHeight).
                pf.StartPoint = new Point(halfWidth + x, halfHeight - y);
                ArcSegment outerArc = new ArcSegment();
                outerArc.SweepDirection = this.Rotation;
                // A sweep of more than 180 degrees needs the large-arc flag, or WPF would draw the
                // shorter arc between the same two points.
                outerArc.IsLargeArc = Math.Abs(AngleDegrees - this.RotationOffset) > 180.0;
                outerArc.RotationAngle = 0;
                outerArc.Size = new Size(halfWidth, halfHeight);

                x = halfWidth * ansCos;
                y = halfHeight * ansSin;
                outerArc.Point = new Point(halfWidth + x, halfHeight - y);

                LineSegment straight = new LineSegment();
                double xthick = BarThickness * ansCos;
                double ythick = BarThickness * ansSin;
                // Steps inward from the outer arc's end by BarThickness along the end angle's
                // cosine and sine. The sign flip on Y matches the inverted screen axis.
                straight.Point = new Point(outerArc.Point.X - xthick, outerArc.Point.Y + ythick);

                ArcSegment innerArc = new ArcSegment();
                // The inner arc runs back toward the start angle, so it sweeps the opposite way.
                innerArc.SweepDirection = this.Rotation == System.Windows.Media.SweepDirection.Clockwise ? System.Windows.Media.SweepDirection.Counterclockwise : System.Windows.Media.SweepDirection.Clockwise;
                innerArc.IsLargeArc = Math.Abs(AngleDegrees - this.RotationOffset) > 180.0;
                innerArc.RotationAngle = 0;
                innerArc.Size = new Size(halfWidth - BarThickness, halfHeight - BarThickness);

                x = (halfWidth - BarThickness) * offsetCos;
                y = (halfHeight - BarThickness) * offsetSin;
                // Ends on the inner ellipse at the offset angle, directly inward from the start
                // point.
                innerArc.Point = new Point(halfWidth + x, halfHeight - y);

                // The closing line draws the radial edge at the start angle. IsClosed would also
                // close the figure.
                LineSegment close = new LineSegment();
                close.Point = pf.StartPoint;
                pf.Segments.Add(outerArc);
                pf.Segments.Add(straight);
                pf.Segments.Add(innerArc);
                pf.Segments.Add(close);
                group.Figures.Add(pf);
                return group;
            }
        }
    }
}
