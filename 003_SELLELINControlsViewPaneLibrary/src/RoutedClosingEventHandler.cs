#nullable enable
using System.Windows;

namespace SELLELIN.Controls.ViewPaneLibrary
{
    /// <summary>
    /// A delegate to support routed events from a closing View in a ViewPane
    /// </summary>
    ///
    /// <param name="sender">
    /// Source of the event. View that is being closed.
    /// </param>
    /// <param name="args">
    /// Event information. Allows for canceling the close.
    /// </param>
    public delegate void RoutedClosingEventHandler(object sender, ClosingEventArgs args);
}
