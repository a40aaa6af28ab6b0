using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.Navigation
{
    /// <summary>
    /// Items that want to inject content into the content are of the window provide this interface, which services the
    /// content/ui visual parts.
    /// </summary>
    public interface IContentAreaData 
    {

        /// <summary>
        /// Get the visual component of the area, which will almost certainly be a UserControl like rxTx.Plugins.AvionicsMonitor
        /// , but could also be any UI element that tells the story
        /// </summary>
        FrameworkElement View { get; }

    }
}
