/*
 * Draws a ring-shaped progress bar whose filled arc covers the share of the MinValue..MaxValue
 * range that Value has reached. Every property is marked AffectsRender, so any change redraws the
 * control, and the change callbacks for MinValue, MaxValue and Value pull Value back inside the
 * range. Measure and arrange give the control its whole layout slot. OnRender fills and strokes
 * DefiningGeometry, which builds the ring sector from RenderSize, the value ratio, Rotation and
 * RotationOffset.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SELLELIN.Controls
{
    public class RadialValueBar : Shape
    {
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double), typeof(RadialValueBar), new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsRender, OnMinValueChanged));
        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(RadialValueBar), new FrameworkPropertyMetadata((double)100, FrameworkPropertyMetadataOptions.AffectsRender, OnMaxValueChanged));
        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(RadialValueBar), new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsRender, OnValueChanged));
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty RotationProperty =
            DependencyProperty.Register("Rotation", typeof(SweepDirection), typeof(RadialValueBar), new FrameworkPropertyMetadata((SweepDirection)SweepDirection.Clockwise, FrameworkPropertyMetadataOptions.AffectsRender));
        public SweepDirection Rotation
        {
            get { return (SweepDirection)GetValue(RotationProperty); }
            set { SetValue(RotationProperty, value); }
        }

        public static readonly DependencyProperty BarThicknessProperty =
            DependencyProperty.Register("BarThickness", typeof(double), typeof(RadialValueBar), new FrameworkPropertyMetadata((double)10, FrameworkPropertyMetadataOptions.AffectsRender));
        public double BarThickness
        {
            get { return (double)GetValue(BarThicknessProperty); }
            set { SetValue(BarThicknessProperty, value); }
        }

        public static readonly DependencyProperty RotationOffsetProperty =
            DependencyProperty.Register("RotationOffset", typeof(double), typeof(RadialValueBar), new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double RotationOffset
        {
            get { return (double)GetValue(RotationOffsetProperty); }
            set { SetValue(RotationOffsetProperty, value); }
        }

        /// <summary>
        /// Raising MinValue above the current Value pulls Value up. That assignment goes through
        /// OnValueChanged, which also checks the new value against MaxValue.
        /// </summary>
        private static void OnMinValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            RadialValueBar radialValueBar = obj as RadialValueBar;
            if (radialValueBar != null)
            {
                radialValueBar.Value = Math.Max(radialValueBar.MinValue, radialValueBar.Value);
            }
        }
        /// <summary>
        /// Lowering MaxValue below the current Value pulls Value down, through the same
        /// OnValueChanged check.
        /// </summary>
        private static void OnMaxValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            RadialValueBar radialValueBar = obj as RadialValueBar;
            if (radialValueBar != null)
            {
                radialValueBar.Value = Math.Min(radialValueBar.MaxValue, radialValueBar.Value);
            }
        }
        /// <summary>
        /// Assigning Value inside this callback runs the callback once more. The clamped value is
        /// in range on that second pass, so it stops there. Example: with range 0..100, setting 130
        /// stores 130, fires this callback, and the callback writes 100.
        /// </summary>
        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            RadialValueBar radialValueBar = obj as RadialValueBar;
            if (radialValueBar != null)
            {
                if (radialValueBar.Value > radialValueBar.MaxValue)
                {
                    radialValueBar.Value = radialValueBar.MaxValue;
                    return;
                }
                
                if (radialValueBar.Value < radialValueBar.MinValue)
                {
                    radialValueBar.Value = radialValueBar.MinValue;
                }
            }
        }

        /// <summary>
        /// The control takes all the finite space it is offered, so the ring's size follows the
        /// layout slot.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // An infinite side takes the bar's own thickness on both sides, the least it draws in.
            double least = 2 * BarThickness;
            return new Size(double.IsInfinity(availableSize.Width) ? least : availableSize.Width,
                            double.IsInfinity(availableSize.Height) ? least : availableSize.Height);
        }
        /// <summary>
        /// The arranged size becomes RenderSize, which DefiningGeometry reads, so the ring spans
        /// the whole slot it is given.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }
        /// <summary>
        /// A new pen is built on each render from Shape's stroke settings, so dash caps, line caps,
        /// joins and miter limit all apply to the ring outline.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Pen pen = new Pen(Stroke, StrokeThickness);
            pen.DashCap = StrokeDashCap;
            pen.EndLineCap = StrokeEndLineCap;
            pen.LineJoin = StrokeLineJoin;
            pen.MiterLimit = StrokeMiterLimit;
            pen.StartLineCap = StrokeStartLineCap;
            drawingContext.DrawGeometry(Fill, pen, DefiningGeometry);
            base.OnRender(drawingContext);
        }
        protected override Geometry DefiningGeometry
        {
            get
            {
                double width = RenderSize.Width;
                double height = RenderSize.Height;
                double nHalfWidth = width / 2.0;
                double nHalfHeight = height / 2.0;
                double nRange = MaxValue - MinValue;
                // nRatio is the filled share. With MinValue 0, MaxValue 100 and Value 25 it is
                // 0.25, which gives nAngle 90 and nRadians pi/2.
                double nRatio = (Value - MinValue) / nRange;
                double nAngle = 360.0 * nRatio;
                double nRadians = (Math.PI * nRatio * 2.0);

                // A full sweep can't be drawn as one arc whose end point equals its start. The
                // complete ring is built instead from two ellipses, the inner one inset by
                // BarThickness on every side, and GeometryGroup's default even-odd fill leaves the
                // middle hollow.
                if (nAngle >= 360)
                {
                    GeometryGroup group = new GeometryGroup();
                    EllipseGeometry outer = new EllipseGeometry(new Rect(RenderSize));
                    double inset = BarThickness;
                    EllipseGeometry inner = new EllipseGeometry(new Rect(inset, inset, width - inset * 2, height - inset * 2));
                    group.Children.Add(outer);
                    group.Children.Add(inner);
                    return group;
                }
                // Screen y grows downward and the points below subtract the sine, so positive
                // angles run counterclockwise on screen. Negating them makes the bar grow
                // clockwise. In the 25 example, nAngle becomes -90 and nRadians becomes -pi/2.
                if (Rotation == SweepDirection.Clockwise)
                {
                    nAngle = -nAngle;
                    nRadians = -nRadians;
                }
                // RotationOffset is in degrees and moves where the bar starts. Zero starts at the
                // right-hand middle point, and 90 starts at the top.
                nAngle += RotationOffset;
                double nOffsetRad = RotationOffset * Math.PI / 180.0;
                nRadians += nOffsetRad;

                double nCos = Math.Cos(nOffsetRad);
                double nSin = Math.Sin(nOffsetRad);
                double nCos2 = Math.Cos(nRadians);
                double nSin2 = Math.Sin(nRadians);

                PathGeometry pathGeometry = new PathGeometry();
                PathFigure pathFigure = new PathFigure();
                pathFigure.IsClosed = true;
                pathFigure.IsFilled = true;

                double xDelta = nHalfWidth * nCos;
                double yDelta = nHalfHeight * nSin;
                // The start point lies on the outer ellipse at the offset angle. With offset 0 it
                // is (width, height/2).
                pathFigure.StartPoint = new Point(nHalfWidth + xDelta, nHalfHeight - yDelta);

                ArcSegment arcSegment = new ArcSegment();
                arcSegment.SweepDirection = Rotation;
                // nAngle minus RotationOffset is the signed sweep, so its size sets the large-arc
                // flag. A 90 degree sweep gives a small arc and a 270 degree sweep gives a large
                // one.
                arcSegment.IsLargeArc = Math.Abs(nAngle - RotationOffset) > 180;
                arcSegment.RotationAngle = 0;
                arcSegment.Size = new Size(nHalfWidth, nHalfHeight);
                xDelta = (nHalfWidth) * nCos2;
                yDelta = (nHalfHeight) * nSin2;
                // This is the end of the outer arc at the final angle. In the 25 example cos is 0
                // and sin is -1, so the point is (width/2, height), the bottom middle.
                arcSegment.Point = new Point(nHalfWidth + xDelta, nHalfHeight - yDelta);

                LineSegment innerLine = new LineSegment();
                xDelta = BarThickness * nCos2;
                yDelta = BarThickness * nSin2;
                // Steps from the outer end point toward the centre by BarThickness along the same
                // angle, giving the bar's inner corner. The y sign is flipped to match the screen
                // axis.
                innerLine.Point = new Point(arcSegment.Point.X - xDelta, arcSegment.Point.Y + yDelta);

                ArcSegment innerArc = new ArcSegment();
                // The inner arc runs back from the end angle to the start angle, so it sweeps the
                // opposite way but keeps the same large-arc choice. Its radii are the outer ones
                // less BarThickness.
                innerArc.SweepDirection = Rotation == SweepDirection.Clockwise ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                innerArc.IsLargeArc = Math.Abs(nAngle - RotationOffset) > 180;
                innerArc.RotationAngle = 0;
                innerArc.Size = new Size(nHalfWidth - BarThickness, nHalfHeight - BarThickness);
                xDelta = (nHalfWidth - BarThickness) * nCos;
                yDelta = (nHalfHeight - BarThickness) * nSin;
                innerArc.Point = new Point(nHalfWidth + xDelta, nHalfHeight - yDelta);

                LineSegment lastLine = new LineSegment();
                // The line back to the outer start point completes the sector edge between the
                // inner and outer rings.
                lastLine.Point = pathFigure.StartPoint;

                pathFigure.Segments.Add(arcSegment);
                pathFigure.Segments.Add(innerLine);
                pathFigure.Segments.Add(innerArc);
                pathFigure.Segments.Add(lastLine);
                pathGeometry.Figures.Add(pathFigure);

                return pathGeometry;
            }
        }
    }
}
