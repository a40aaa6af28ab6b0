using System;
using System.Linq;
using SELLELIN.Tools;
using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.LayoutTranslators
{
    /// <summary>
    /// Computes a centered rectangle in the list in the host area.  Ignores size hints.
    /// You can specify a scale for the desired size when working with elements that
    /// do not compute a desired size.
    /// </summary>
    public class AbsoluteCenter : IFlexibleLayoutTranslator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AbsoluteCenter"/> class.
        /// </summary>
        public AbsoluteCenter()
        {
            // NaN means no scale is set, so the element's measured desired size is used instead.
            HorizontalScale = Double.NaN;
            VerticalScale = Double.NaN;
        }

        /// <summary>
        /// Gets or sets the horizontal scale used when the element
        /// does not measure appropriately
        /// </summary>
        /// <value>The horizontal scale.</value>
        public double HorizontalScale { get; set; }

        /// <summary>
        /// Gets or sets the vertical scale used when the element
        /// does not measure appropriately.
        /// </summary>
        /// <value>The vertical scale.</value>
        public double VerticalScale { get; set; }

        /// <summary>
        /// Computes a layout area.  This translator makes the area from
        /// the desired size give, the minimum size, and maximum size.
        /// </summary>
        /// <param name="limits">The maximum visible area of the list.</param>
        /// <param name="hostArea">The display area of the host.</param>
        /// <param name="minSize">The minimum size of the item.</param>
        /// <param name="desiredSize">The desired size of the item.</param>
        /// <param name="maxSize">The maximum size of the item.</param>
        /// <param name="fits">if set to <c>true</c> [fits].</param>
        /// <returns>An area the item is allowed to use.  Resize location as you need.</returns>
        public Rect Layout(Size limits, Rect hostArea, Size minSize, Size desiredSize, Size maxSize, out bool fits)
        {
            fits = true;

            // use a scale on the item when it didn't measure appropriately
            var preferredWidth = Double.IsNaN(HorizontalScale) ? desiredSize.Width : limits.Width * HorizontalScale;
            var preferredHeight = Double.IsNaN(VerticalScale) ? desiredSize.Height : limits.Height * VerticalScale;
            var preferredSize = new Size(preferredWidth, preferredHeight);

            // constrain to the size limits first.  Note if we need to shrink we're not going to fit
            // otherwise we enforce the limits.
            if (preferredSize.Width < minSize.Width)
            {
                preferredSize.Width = minSize.Width;
                // Any clamp, up to the minimum or down to the maximum, marks the result as not
                // fitting.
                fits = false;
            }
            else if (preferredSize.Width > maxSize.Width)
            {
                preferredSize.Width = maxSize.Width;
                fits = false;
            }
            if (preferredSize.Height < minSize.Height)
            {
                preferredSize.Height = minSize.Height;
                fits = false;
            }
            else if (preferredSize.Height > maxSize.Height)
            {
                preferredSize.Height = maxSize.Height;
                fits = false;
            }

            // This overload assigns fits again, so a false set by the clamps above is kept
            // and combined with the check against the limits.
            bool clampedFits = fits;
            var result = Layout(limits, hostArea, preferredSize, out fits);
            fits = fits && clampedFits;
            return result;
        }

        /// <summary>
        /// Computes a layout area.  This translator takes the given size exactly
        /// as it is given.
        /// </summary>
        /// <param name="limits">The maximum visible area of the list.</param>
        /// <param name="hostArea">The display area of the host.</param>
        /// <param name="size">The size of the item.</param>
        /// <param name="fits">if set to <c>true</c> [fits].</param>
        /// <returns>An area the item is allowed to use.  Resize location as you need.</returns>
        public Rect Layout(Size limits, Rect hostArea, Size size, out bool fits)
        {
            // if either dimension is larger than the maximum, shrink it
            // and state it didn't fit.
            if (size.Width > limits.Width || size.Height > limits.Height)
            {
                // The size is shrunk when either side is larger than the limits.
                size = SizeUtility.ConstrainWithin(size, limits);
                fits = false;
            }
            else
            {
                fits = true;
            }

            Rect result = new Rect(size);

            // then center it in the available display area
            result.X = (limits.Width - result.Width) / 2.0;
            result.Y = (limits.Height - result.Height) / 2.0;

            return result;
        }
    }
}
