/*
 * Places a rectangle directly above a host rectangle, aligned left, center or right, then passes
 * it to LayoutTranslator.ConstrainToLimits. The two public Layout methods share one private
 * placement routine. The fixed overload only slides the result into the limits. The flexible
 * overload also lets the rectangle shrink toward minSize.
 */
using System;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;
using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.Overlays.LayoutTranslators {
    public class LayoutAbove : IFlexibleLayoutTranslator {
        public LayoutAbove() {
            this.Horizontal = AlignHorizontal.Center;
            this.Margin = new Thickness(0.0);
        }

        public AlignHorizontal Horizontal { get; set; }
        public Thickness Margin { get; set; }

        /// <summary>
        /// Lays out at desiredSize, not minSize. fits is false if that size is already below
        /// minSize on either axis, or if constraining moved or resized the rectangle.
        /// </summary>
        public Rect Layout(Size limits, Rect hostArea, Size minSize, Size desiredSize, Size maxSize, out bool fits) {
            fits = true;
            var size = new Size();
            size = desiredSize;
            if (size.Width < minSize.Width || size.Height < minSize.Height) {
                fits = false;
            }
            bool constrainedFits;
            var res = this.Layout(limits, hostArea, size, true, minSize, out constrainedFits);
            if (!constrainedFits) {
                fits = false;
            }
            return res;
        }

        public Rect Layout(Size limits, Rect hostArea, Size size, out bool fits) {
            return this.Layout(limits, hostArea, size, false, Size.Empty, out fits);
        }

        private Rect Layout(Size limits, Rect hostArea, Size size, Boolean flexible, Size minSize, out bool fits) {
            var res = new Rect(size);
            // The bottom edge sits Margin.Bottom above the host's top, so a host near the top of
            // the limits pushes Y negative and triggers clamping.
            res.Y = hostArea.Y - res.Height - Margin.Bottom;

            switch (Horizontal) {
                case AlignHorizontal.Left: {
                        res.X = hostArea.X + Margin.Left;
                        break;
                    }
                case AlignHorizontal.Center: {
                        // Centering ignores the margins. For example, host X=100 and Width=200
                        // with a width of 80 give X=160.
                        res.X = hostArea.X + (hostArea.Width - res.Width) / 2;
                        break;
                    }
                case AlignHorizontal.Right: {
                        res.X = hostArea.Right - res.Width - Margin.Right;
                        break;
                    }
            };

            return LayoutTranslator.ConstrainToLimits(res, limits, flexible, minSize, out fits);
        }
    }
}
