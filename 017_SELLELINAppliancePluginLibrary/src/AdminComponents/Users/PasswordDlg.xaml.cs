/*
 * Password-entry overlay content with a confirmation box. An entry is accepted only if it is
 * non-empty and both boxes match; then the hosting overlay is closed and ChangesAccepted is
 * raised. Cancel, Escape, or the overlay closing by other means raise ChangesCanceled instead. The
 * m_closing flag links the two paths so the overlay's Closed notification cannot start a second,
 * cancelling pass. Enter and Escape map to accept and cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Users
{
    /// <summary>
    /// Interaction logic for the password dialog
    /// </summary>
    public partial class PasswordDlg : UserControl, IOverlayContent
    {
        #region ChangesAccepted/ChangesCanceled

        /// <summary>
        /// Event raised when changes should be accepted
        /// </summary>
        public event EventHandler ChangesAccepted;

        /// <summary>
        /// Event raised when changes should be canceled
        /// </summary>
        public event EventHandler ChangesCanceled;
        #endregion

        #region Member Data

        private IOverlay m_overlay;
        /// <summary>
        /// Set once the dialog starts closing itself and never cleared, so any later Closed from
        /// the overlay is ignored.
        /// </summary>
        private bool m_closing;
        #endregion
        #region Constructor

        public PasswordDlg ()
        {
            InitializeComponent();

            // Both boxes get the same limit, so any password that fits can also be typed in full
            // as its confirmation.
            PasswordBox.MaxLength = SystemLimits.Instance.MaxNameLength;
            Confirm.MaxLength = SystemLimits.Instance.MaxNameLength;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PasswordBox.Focus();
        }
        #endregion

        public string Password { get { return PasswordBox.Password; } }
        #region Members - AcceptChanges/CancelChanges

        public void AcceptChanges()
        {
            // On either failure the dialog stays open and selects the password text so it can be
            // retyped at once.
            if (string.IsNullOrEmpty(PasswordBox.Password))
            {
                ServicesContainer.MessageBox.Show("Password can't be empty.", "Empty Password", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                PasswordBox.SelectAll();
                PasswordBox.Focus();
            }
            else if (PasswordBox.Password != Confirm.Password)
            {
                ServicesContainer.MessageBox.Show("Confirmation box contains a different value than the password box!", "Password Not Confirmed", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                PasswordBox.SelectAll();
                PasswordBox.Focus();
            }
            else
            {
                // Set before Close so OnOverlayClosed, which closing may trigger, skips its cancel
                // path and only ChangesAccepted is raised.
                m_closing = true;
                if (Overlay != null)
                    Overlay.Close(false);

                if (ChangesAccepted != null)
                    ChangesAccepted(this, new EventArgs());
            }
        }

        public void CancelChanges()
        {
            m_closing = true;
            if (Overlay != null)
                Overlay.Close(false);

            if (ChangesCanceled != null)
                ChangesCanceled(this, new EventArgs());
        }

        #endregion
        #region Event handlers - button clicks

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            AcceptChanges();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CancelChanges();
        }

        #endregion
        #region IOverlayContent

        public IOverlay Overlay
        {
            get { return m_overlay; }
            set
            {
                // Moves the Closed subscription from the old overlay to the new one, so only the
                // current overlay can trigger a cancel and reassigning the same overlay never
                // subscribes twice.
                if (m_overlay != value)
                {
                    if (m_overlay != null)
                        m_overlay.Closed -= OnOverlayClosed;

                    m_overlay = value;

                    if (value != null)
                        value.Closed += OnOverlayClosed;
                }
            }
        }

        #endregion
        #region Helpers
        private void OnOverlayClosed(object sender, EventArgs e)
        {
            // An overlay closed from outside, not through OK or Cancel, counts as a cancel.
            if (!m_closing)
                CancelChanges();
        }
        #endregion

        protected override void OnKeyDown(KeyEventArgs e)
        {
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
                default :
                    base.OnKeyDown(e);
                    break;
            }
        }
    }
}
