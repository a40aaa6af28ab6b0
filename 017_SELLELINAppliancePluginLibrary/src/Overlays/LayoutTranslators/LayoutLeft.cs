/*
 * Places a box of a given size just outside the left edge of a host rectangle, aligned with the
 * host's top, centre or bottom. The box is then passed to LayoutTranslator.ConstrainToLimits, and
 * its fits flag is returned to the caller. The flexible overload starts from the desired size and
 * also passes the minimum size. The fixed overload passes no minimum and sets the flexible flag to
 * false. Both overloads share one private placement method.
 */
using System.Windows;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;

namespace SELLELIN.AppliancePluginLibrary.Overlays.LayoutTranslators
{
    public class LayoutLeft : IFlexibleLayoutTranslator
    {
        #region Public Members
        /// <summary>
        /// By default the box is vertically centred with no margin, so it touches the host's left
        /// edge.
        /// </summary>
        public LayoutLeft()
        {
            Vertical = AlignVertical.Center;
            Margin = new Thickness(0);
        }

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
        #endregion //Public Members

        #region IFlexibleLayoutTranslator Members

        public Rect Layout(Size limits, Rect hostArea, Size minSize, Size desiredSize, Size maxSize, out bool fits)
        {
            fits = true;
            Size size = new Size();
            size = desiredSize;
            bool layoutFits;
            Rect rect = this.Layout(limits, hostArea, size, true, minSize, out layoutFits);
            if (!layoutFits)
                fits = false;
            return rect;
        }

        #endregion //IFlexibleLayoutTranslator Members

        #region ILayoutTranslator Members

        public Rect Layout(Size limits, Rect hostArea, Size size, out bool fits)
        {
            return this.Layout(limits, hostArea, size, false, Size.Empty, out fits);
        }

        #endregion //ILayoutTranslator Members

        #region Private Members
        private Rect Layout(Size limits, Rect hostArea, Size size, bool flexible, Size minSize, out bool fits)
        {
            Rect rect = new Rect(size);
            // The box's right edge sits Margin.Right to the left of the host. With hostArea.X 100,
            // width 40 and Margin.Right 5, X is 55 and the box ends at 95.
            rect.X = hostArea.X - rect.Width - this.Margin.Right;
            switch (this.Vertical)
            {
                case AlignVertical.Top:
                    rect.Y = hostArea.Y + this.Margin.Top;
                    break;
                case AlignVertical.Center:
                    // Centring ignores the margins: a box 20 high beside a host at Y 100 and 80
                    // high lands at Y 130.
                    rect.Y = hostArea.Y + (hostArea.Height - rect.Height) / 2;
                    break;
                case AlignVertical.Bottom:
                    rect.Y = hostArea.Bottom - rect.Height - this.Margin.Bottom;
                    break;
            }
            return LayoutTranslator.ConstrainToLimits(rect, limits, flexible, minSize, out fits);
        }
        #endregion //Private Members
    }
}
