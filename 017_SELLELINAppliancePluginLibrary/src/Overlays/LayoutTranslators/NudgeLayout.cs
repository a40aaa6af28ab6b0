/*
 * Decorates another layout translator. The inner translator places the rectangle first, the result
 * is shifted by NudgeX and NudgeY, and it is then constrained to the limits again, so fits
 * describes the shifted rectangle.
 */
using System.Windows;

using SELLELIN.AppliancePluginLibrary.LayoutTranslators;

namespace SELLELIN.AppliancePluginLibrary.Overlays.LayoutTranslators
{
    public class NudgeLayout : ILayoutTranslator
    {
        public NudgeLayout(ILayoutTranslator translator)
        {
            this.Translator = translator;
        }
        public double NudgeX
        {
            get;
            set;
        }
        public double NudgeY
        {
            get;
            set;
        }

        public ILayoutTranslator Translator
        {
            get;
            set;

        }
        public Rect Layout(Size limits, Rect hostArea, Size size, out bool fits)
        {
            Rect layout = Translator.Layout(limits, hostArea, size, out fits);
            // Rect.Offset adds to the position, so a nudge of (10, -5) moves the rectangle 10
            // right and 5 up.
            layout.Offset(NudgeX, NudgeY);
            return LayoutTranslator.ConstrainToLimits(layout, limits, out fits);
        }
    }
}
