/*
 * Carries closing-request data on a WPF routed event: a force flag fixed at construction and a
 * Cancel flag that handlers can set.
 */
using System.Windows;

namespace SELLELIN.Controls.ViewPaneLibrary
{
	public class ClosingEventArgs : RoutedEventArgs
	{
        public ClosingEventArgs(bool forceClose)
        {
            ForceClose = forceClose;
        }

        public ClosingEventArgs(bool forceClose, RoutedEvent e) : base(e)
        {
            ForceClose = forceClose;
        }

        public ClosingEventArgs(bool forceClose, RoutedEvent e, object s) : base(e, s)
        {
            ForceClose = forceClose;
        }

        /// <summary>
        /// The private setter keeps the value passed to the constructor.
        /// </summary>
        public bool ForceClose { get; private set; }
        public bool Cancel { get; set; }
	}
}
