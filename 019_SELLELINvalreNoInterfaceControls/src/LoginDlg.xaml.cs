using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.InterfaceControls
{
    /// <summary>
    /// WPF user control class for login dialog.
    /// </summary>
    public partial class LoginDlg : UserControl, IPaneContent, IDialogResponse
    {
        /// <summary>
        /// True or false based on choice of buttons.
        /// </summary>
        private bool? result = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LoginDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loaded event handler.
        /// </summary>
        private void Login_Loaded(object sender, RoutedEventArgs e)
        {
            // Select the user name on load so typing replaces any prefilled value.
            loginControl.username.Focus();
            loginControl.username.SelectAll();
        }

        /// <summary>
        /// Handles the click event for the Login button.
        /// </summary>
        private void Login_Click(object sender, RoutedEventArgs e)
        {
            AcceptChanges();
        }

        /// <summary>
        /// Handles the click event for the Cancel button.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CancelChanges();
        }

        /// <summary>
        /// Accessor for Username property.
        /// </summary>
        public string Username
        {
            get
            {
                return loginControl.Username;
            }
            set
            {
                loginControl.Username = value;
            }
        }

        /// <summary>
        /// Accessor for Password property.
        /// </summary>
        public string Password
        {
            get
            {
                return loginControl.Password;
            }
            set
            {
                loginControl.Password = value;
            }
        }


        /// <summary>
        /// Implements IPaneContent interface.
        /// </summary>
        public void AcceptChanges()
        {
            result = true;
            // Close the host before raising ChangesAccepted, so listeners run after the pane has
            // started to close and host_Closed sees result already true.
            if (m_host != null) m_host.Close();
            if (ChangesAccepted != null) ChangesAccepted(this, new EventArgs());
        }

        /// <summary>
        /// Implements IPaneContent interface.
        /// </summary>
        public void CancelChanges()
        {
            result = false;
            // Same order as AcceptChanges: result is set first so host_Closed reports false rather
            // than treating the close as unanswered.
            if (m_host != null) m_host.Close();
            if (ChangesCanceled != null) ChangesCanceled(this, new EventArgs());
        }

        /// <summary>
        /// Implements IPaneContent interface.
        /// </summary>
        public void ChangeName(String name)
        {
            // Only the caption of the accept button changes; its click still calls AcceptChanges.
            Accept.Content = name;
        }

        /// <summary>
        /// Backing field for the Host property.
        /// </summary>
        ViewPane m_host;

        /// <summary>
        /// Gets or sets the containing host.
        /// Implements IPaneContent interface.
        /// </summary>
        public ViewPane Host
        {
            get
            {
                return m_host;
            }

            set
            {
                if (m_host != value)
                {
                    // Detach from the previous host first so its Closed event no longer reaches
                    // this control after the host is replaced.
                    if (m_host != null) m_host.Closed -= host_Closed;

                    m_host = value;

                    if (value != null) value.Closed += host_Closed;
                }
            }
        }

        /// <summary>
        /// Handles the Closed event of the host object.
        /// </summary>
        void host_Closed(object sender, RoutedEventArgs e)
        {
            // Unsubscribe before acting, so this handler runs at most once per host and does not
            // keep the host referenced.
            m_host.Closed -= host_Closed;

            // No button was chosen, so the host was closed some other way; this counts as a cancel
            // and the close request carries null instead of false.
            if (!result.HasValue)
            {
                // CancelChanges sets result to false and closes the host again; m_host is still
                // set here, so Close is called on a pane that is already closing.
                CancelChanges();
                if (RequestDialogClose != null) RequestDialogClose(null);
            }
            else
            {
                if (RequestDialogClose != null) RequestDialogClose(result);
            }
        }

        /// <summary>
        /// Handles the KeyDown event of the UserControl.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Return and Escape act only when the key is not already handled by the focused child,
            // and marking them handled keeps them from bubbling further up.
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

        /// <summary>
        /// Raised when the changes are accepted.
        /// </summary>
        public event EventHandler ChangesAccepted;

        /// <summary>
        /// Raised when the changes are canceled.
        /// </summary>
        public event EventHandler ChangesCanceled;

        /// <summary>
        /// An event for requesting the dialog is closed.
        /// </summary>
        public event DialogCloseRequest RequestDialogClose;
    }
}
