/*
 * Declares how elements are placed inside a container using layout translators and an overlay.
 * Each operation has two forms. One applies a list of translators to a single host element. The
 * other pairs each element with its own translator.
 */
using System.Windows;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;
using System.Collections.Generic;

namespace SELLELIN.AppliancePluginLibrary.Overlays
{
    /// <summary>
    /// Object to manage laying out controls based on <see cref="ILayoutTranslator"/>
    /// </summary>
    public interface ILayoutController
    {
        /// <summary>
        /// Yields a Rect for element within container, the same Rect type that translators take as
        /// hostArea.
        /// </summary>
        Rect GetArea (FrameworkElement container, FrameworkElement element);
        /// <summary>
        /// Flexible forms use IFlexibleLayoutTranslator, which adds minimum, desired and maximum
        /// sizes; plain forms use fixed-size ILayoutTranslator.
        /// </summary>
        void LayoutFlexibleContent (FrameworkElement container, FrameworkElement host, IEnumerable<IFlexibleLayoutTranslator> translators, IOverlay overlay);
        void LayoutFlexibleContent(FrameworkElement container, IEnumerable<System.Tuple<FrameworkElement, IFlexibleLayoutTranslator>> translators, IOverlay overlay);

        void Layout (FrameworkElement container, FrameworkElement host, IEnumerable<ILayoutTranslator> translators, IOverlay content);
        void Layout(FrameworkElement container, IEnumerable<System.Tuple<FrameworkElement, ILayoutTranslator>> translators, IOverlay content);
    }
}
