using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SELLELIN.Controls
{
    /// <summary>
    /// Lays out children on a ring around a centre section. Section 0 is the centre, and sections 1
    /// and up are spaced at equal angles starting from RotationOffset. All items in one section
    /// share a single location, so they are stacked on top of each other.
    /// </summary>
    public class CirclePanel : Panel
    {
        /// <summary>
        /// Padding is added to the centre section's measured size. This pushes the ring outward,
        /// and OnRender subtracts it again so that lines stop at the centre item itself.
        /// </summary>
        public static readonly DependencyProperty CenterPaddingProperty =
            DependencyProperty.Register("CenterPadding",
                                        typeof(Thickness),
                                        typeof(CirclePanel),
                                        new FrameworkPropertyMetadata(new Thickness(0), FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty LinesToCenterProperty =
            DependencyProperty.Register("LinesToCenter",
                                        typeof(bool),
                                        typeof(CirclePanel),
                                        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty LinePenProperty =
            DependencyProperty.Register("LinePen",
                                        typeof(Pen),
                                        typeof(CirclePanel),
                                        new FrameworkPropertyMetadata(new Pen(new SolidColorBrush(Colors.Black), 1),
                                                                      FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The value is in degrees and is converted to radians in MeasureOverride. Section 1 sits
        /// at this angle, measured from the positive X axis; because Y grows downward in WPF,
        /// angles advance clockwise on screen.
        /// </summary>
        public static readonly DependencyProperty RotationOffsetProperty =
            DependencyProperty.Register("RotationOffset",
                                        typeof(double),
                                        typeof(CirclePanel),
                                        new FrameworkPropertyMetadata(0.0,
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// The default of -1 marks a child as unassigned. Such a child gets the first empty slot
        /// from index 1 upward, so it never lands in the centre.
        /// </summary>
        public static readonly DependencyProperty SectionProperty =
            DependencyProperty.RegisterAttached("Section", typeof(int), typeof(CirclePanel),
                                                new FrameworkPropertyMetadata(-1,
                                                                              FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// These three arrays are rebuilt on every measure, and ArrangeOverride and OnRender read
        /// them afterwards. Index i of each refers to the same section.
        /// </summary>
        private List<List<UIElement>> sections;
        private Size[] sectionSizes;
        private Point[] sectionLocations;
        private Point centerOffset;


        public Thickness CenterPadding
        {
            get
            {
                return (Thickness)GetValue(CenterPaddingProperty);
            }
            set
            {
                SetValue(CenterPaddingProperty, value);
            }
        }

        public bool LinesToCenter
        {
            get
            {
                return (bool)GetValue(LinesToCenterProperty);
            }
            set
            {
                SetValue(LinesToCenterProperty, value);
            }
        }

        public Pen LinePen
        {
            get
            {
                return GetValue(LinePenProperty) as Pen;
            }
            set
            {
                SetValue(LinePenProperty, value);
            }
        }

        public double RotationOffset
        {
            get
            {
                return (double)GetValue(RotationOffsetProperty);
            }
            set
            {
                SetValue(RotationOffsetProperty, value);
            }
        }

        public static int GetSection(DependencyObject obj)
        {
            return (int)obj.GetValue(SectionProperty);
        }
        public static void SetSection(DependencyObject obj, int value)
        {
            obj.SetValue(SectionProperty, value);
        }


        /// <summary>
        /// The desired size covers the ring's full extent. Locations are stored relative to the
        /// centre item's midpoint, with negative values to the left and above.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            double angle = RotationOffset * Math.PI / 180;
            sections = new List<List<UIElement>>();

            // Create a bunch of sections, resembling the target UI.
            List<UIElement> nullSection = new List<UIElement>();
            foreach (UIElement item in Children)
            {
                int section = GetSection(item);
                // Gaps are filled with empty lists. For example, a lone Section=3 child produces
                // sections 0 to 2 empty and section 3 holding that child.
                if (section >= 0)
                {
                    while (section >= sections.Count)
                    {
                        sections.Add(new List<UIElement>());
                    }
                    List<UIElement> sec = sections[section];
                    sec.Add(item);
                }
                else
                {
                    nullSection.Add(item);
                }
            }

            // Insert the section in the first available index.
            if (nullSection.Count > 0 && sections.Count == 0)
            {
                sections.Add(new List<UIElement>());
            }
            foreach (UIElement item in nullSection)
            {
                // Each unassigned child takes one empty section. Explicitly numbered sections that
                // already have items are skipped, so two unassigned children never share a slot.
                int index = 1;
                while (true)
                {
                    if (sections.Count <= index)
                    {
                        sections.Add(new List<UIElement>());
                    }
                    if (sections[index].Count == 0)
                    {
                        sections[index].Add(item);
                        break;
                    }
                    index++;
                }
            }

            // Measure the desired size of the panel, given the rotation applied
            if (sections.Count == 0)
            {
                return new Size(CenterPadding.Left + CenterPadding.Right, CenterPadding.Top + CenterPadding.Bottom);
            }

            sectionLocations = new Point[sections.Count];
            sectionSizes = new Size[sections.Count];

            // Determine the size of the center
            {
                List<UIElement> section = sections[0];
                sectionLocations[0].X = 0;
                sectionLocations[0].Y = 0;
                sectionSizes[0].Width = 0;
                sectionSizes[0].Height = 0;
                // With no centre items, the centre size is just the padding. The ring radius below
                // then starts from the padding alone.
                if (section.Count > 0)
                {
                    foreach (UIElement item in section)
                    {
                        item.Measure(availableSize);
                        Size desiredSize = item.DesiredSize;
                        sectionSizes[0].Width = Math.Max(desiredSize.Width, sectionSizes[0].Width);
                        sectionSizes[0].Height = Math.Max(desiredSize.Height, sectionSizes[0].Height);
                    }
                }
                sectionSizes[0].Width += CenterPadding.Left + CenterPadding.Right;
                sectionSizes[0].Height += CenterPadding.Top + CenterPadding.Bottom;
            }

            // Precalculate the angle between sections, to be equal.
            double deltaAngle = (Math.PI * 2) / (sections.Count - 1);

            {
                // This will determine how far the center item will be.
                double maxCenterLength = 0;

                // This will measure the maxim radius.
                double curAngle = angle;

                for (int index = 1; index < sections.Count; index++)
                {
                    // This is the distance from the centre's midpoint to its own border along the
                    // current angle. The ring must start at least this far out.
                    double centerLength = Math.Abs(GetDistance(sectionSizes[0], curAngle));
                    double maxVertical = 0;
                    sectionSizes[index].Width = 0;
                    sectionSizes[index].Height = 0;

                    // Layout each of the items in the sections
                    foreach (UIElement item in sections[index])
                    {
                        item.Measure(availableSize);
                        Size desiredSize = item.DesiredSize;
                        sectionSizes[index].Width = Math.Max(desiredSize.Width, sectionSizes[index].Width);
                        sectionSizes[index].Height = Math.Max(desiredSize.Height, sectionSizes[index].Height);
                        // Determine the maxim Vertical size in this section, to try to determine how far it needs to be separated
                        maxVertical = Math.Max(Math.Abs(GetDistance(desiredSize, curAngle - Math.PI)), maxVertical);
                    }

                    // Determine the furthest extent that we need to go out to
                    maxCenterLength = Math.Max(centerLength + maxVertical, maxCenterLength);

                    curAngle += deltaAngle;
                }

                // The overlap pass steps through the angles again from the start. curAngle is
                // advanced inside the loop for every pair.
                curAngle = angle;
                {
                    // Expand the outside to ensure that we won't overlap when the items are rotated
                    if (sectionSizes.Length > 2)
                    {
                        for (int current = 1; current < sectionSizes.Length; current++)
                        {
                            // Pair each section with the section directly after it, and treat that as the first one
                            int next = (current < sectionSizes.Length - 1) ? current + 1 : 1;

                            {
                                // Determine their rectangles (including width and height)
                                Size currWH = sectionSizes[current];
                                double currWidth = currWH.Width / 2;
                                double currHeight = currWH.Height / 2;

                                Size nextWH = sectionSizes[next];
                                double nextWidth = nextWH.Width / 2;
                                double nextHeight = nextWH.Height / 2;

                                // Calculate the next angle (which will show up in the next iteration)
                                // We are simulating the layout of the next iteration, so we can determine how much it impacts ours.
                                double nextAngle = curAngle + deltaAngle;

                                // Determine how far off we will be, on the x-axis
                                Point currPoint = new Point(maxCenterLength * Math.Cos(curAngle), maxCenterLength * Math.Sin(curAngle));
                                Point nextPoint = new Point(maxCenterLength * Math.Cos(nextAngle), maxCenterLength * Math.Sin(nextAngle));

                                // Since we are dealing with absolutes, and don't care about direction
                                double diffX = Math.Abs(currPoint.X - nextPoint.X);
                                double diffY = Math.Abs(currPoint.Y - nextPoint.Y);

                                // Calculate how much to move the second item over by
                                double horizontalMove = (currWidth + nextWidth) - diffX;
                                // Both values must be positive for the two boxes to overlap.
                                // Overlap on only one axis means they are already apart.
                                double verticalMove = (currHeight + nextHeight) - diffY;

                                if (horizontalMove > 0 && verticalMove > 0)
                                {
                                    // We need to offset it, so we see how far off the vertical offset is, and then see how many rotations it would take to get there.
                                    double maxCenterLengthOffset = horizontalMove / Math.Abs(Math.Cos(curAngle) - Math.Cos(nextAngle));

                                    // And then do the same for the horizontal offset. They should be close to the same, but I've seen really wonky stuff happen.
                                    maxCenterLengthOffset = Math.Min(verticalMove / Math.Abs(Math.Sin(curAngle) - Math.Sin(nextAngle)), maxCenterLengthOffset);

                                    // Add the longest one to the current total.
                                    maxCenterLength += maxCenterLengthOffset;
                                }

                                curAngle = nextAngle;
                            }
                        }
                    }

                    {
                        double centerHeight = sectionSizes[0].Height / 2;

                        // The maximium amout of upward extent below the center
                        double maxDown = -centerHeight;

                        double centerWidth = sectionSizes[0].Width / 2;

                        // The maximum amount of left movement
                        double maxLeft = -centerWidth;

                        // Align the subsequent nodes (to find limits)
                        curAngle = angle;
                        // Final positions use the single radius reached above. Each item's box is
                        // folded into the extent so that nothing outside it is clipped.
                        for (int index = 1; index < sectionSizes.Length; index++)
                        {
                            Size childSize = sectionSizes[index];

                            // Calculate the edges
                            double halfWidth = childSize.Width / 2;
                            double halfHeight = childSize.Height / 2;

                            Point center = new Point(maxCenterLength * Math.Cos(curAngle), maxCenterLength * Math.Sin(curAngle));
                            sectionLocations[index] = center;

                            centerWidth = Math.Max(centerWidth, Math.Max(center.X + halfWidth, center.X - halfWidth));
                            maxLeft = Math.Min(maxLeft, Math.Min(center.X + halfWidth, center.X - halfWidth));

                            centerHeight = Math.Max(centerHeight, Math.Max(center.Y + halfHeight, center.Y - halfHeight));
                            maxDown = Math.Min(maxDown, Math.Min(center.Y + halfHeight, center.Y - halfHeight));

                            curAngle += deltaAngle;
                        }

                        // And return the width and height, which should encompass all layouts.
                        centerOffset = new Point(-maxLeft, -maxDown);
                        return new Size(centerWidth - maxLeft, centerHeight - maxDown);
                    }
                }
            }
        }

        /// <summary>
        /// This returns the signed distance from a rectangle's centre to its border along the
        /// angle. The sign follows cos or sin of the angle, so callers take Abs. For example, a
        /// 40×20 rect at 0 rad gives 20, and at π/2 gives 10.
        /// </summary>
        private double GetDistance(Size rect, double angle)
        {
            double halfWidth = rect.Width / 2;
            double halfHeight = rect.Height / 2;

            double val = halfWidth * Math.Tan(angle);

            // The ray leaves through the top or bottom edge when its tangent reaches past the
            // half-height; otherwise it leaves through a side.
            if (Math.Abs(val) > halfHeight)
            {
                return halfHeight / Math.Sin(angle);
            }
            return halfWidth / Math.Cos(angle);
        }

        /// <summary>
        /// Positions are offset by the centre's place in the panel because the stored locations are relative
        /// to the centre item. The panel always reports DesiredSize rather than finalSize, so extra
        /// space is not centred into.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Get the centre's place to localize them to the center of the panel.
            double centerWidth = centerOffset.X;
            double centerHeight = centerOffset.Y;

            for (int index = 0; index < sections.Count; index++)
            {
                // Arrange each element
                foreach (UIElement item in sections[index])
                {
                    Rect position = new Rect() { Size = item.DesiredSize };
                    // Each item is centred on its section's point using its own desired size, not
                    // the section's maximum size.
                    position.X = sectionLocations[index].X - position.Size.Width / 2 + centerWidth;
                    position.Y = sectionLocations[index].Y - position.Size.Height / 2 + centerHeight;

                    // And put it there.
                    item.Arrange(position);
                }
            }

            return DesiredSize;
        }

        /// <summary>
        /// Draws lines in the background from each item to the center
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            // This reads sections and sectionSizes from the last measure. With AffectsRender,
            // toggling LinesToCenter redraws without re-measuring.
            if (LinesToCenter)
            {
                if (sections.Count > 0)
                {
                    double width = centerOffset.X;
                    double height = centerOffset.Y;

                    // Determine the height of the center (to make the line look better)
                    // Get the first node (as a center)
                    Size centerSize = sectionSizes[0];
                    centerSize.Width = centerSize.Width - (CenterPadding.Left + CenterPadding.Right);
                    centerSize.Height = centerSize.Height - (CenterPadding.Top + CenterPadding.Bottom);

                    for(int current = 1; current < sectionSizes.Length; current ++)
                    {
                        Point currentPoint, centerPoint;
                        GetEdges(sectionSizes[current], sectionLocations[current], out currentPoint, centerSize, sectionLocations[0], out centerPoint);
                        // Edge points are relative to the centre and are shifted into panel
                        // coordinates here, the same way ArrangeOverride shifts them.
                        currentPoint.Offset(width, height);
                        centerPoint.Offset(width, height);
                        dc.DrawLine(LinePen, currentPoint, centerPoint);
                    }
                }
            }

            base.OnRender(dc);
        }

        /// <summary>
        /// The line is clipped to both boxes. The slope is computed once and reused for each end,
        /// with each end's direction flipped to face the other.
        /// </summary>
        private void GetEdges(Size size1, Point center1, out Point edge1, Size size2, Point center2, out Point edge2)
        {
            double ratio = Math.Abs(center1.Y - center2.Y) / Math.Abs(center1.X - center2.X);
            edge1 = GetEdge(center1, size1, ratio, center1.X > center2.X, center1.Y > center2.Y);
            edge2 = GetEdge(center2, size2, ratio, center2.X > center1.X, center2.Y > center1.Y);
        }

        /// <summary>
        /// When positiveX or positiveY is true, the edge is moved back toward the other box. The
        /// ratio is |dy|/|dx|, which decides whether the line meets a horizontal or a vertical
        /// side.
        /// </summary>
        private Point GetEdge(Point center, Size sz, double ratio, bool positiveX, bool positiveY)
        {
            double width = sz.Width / 2;
            double height = sz.Height / 2;

            double val = width * ratio;

            Point vector = center;
            if (Math.Abs(val) > height)
            {
                width = height / ratio;
            }
            else
            {
                height = val;
            }

            if (positiveX)
            {
                vector.X -= width;
            }
            else
            {
                vector.X += width;
            }
            if (positiveY)
            {
                vector.Y -= height;
            }
            else
            {
                vector.Y += height;
            }

            return vector;
        }
    }
}
