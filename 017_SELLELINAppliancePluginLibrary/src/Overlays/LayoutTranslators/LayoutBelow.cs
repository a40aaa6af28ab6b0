/*
 * Computes the rectangle for a panel placed under a host area. The private Layout puts the top
 * edge just below the host, takes the left edge from Horizontal and Margin, and then hands the
 * rectangle to LayoutTranslator.ConstrainToLimits. The two public forms differ only in the
 * flexible flag and the minimum size they pass to that call.
 */
using System;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;
using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.Overlays.LayoutTranslators {
    /// <summary>
    /// Places a panel below its host area, aligned by Horizontal and spaced by Margin.
    /// </summary>
    public class LayoutBelow : IFlexibleLayoutTranslator {
        public LayoutBelow() {
            this.Horizontal = AlignHorizontal.Center;
            this.Margin = new Thickness(0.0);
        }

        public AlignHorizontal Horizontal { get; set; }
        public Thickness Margin { get; set; }

        /// <summary>
        /// The flexible form starts from desiredSize. It reports fits as false when desiredSize is
        /// already below minSize in either dimension, or when the constrained placement does not
        /// fit.
        /// </summary>
        public Rect Layout(Size limits, Rect hostArea, Size minSize, Size desiredSize, Size maxSize, out bool fits) {
            fits = true;
            var size = desiredSize;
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
            // Top edge sits Margin.Top below the host's bottom.
            res.Y = hostArea.Bottom + Margin.Top;

            switch (Horizontal) {
                case AlignHorizontal.Left: {
                        res.X = hostArea.X + Margin.Left;
                        break;
                    }
                case AlignHorizontal.Center: {
                        // Center ignores Margin. For example, a host 100 wide at X 20 and a panel
                        // 60 wide give X = 20 + (100 - 60) / 2 = 40.
                        res.X = hostArea.X + (hostArea.Width - res.Width) / 2;
                        break;
                    }
                case AlignHorizontal.Right: {
                        // The panel's right edge sits Margin.Right inside the host's right edge.
                        // Any alignment not handled here leaves X at the 0 that new Rect(size)
                        // gave it.
                        res.X = hostArea.Right - res.Width - Margin.Right;
                        break;
                    }
            };

            return LayoutTranslator.ConstrainToLimits(res, limits, flexible, minSize, out fits);
        }
    }
}
