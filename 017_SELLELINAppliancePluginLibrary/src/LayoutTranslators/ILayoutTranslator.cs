using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.LayoutTranslators
{

    /// <summary>
    /// Computes the area of content with a fixed size
    /// </summary>
    public interface ILayoutTranslator
    {
        /// <summary>
        /// Returns where content of a fixed size goes near hostArea within limits; fits reports
        /// whether it could be placed.
        /// </summary>
        Rect Layout(Size limits, Rect hostArea, Size size, out bool fits);
    }

}
