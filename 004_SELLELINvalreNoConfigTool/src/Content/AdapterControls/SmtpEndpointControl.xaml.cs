/*
 * Edits an email endpoint in a pane and can test its connection on the connected appliance. Load
 * binds the endpoint and copies its password into the password box, which is handled by hand
 * rather than through DataContext; ApplyChanges copies it back. When the endpoint's adapter is
 * notification-only, the attachment option is hidden on load and forced off on apply.
 * Validate_Click sends a ValidateConnectionCommand asynchronously and blocks the surrounding
 * EditDialog until ValidateConnectionResult reports the outcome.
 */
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.Controls;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for SmtpEndpointControl.xaml
    /// </summary>
    public partial class SmtpEndpointControl : UserControl, ICustomContent, IPaneContent
    {
        private SmtpEndpoint m_endpoint;
        /// <summary>
        /// This is the dialog hosting the pane, found through Host. It is null when the pane's
        /// content is not an EditDialog, and then no busy indicator is shown.
        /// </summary>
        private EditDialog editDlg;
        private ViewPane pane;

        public SmtpEndpointControl()
        {
            InitializeComponent();
        }

        public bool ReadOnly
        {
            get
            {
                // True only when both host and port are disabled; the other inputs are not
                // checked.
                return !host.IsEnabled && !port.IsEnabled;
            }
            set
            {
                host.IsEnabled = !value;
                port.IsEnabled = !value;

                username.IsEnabled = !value;
                password.IsEnabled = !value;
                toAddr.IsEnabled = !value;
                fromAddr.IsEnabled = !value;
                subject.IsEnabled = !value;
                SSLTLSCheckbox.IsEnabled = !value;
                AttachmentCheckbox.IsEnabled = !value;
            }
        }

        public void Load(ConfigObject obj)
        {
            m_endpoint = obj as SmtpEndpoint;
            // PasswordBox.Password is not a dependency property and cannot be bound, so it is
            // filled here. Load assumes an SmtpEndpoint; any other object leaves m_endpoint null
            // and this line throws.
            password.Password = m_endpoint.Password;
            
            SmtpAdapter adp = m_endpoint.Adapter as SmtpAdapter;
            // The attachment inputs are only hidden here; the flag itself is cleared in
            // ApplyChanges.
            if(adp!=null && adp.NotificationOnly)
            {
                AttachmentLabel.Visibility = Visibility.Collapsed;
                AttachmentCheckbox.Visibility = Visibility.Collapsed;
            }
            // Clearing first forces the bindings to refresh when the same endpoint is loaded
            // again.
            DataContext = null;
            DataContext = m_endpoint;
        }

        public bool Valid(out string message)
        {
            if (string.IsNullOrEmpty(host.Text))
            {
                message = "The host was not specified for your email endpoint.";
                return false;
            }
            ushort port;
            // Ports from 0 to 65535 are accepted; an empty field or text such as 70000 is
            // rejected.
            if(string.IsNullOrEmpty(this.port.Text) || !ushort.TryParse(this.port.Text, out port))
            {
                message = "You must specify a valid port for your email endpoint.";
                return false;
            }
            message = "Validation successful.";
            return true;
        }

        public void ApplyChanges()
        {
            m_endpoint.Password = password.Password;
            SmtpAdapter adp = m_endpoint.Adapter as SmtpAdapter;
            if (adp != null && adp.NotificationOnly)
            {
                // Clears the flag whatever value was stored, which matches the checkbox hidden on
                // load.
                m_endpoint.UseAttachment = false;
            }
        }

        public ViewPane Host
        {
            get
            {
                return pane;
            }
            set
            {
                pane = value;
                if (pane != null)
                {
                    editDlg = pane.Content as EditDialog;
                }
            }
        }

        private void Validate_Click(object sender, RoutedEventArgs rea)
        {
            // Does nothing when the appliance is disconnected or no endpoint is loaded.
            if (AppContainer.CurAppliance.IsConnected && m_endpoint != null)
            {
                if (editDlg != null)
                {
                    editDlg.busy.StartBlocking("Validating Connection...");
                }
                // The test uses the password currently typed. It is written into the endpoint now
                // rather than waiting for ApplyChanges.
                m_endpoint.Password = password.Password;
                ValidateConnectionCommand cmd = new ValidateConnectionCommand(m_endpoint,m_endpoint.Adapter);
                // The control's Dispatcher is handed over with the callback;
                // ValidateConnectionResult receives the response.
                AppContainer.commClient.SendCommandAsync(cmd, null, ValidateConnectionResult,Dispatcher);
            }
        }

        private void ValidateConnectionResult(CommandResponse resp, object contextObj)
        {
            if (editDlg != null)
            {
                // The busy indicator is released before any message is shown, on success and on
                // failure alike.
                editDlg.busy.StopBlocking();
            }
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                // On success the response is treated as a StringListResponse, and its first string
                // is shown as the status text.
                AppContainer.ShowMessageBox((resp as StringListResponse).Strings[0], "Connection Status", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // Every non-success status produces the same generic message.
                AppContainer.ShowMessageBox("The connection is invalid!", "Connection Status", MessageBoxButton.OK,MessageBoxImage.Exclamation);
            }
        }
    }
}
