/*
 * Places a rectangle just to the right of a host area, aligned to its top, centre or bottom, and
 * then limits it to the available space through LayoutTranslator.ConstrainToLimits. Both public
 * Layout overloads feed one private method. The flexible overload starts from the desired size,
 * passes flexible as true along with the minimum size, and reports fits as false when the
 * constrained rectangle is not inside the target.
 */
using System.Windows;
using System.Windows.Controls;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;

namespace SELLELIN.AppliancePluginLibrary.Overlays.LayoutTranslators
{
  public class LayoutRight : IFlexibleLayoutTranslator
  {
    public LayoutRight()
    {
      Vertical = AlignVertical.Center;
      Margin = new Thickness(0);
    }

    #region ILayoutTranslator Members

    public AlignVertical Vertical
    {
      get;
      set;
    }

    public Thickness Margin
    {
      get;
      set;
    }

    public Rect Layout(Size limits, Rect hostArea, Size minSize, Size desiredSize, Size maxSize, out bool fits)
    {
      fits = true;
      Size size = new Size();
      size = desiredSize;
      bool insideTarget;
      Rect ret = Layout(limits, hostArea, size, true, minSize, out insideTarget);
      
      if (!insideTarget)
        fits = false;

      return ret;
    }

    public Rect Layout(Size limits, Rect hostArea, Size size, out bool fits)
    {
      return Layout(limits, hostArea, size, false, Size.Empty, out fits);
    }

    private Rect Layout(Size limits, Rect hostArea, Size size, bool flexible, Size minSize, out bool fits)
    {
      Rect layout = new Rect(size);
      //horizontal
        layout.X = hostArea.Right + Margin.Left;
      //vertical
      switch (Vertical)
      {
        case AlignVertical.Top:
          layout.Y = hostArea.Y + Margin.Top;
          break;
        case AlignVertical.Center:
          // Centring ignores Margin: for a host at Y 100 with height 50 and a rectangle 30 high, Y
          // = 100 + (50 - 30) / 2 = 110.
          layout.Y = hostArea.Y + (hostArea.Height - layout.Height) / 2;
          break;
        case AlignVertical.Bottom:
          layout.Y = hostArea.Bottom - layout.Height - Margin.Bottom;
          break;
      }

      // now constrain to limits
      layout = LayoutTranslator.ConstrainToLimits(layout, limits, flexible, minSize, out fits);

      return layout;
    }


    #endregion
  }
}
