using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.LayoutTranslators
{

    /// <summary>
    /// Computes the area of content whose size may vary between a minimum and a maximum
    /// </summary>
    public interface IFlexibleLayoutTranslator : ILayoutTranslator
    {
        /// <summary>
        /// Returns an area between minSize and maxSize, preferring desiredSize, inside limits near
        /// hostArea; fits is false when even minSize cannot be placed.
        /// </summary>
        Rect Layout(Size limits, Rect hostArea, Size minSize, Size desiredSize, Size maxSize, out bool fits);
    }

}
