/*
 * Pairs a framework element with a layout translator in one tuple, so both can be passed as a
 * single value.
 */
using System;
using System.Windows;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;

namespace SELLELIN.AppliancePluginLibrary.Overlays
{
    public static class Layout
    {
        public static Tuple<FrameworkElement, ILayoutTranslator> Make(FrameworkElement elem, ILayoutTranslator translator)
        {
            return Tuple.Create(elem, translator);
        }
    }
}
