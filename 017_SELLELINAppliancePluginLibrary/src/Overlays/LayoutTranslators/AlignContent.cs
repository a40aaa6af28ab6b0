/*
 * Places overlay content inside a host rectangle by horizontal and vertical alignment with
 * margins. The flexible Layout overload first works out a size from the desired size or from
 * scales of the host area. It clamps that size to the minimum and maximum sizes and then aligns
 * it. The fixed overload aligns a given size as is. Both finish with
 * LayoutTranslator.ConstrainToLimits, and fits turns false whenever a size had to be clamped or
 * that step reports a misfit.
 */
using System.Windows;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;

namespace SELLELIN.AppliancePluginLibrary.Overlays.LayoutTranslators
{
   public class AlignContent :
      IFlexibleLayoutTranslator
   {
      public double HorizontalScale { get; set; }
      public double VerticalScale { get; set; }

      public Thickness Margin { get; set; }

      public AlignHorizontal Horizontal { get; set; }
      public AlignVertical Vertical { get; set; }

      public AlignContent()
      {
         Horizontal = AlignHorizontal.Center;
         Vertical = AlignVertical.Center;

         // NaN means no scaling: the content's desired size is used instead of a fraction of the
         // host.
         HorizontalScale = double.NaN;
         VerticalScale = double.NaN;

         Margin = new Thickness(0.0);
      }

      public Rect Layout(Size limits, Rect hostArea, Size minSize, Size desiredSize, Size maxSize, out bool fits)
      {
         fits = true;       // optimistic

         //
         // calculate total size for content, accounting for scale and margin
         //
         double desiredWidth = double.IsNaN(HorizontalScale) ?
            desiredSize.Width : hostArea.Width * HorizontalScale - (Margin.Left + Margin.Right);
         double desiredHeight = double.IsNaN(VerticalScale) ?
            desiredSize.Height : hostArea.Height * VerticalScale - (Margin.Top + Margin.Bottom);
         // Example: a host width of 400, HorizontalScale 0.5 and margins of 10 and 10 give 400 *
         // 0.5 - 20 = 180. Margins only reduce the size when a scale is set.
         var targetSize = new Size(desiredWidth, desiredHeight);

         //
         // constrain size according to user provided limitations
         //
         if (targetSize.Width < minSize.Width)
         {
            targetSize.Width = minSize.Width;
            fits = false;
         }
         else
         if (targetSize.Width > maxSize.Width)
         {
            targetSize.Width = maxSize.Width;
            fits = false;
         }

         if (targetSize.Height < minSize.Height)
         {
            targetSize.Height = minSize.Height;
            fits = false;
         }
         else
         if (targetSize.Height > maxSize.Height)
         {
            targetSize.Height = maxSize.Height;
            fits = false;
         }

         bool localFits;
         var result = LayoutInternal(limits, hostArea, targetSize, true, minSize, out localFits);
         // The overall fits is false if either the clamping above or the limits step failed.
         if (!localFits)
            fits = false;

         return result;
      }

      public Rect Layout(Size limits, Rect hostArea, Size size, out bool fits)
      {
         // A fixed size skips scaling and clamping; Size.Empty is passed as the minimum, with
         // flexible set to false.
         return LayoutInternal(limits, hostArea, size, false, Size.Empty, out fits);
      }

      private Rect LayoutInternal(Size limits, Rect hostArea, Size targetSize, bool flexible, Size minSize, out bool fits)
      {
         var contentPlacement = new Rect(targetSize);

         //
         // align horizontally
         //
         switch (Horizontal)
         {
            case AlignHorizontal.Left:
               contentPlacement.X = hostArea.X + Margin.Left;
               break;
            case AlignHorizontal.Center:
               // Centering ignores the margins: host X 0, width 400 and content width 180 give X =
               // 110.
               contentPlacement.X = hostArea.X + (hostArea.Width - contentPlacement.Width) / 2.0;
               break;
            case AlignHorizontal.Right:
               // With the same numbers and a right margin of 10, X = 400 - 180 - 10 = 210.
               contentPlacement.X = hostArea.Right - contentPlacement.Width - Margin.Right;
               break;
         }

         //
         // align vertically
         //
         switch (Vertical)
         {
            case AlignVertical.Top:
               contentPlacement.Y = hostArea.Y + Margin.Top;
               break;
            case AlignVertical.Center:
               contentPlacement.Y = hostArea.Y + (hostArea.Height - contentPlacement.Height) / 2.0;
               break;
            case AlignVertical.Bottom:
               contentPlacement.Y = hostArea.Bottom - contentPlacement.Height - Margin.Bottom;
               break;
         }

         //
         // constrain to user provided limits
         //
         return LayoutTranslator.ConstrainToLimits(contentPlacement, limits, flexible, minSize, out fits);
      }
   }
}
