/*
 * Collects a password in an overlay dialog, and the box takes focus on load. Submit sets OK,
 * raises the close request with true to any subscribers and closes the overlay. Escape only closes
 * the overlay, leaving OK false and raising no close request.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SELLELIN.AppliancePluginLibrary.LayoutTranslators;
using SELLELIN.AppliancePluginLibrary.Overlays;

namespace SELLELIN.AppliancePluginLibrary.Controls
{
    /// <summary>
    /// Interaction logic for PasswordDialog.xaml
    /// </summary>
    public partial class PasswordDialog : UserControl, IDialogResponse, IOverlayContent
    {
        /// <summary>
        /// Stays false unless Submit was clicked, so callers can tell a submission from a
        /// dismissal.
        /// </summary>
        public bool OK = false;

        public PasswordDialog()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            passwordBox.Focus();
        }


        public string Password
        {
            get { return passwordBox.Password; }
            set { passwordBox.Password = value; }
        }

        public IOverlay Overlay
        {
            get;
            set;
        }

        private DialogCloseRequest m_dialogCloseRequest;
        /// <summary>
        /// The explicit accessors keep subscribers in a private delegate, which Submit_Click
        /// invokes with true.
        /// </summary>
        public event DialogCloseRequest RequestDialogClose
        {
            add { m_dialogCloseRequest += value; }
            remove { m_dialogCloseRequest -= value; }
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            OK = true;
            if (m_dialogCloseRequest != null)
            {
                m_dialogCloseRequest(true);
            }

            if (Overlay != null)
            {
                Overlay.Close();
            }
        }


        /// <summary>
        /// Escape closes the overlay first; every key, Escape included, still reaches the base
        /// handler.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    if (Overlay != null)
                    {
                        Overlay.Close();
                    }
                    break;
            }

            base.OnKeyDown(e);
        }
    }
}
