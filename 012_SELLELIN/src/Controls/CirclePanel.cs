using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SELLELIN.Controls
{
  /// <summary>
  /// Lays children out in numbered sections: section 0 sits at the centre and every later section
  /// gets its own spoke, spaced evenly around a circle whose radius grows until the sections no
  /// longer overlap.
  /// </summary>
  public class CirclePanel : Panel
  {
    /// <summary>
    /// Extra space added around the centre item's size; it pushes the ring outwards and counts even
    /// when there is no centre item.
    /// </summary>
    public static readonly DependencyProperty CenterPaddingProperty =
      DependencyProperty.Register("CenterPadding", typeof(Thickness), typeof(CirclePanel),
      new FrameworkPropertyMetadata(new Thickness(0.0), FrameworkPropertyMetadataOptions.AffectsMeasure));
    public Thickness CenterPadding
    {
      get { return (Thickness)GetValue(CirclePanel.CenterPaddingProperty); }
      set { SetValue(CirclePanel.CenterPaddingProperty, value); }
    }

    public static readonly DependencyProperty LinesToCenterProperty =
      DependencyProperty.Register("LinesToCenter", typeof(bool), typeof(CirclePanel),
      new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
    public bool LinesToCenter
    {
      get { return (bool)GetValue(CirclePanel.LinesToCenterProperty); }
      set { SetValue(CirclePanel.LinesToCenterProperty, value); }
    }

    public static readonly DependencyProperty LinePenProperty =
      DependencyProperty.Register("LinePen", typeof(Pen), typeof(CirclePanel),
      new FrameworkPropertyMetadata(new Pen(new SolidColorBrush(Colors.Black), 1.0), FrameworkPropertyMetadataOptions.AffectsRender));
    public Pen LinePen
    {
      get { return GetValue(CirclePanel.LinePenProperty) as Pen; }
      set { SetValue(CirclePanel.LinePenProperty, value); }
    }

    /// <summary>
    /// Angle in degrees of the first spoke; it is converted to radians when measuring.
    /// </summary>
    public static readonly DependencyProperty RotationOffsetProperty =
      DependencyProperty.Register("RotationOffset", typeof(double), typeof(CirclePanel),
      new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
    public double RotationOffset
    {
      get { return (double)GetValue(CirclePanel.RotationOffsetProperty); }
      set { SetValue(CirclePanel.RotationOffsetProperty, value); }
    }

    /// <summary>
    /// Section index for a child. The default of -1 marks the child as unordered, so it is placed
    /// in the first empty outer section.
    /// </summary>
    public static readonly DependencyProperty SectionProperty =
      DependencyProperty.RegisterAttached("Section", typeof(int), typeof(CirclePanel),
      new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public static int GetSection(DependencyObject obj)
    {
      return (int)obj.GetValue(SectionProperty);
    }

    public static void SetSection(DependencyObject obj, int value)
    {
      obj.SetValue(SectionProperty, value);
    }

    /// <summary>
    /// Built in MeasureOverride and read by ArrangeOverride and OnRender, so measure has to run
    /// before either of them.
    /// </summary>
    List<List<UIElement>> sections;
    Size[] sectionSizes;
    Point[] sectionLocations;
    Point centerOffset;

    protected override Size MeasureOverride(Size availableSize)
    {
      double rotationOffset = RotationOffset * Math.PI / 180.0;
      sections = new List<List<UIElement>>();
      // Section0 is the center (length 1 or 0), others are radially laid out.
      List<UIElement> unordered = new List<UIElement>();
      // Find out what sections are present
      foreach (UIElement child in Children)
      {
        int section = GetSection(child);
        if (section >= 0)
        {
          // Gaps in the numbering still create empty sections, and each one uses up a spoke.
          while (section >= sections.Count)
          {
            sections.Add(new List<UIElement>());
          }
          sections[section].Add(child);
        }
        else
        {
          unordered.Add(child);
        }
      }
      // If there's no center, make an empty center so the unordered goes on the edge.
      if (unordered.Count > 0 && sections.Count == 0)
      {
        sections.Add(new List<UIElement>());
      }
      foreach (UIElement child in unordered)
      {
        // Filling gaps first means an unordered child takes the lowest empty outer section, such
        // as 2 when 1 is used, before a new one is added.
        int section = 1;
        // Find an empty slot or add a new one on the outside.
        while (true)
        {
          if (sections.Count <= section)
          {
            sections.Add(new List<UIElement>());
          }
          if (sections[section].Count == 0)
          {
            sections[section].Add(child);
            break;
          }
          ++section;
        }
      }
      // Reached only when there are no children at all; the panel's size is then just the padding.
      if (sections.Count == 0)
      {
        return new Size(CenterPadding.Left + CenterPadding.Right, CenterPadding.Top + CenterPadding.Bottom);
      }
      sectionLocations = new Point[sections.Count];
      sectionSizes = new Size[sections.Count];

      // First deal with center section.  Accepts 0 or 1 element(s).
      List<UIElement> firstSection = sections[0];
      sectionLocations[0].X = 0.0;
      sectionLocations[0].Y = 0.0;
      sectionSizes[0].Width = 0.0;
      sectionSizes[0].Height = 0.0;
      if (firstSection.Count > 0)
      {
        foreach (UIElement element in firstSection)
        {
          element.Measure(availableSize);
          Size sz = element.DesiredSize;
          sectionSizes[0].Width = Math.Max(sz.Width, sectionSizes[0].Width);
          sectionSizes[0].Height = Math.Max(sz.Height, sectionSizes[0].Height);
        }
      }
      sectionSizes[0].Width += CenterPadding.Left + CenterPadding.Right;
      sectionSizes[0].Height += CenterPadding.Top + CenterPadding.Bottom;

      // With only a centre section this divides by zero and gives infinity, but the loops below
      // never run, so the value is never used.
      double delta = (2.0 * Math.PI) / (sections.Count - 1);

      // We have to lay out other sections dependant upon what we've previously
      // laid out to ensure maximal packing.
      double distance = 0.0;

      double angle = rotationOffset;
      // Fully expand the distance so that they'll fit in the circle.
      for (int i = 1; i < sections.Count; ++i)
      {
        // this section's distance: ie, none of our children can be within
        // the above section given the rotation step.
        double thisDistance = Math.Abs(GetDistance(sectionSizes[0], angle));
        // The angle of the furthest object we display on this slice.
        double slithe = 0.0;
        sectionSizes[i].Width = 0.0;
        sectionSizes[i].Height = 0.0;
        foreach (UIElement element in sections[i])
        {
          element.Measure(availableSize);
          Size sz = element.DesiredSize;
          sectionSizes[i].Width = Math.Max(sz.Width, sectionSizes[i].Width);
          sectionSizes[i].Height = Math.Max(sz.Height, sectionSizes[i].Height);
          // Adds how far the child reaches back toward the centre along the reverse direction, so
          // it does not overlap the centre box.
          slithe = Math.Max(Math.Abs(GetDistance(sz, angle - Math.PI)), slithe);
        }
        // All spokes share one radius: the largest one any section needs.
        distance = Math.Max(thisDistance + slithe, distance);
        angle += delta;
      }

      angle = rotationOffset;
      // Needs at least two outer sections. Each neighbouring pair, wrapping from the last back to
      // 1, is checked for overlapping boxes, and the radius grows until they separate.
      if (sectionSizes.Length > 2)
      {
        for (int i = 1; i < sectionSizes.Length; ++i)
        {
          int nextItem = (i < (sectionSizes.Length - 1)) ? (i + 1) : 1;
          Size thisTheta = sectionSizes[i];
          double xHalfWidth = thisTheta.Width / 2.0;
          double yHalfWidth = thisTheta.Height / 2.0;
          Size nextTheta = sectionSizes[nextItem];
          double nextXHalfWidth = nextTheta.Width / 2.0;
          double nextYHalfWidth = nextTheta.Height / 2.0;
          double nextAngle = angle + delta;
          Point pt0 = new Point(distance * Math.Cos(angle), distance * Math.Sin(angle));
          Point pt1 = new Point(distance * Math.Cos(nextAngle),
                                distance * Math.Sin(nextAngle));

          double dx = Math.Abs(pt0.X - pt1.X);
          double dy = Math.Abs(pt0.Y - pt1.Y);
          double availX = xHalfWidth + nextXHalfWidth - dx;
          double availY = yHalfWidth + nextYHalfWidth - dy;
          if (availX > 0 && availY > 0)
          {
            // We should be able to push the two points out just a bit so that both
            // are maximally spaced.
            double deltaDistance = availX / Math.Abs(Math.Cos(angle) - Math.Cos(nextAngle));
            deltaDistance = Math.Min(availY / Math.Abs(Math.Sin(angle) - Math.Sin(nextAngle)), deltaDistance);
            distance += deltaDistance;
          }
          angle = nextAngle;
        }
      }

      angle = rotationOffset;
      // The bounds start as the padded centre box and widen to take in each section's box at its
      // final point.
      double maxY = sectionSizes[0].Height / 2.0;
      double minY = -maxY;
      double maxX = sectionSizes[0].Width / 2.0;
      double minX = -maxX;
      for (int i = 1; i < sectionSizes.Length; ++i)
      {
        Size sz = sectionSizes[i];
        double halfWidth = sz.Width / 2.0;
        double halfHeight = sz.Height / 2.0;

        Point pt = new Point(distance * Math.Cos(angle), distance * Math.Sin(angle));
        sectionLocations[i] = pt;
        maxX = Math.Max(maxX, Math.Max(pt.X + halfWidth, pt.X - halfWidth));
        minX = Math.Min(minX, Math.Min(pt.X + halfWidth, pt.X - halfWidth));
        maxY = Math.Max(maxY, Math.Max(pt.Y + halfHeight, pt.Y - halfHeight));
        minY = Math.Min(minY, Math.Min(pt.Y + halfHeight, pt.Y - halfHeight));

        angle += delta;
      }
      // The size is the full extent, which is measured around the origin; the origin's place in
      // it is kept for ArrangeOverride and OnRender.
      centerOffset = new Point(-minX, -minY);
      return new Size(maxX - minX, maxY - minY);
    }

    /// <summary>
    /// Signed distance from the centre of a box to where a ray at this angle leaves it, for example
    /// 5 for a 10x4 box at angle 0. Callers take Abs because the sign follows the quadrant.
    /// </summary>
    double GetDistance(Size rect, double angle)
    {
      double halfWidth = rect.Width / 2.0;
      double halfHeight = rect.Height / 2.0;
      // Compute where the line meets the side vs the top of the rect.
      if (Math.Abs(halfWidth * Math.Tan(angle)) > halfHeight)
      {
        return halfHeight / Math.Sin(angle);
      }
      else
      {
        return halfWidth / Math.Cos(angle);
      }
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
      // Locations are relative to the centre, so they are shifted by the centre's place in the panel.
      // finalSize is ignored, and the panel always takes its desired size.
      double centerX = centerOffset.X;
      double centerY = centerOffset.Y;
      for (int i = 0; i < sections.Count; ++i)
      {
        foreach (UIElement element in sections[i])
        {
          Rect rect = new Rect();
          rect.Size = element.DesiredSize;
          rect.X = sectionLocations[i].X - (rect.Size.Width / 2.0) + centerX;
          rect.Y = sectionLocations[i].Y - (rect.Size.Height / 2.0) + centerY;
          element.Arrange(rect);
        }
      }
      return DesiredSize;
    }

    protected override void OnRender(DrawingContext dc)
    {
      if (LinesToCenter && sections.Count > 0)
      {
        double centerX = centerOffset.X;
        double centerY = centerOffset.Y;
        // Padding is removed so that lines end at the centre item's own edge rather than the
        // padded box.
        Size centerSize = sectionSizes[0];
        centerSize.Width -= (CenterPadding.Left + CenterPadding.Right);
        centerSize.Height -= (CenterPadding.Top + CenterPadding.Bottom);
        // determines the section
        // for both sections, finds the edge to draw to,
        // then offsets all to 0.
        for (int i = 1; i < sectionSizes.Length; ++i)
        {
          Point edge1;
          Point edge2;
          GetEdges(sectionSizes[i], sectionLocations[i],
                   out edge1, centerSize, sectionLocations[0],
                   out edge2);
          edge1.Offset(centerX, centerY);
          edge2.Offset(centerX, centerY);
          dc.DrawLine(LinePen, edge1, edge2);
        }
      }
      base.OnRender(dc);
    }

    void GetEdges(Size size1, Point center1, out Point edge1, Size size2, Point center2, out Point edge2)
    {
      // Slope between the two centres. A vertical pair divides by zero and gives infinity.
      double ratio = Math.Abs(center1.Y - center2.Y) / Math.Abs(center1.X - center2.X);
      edge1 = GetEdge(center1, size1, ratio, center1.X > center2.X, center1.Y > center2.Y);
      edge2 = GetEdge(center2, size2, ratio, center2.X > center1.X, center2.Y > center1.Y);
    }

    Point GetEdge(Point center, Size sz, double ratio, bool positiveX, bool positiveY)
    {
      double halfWidth = sz.Width / 2.0;
      double halfHeight = sz.Height / 2.0;
      // Uses the slope to choose whether the line leaves the box through a side or through the top
      // or bottom, then moves from the centre toward the other point.
      double x = halfWidth * ratio;
      Point retVal = center;
      if (Math.Abs(x) > halfHeight)
      {
        // Walk down to the height.
        halfWidth = halfHeight / ratio;
      }
      else
      {
        // Walk up to the width.
        halfHeight = x;
      }
      if (positiveX)
        retVal.X -= halfWidth;
      else
        retVal.X += halfWidth;
      if (positiveY)
        retVal.Y -= halfHeight;
      else
        retVal.Y += halfHeight;

      return retVal;
    }



  }
}
