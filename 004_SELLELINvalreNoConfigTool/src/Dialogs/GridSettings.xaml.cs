/*
 * Pane content for editing snap-to-grid and grid size. OK or Return checks the size, closes the
 * host ViewPane and raises ChangesAccepted. Cancel, Escape, or closing the host pane itself closes
 * the pane and raises ChangesCanceled. The Host setter moves the Closed subscription to each new
 * pane, which is how a pane closed from outside becomes a cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.ConfigTool.Dialogs
{
    /// <summary>
    /// Pane for editing the snap to grid setting and the grid size.
    /// </summary>
    public partial class GridSettings : UserControl, IPaneContent
    {
        public event EventHandler ChangesAccepted;
        public event EventHandler ChangesCanceled;

        public GridSettings()
        {
            InitializeComponent();
        }

        #region Events
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SnapBox.Focus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            AcceptChanges();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CancelChanges();
        }
        #endregion

        #region Members
        public bool SnapToGrid
        {
            get { return SnapBox.IsChecked.Value; }
            set { SnapBox.IsChecked = value; }
        }

        public int GridSize
        {
            // int.Parse throws FormatException on text that is not a whole number. AcceptChanges
            // checks the text only while snapping is checked.
            get { return int.Parse(SizeBox.Text); }
            set { SizeBox.Text = value.ToString(); }
        }

        public void AcceptChanges()
        {
            // Verify the gridSize.
            int value;
            // Example: with snapping checked and "0" or "abc" typed, the text is selected, a
            // warning is shown and the pane stays open. With snapping unchecked, any text passes.
            if (SnapBox.IsChecked.Value == true
               && (!int.TryParse(SizeBox.Text, out value)
               || value < 1)
               )
            {
                SizeBox.SelectAll();
                SizeBox.Focus();
                AppContainer.ShowMessageBox("Grid size must be an integer greater than or equal to 1",
                        "Invalid Size", MessageBoxButton.OK, MessageBoxImage.Warning);

            }
            else
            {
                // close the control
                if (m_host != null)
                {
                    // Detaches before closing. Otherwise the host's Closed event would reach
                    // host_Closed and raise ChangesCanceled right after an accept.
                    m_host.Closed -= this.host_Closed;
                    m_host.Close();
                }
                if (ChangesAccepted != null)
                    ChangesAccepted(this, new EventArgs());
            }
        }

        public void CancelChanges()
        {
            // close the control
            if(m_host != null)
                m_host.Close();
            if (ChangesCanceled != null)
                ChangesCanceled(this, new EventArgs());
        }
        #endregion

        #region IPaneContent Members
        private SELLELIN.Controls.ViewPaneLibrary.ViewPane m_host;
        public SELLELIN.Controls.ViewPaneLibrary.ViewPane Host
        {
            get { return m_host; }
            set
            {
                // Acts only when the pane really changes, so setting the same host again does not
                // subscribe twice.
                if (m_host != value)
                {
                    if (m_host != null)
                    {
                        // Unhooks from the old pane so that closing it later no longer cancels
                        // this content.
                        m_host.Closed -= this.host_Closed;
                    }
                    m_host = value;
                    if (value != null)
                    {
                        value.Closed += this.host_Closed;
                    }
                }
            }
        }

        private void host_Closed(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first, because CancelChanges calls m_host.Close again and would
            // otherwise run this handler a second time.
            m_host.Closed -= this.host_Closed;
            CancelChanges();
        }
        #endregion

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Return and Escape are marked handled so they go no further. Every other key goes to
            // the base control.
            switch (e.Key)
            {
                case Key.Return:
                    AcceptChanges();
                    e.Handled = true;
                    break;
                case Key.Escape:
                    CancelChanges();
                    e.Handled = true;
                    break;
                default:
                    base.OnKeyDown(e);
                    break;
            }
        }
    }
}
