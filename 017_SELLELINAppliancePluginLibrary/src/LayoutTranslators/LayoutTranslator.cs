/*
 * Clamps a WPF rectangle into a region that starts at the origin and spans a given size, and
 * reports through fits whether any edge had to be moved. Left and top overhangs are handled first,
 * then right and bottom, so a rectangle already pushed to zero can still be moved again by a later
 * check. With shrink set, overhanging dimensions are reduced toward minSize rather than only slid.
 */
using System;
using System.Linq;
using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.LayoutTranslators {
    public static class LayoutTranslator {
        /// <summary>
        /// Slides the rectangle without resizing it; Size.Empty has negative-infinite dimensions,
        /// so it imposes no minimum.
        /// </summary>
        public static Rect ConstrainToLimits(Rect dest, Size limits, out Boolean fits) {
            return ConstrainToLimits(dest, limits, false, Size.Empty, out fits);
        }

        public static Rect ConstrainToLimits(Rect dest, Size limits, Boolean shrink, Size minSize, out Boolean fits) {
            fits = true; // optimistic guess
            if (dest.X < 0) {
                Double overBy = Math.Abs(dest.X);
                if (shrink) {
                    // Width drops by twice the overhang, but not below minSize. For example, X=-10
                    // and Width=100 give a width of 80.
                    dest.Width = Math.Max(minSize.Width, dest.Width - overBy * 2);
                }
                dest.X = 0;
                fits = false;
            }
            if (dest.Y < 0) {
                Double overBy = Math.Abs(dest.Y);
                if (shrink) {
                    dest.Height = Math.Max(minSize.Height, dest.Height - overBy * 2);
                }
                dest.Y = 0;
                fits = false;
            }
            // Example: with limits.Width=220, X=150 and Width=100, overBy is 30 and shr is 40.
            // With shrink set, the width becomes 40 and X becomes 180; without it, X becomes 120.
            if (dest.Right > limits.Width) {
                Double overBy = dest.Right - limits.Width;
                var shr = Math.Max(minSize.Width, dest.Width - overBy * 2);
                // Shrinks only if the shrunk width fits inside the limits;
                // otherwise the panel just slides left.
                var canShrink = shr <= limits.Width;
                if (shrink && canShrink) {
                    dest.Width = shr;
                    dest.X = limits.Width - dest.Width;
                } else {
                    dest.X = dest.X - overBy;
                }
                fits = false;
            }
            if (dest.Bottom > limits.Height) {
                Double overBy = dest.Bottom - limits.Height;
                // Unlike the width case, the height shrinks by the overhang only once and Y is
                // kept, so the bottom lands exactly on limits.Height.
                var canShrink = (dest.Height - overBy) >= minSize.Height;
                if (shrink && canShrink) {
                    dest.Height = dest.Height - overBy;
                } else {
                    dest.Y = dest.Y - overBy;
                }
                fits = false;
            }
            return dest;
        }
    }
}
