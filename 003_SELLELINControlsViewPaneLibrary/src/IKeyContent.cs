#nullable enable
using System.Windows;

namespace SELLELIN.Controls.ViewPaneLibrary
{
    /// <summary>
    /// Represents a view that supports key-like communications between its host and the 'world'.
    /// </summary>
    /// <remarks>
    /// The idea is that a particular type of view can request specific types of notification
    /// with respect to hotkeys and keypad information.
    /// </remarks>
    public interface IKeyContent
    {
        /// <summary>
        /// Gets the content of the key as it pertains to this content type.
        /// </summary>
        ///
        /// <returns>
        /// An indexable array of strings as determined by the type of view.
        /// </returns>
        string[] GetKeyContent();
    }
}
