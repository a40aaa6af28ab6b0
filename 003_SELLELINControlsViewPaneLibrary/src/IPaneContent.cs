using System.Windows;

namespace SELLELIN.Controls.ViewPaneLibrary
{
    /// <summary>
    /// Represents a view that can be hosted in a 'ViewPane'. A dockable view.
    /// </summary>
    /// <remarks>
    /// View-based panes shall 'host' the specific view/content and provides the pane's chrome.
    /// </remarks>
    public interface IPaneContent
    {
        /// <summary>
        /// Gets or sets the view pane that is hosting this content.
        /// </summary>
        ///
        /// <value>
        /// The view pane hosting this content.
        /// </value>
        ViewPane Host { get; set; }
    }
}
