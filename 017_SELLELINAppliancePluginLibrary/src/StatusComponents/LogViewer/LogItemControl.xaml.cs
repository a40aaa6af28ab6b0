/*
 * Code-behind for a control that shows one log entry inside an overlay. Close closes the hosting
 * overlay, Copy puts the entry's Export text on the clipboard, and TurnOnWrapping makes the
 * message text wrap.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.AppliancePluginLibrary.Overlays;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer
{
    /// <summary>
    /// Interaction logic for LogItemControl.xaml
    /// </summary>
    public partial class LogItemControl : UserControl, IOverlayContent
    {
        #region Construction
        public LogItemControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until Overlay has been assigned; Close is called with false.
            if (Overlay != null)
            {
                Overlay.Close(false);
            }
        }

        #endregion

        #region IOverlayContent Implementation

        public IOverlay Overlay
        {
            get;
            set;
        }

        #endregion

        #region Provided Members

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // Copy works only when the DataContext is a LogEntry; anything else is ignored.
            LogEntry logEntry = DataContext as LogEntry;
            if (logEntry != null)
            {
                try
                {
                    // Clipboard access can throw, so failures are reported in a message box
                    // instead of propagating.
                    Clipboard.SetText(logEntry.Export());
                }
                catch (Exception ex)
                {
                    ServicesContainer.MessageBox.Show("Error copying to Windows cipboard: " + ex.Message, "Warning");
                }
            }
        }

        public void TurnOnWrapping()
        {
            MessageControl.TextWrapping = TextWrapping.Wrap;
        }

        #endregion
    }
}
