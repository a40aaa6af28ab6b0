/*
 * Edits an email trigger in a pane and can test its connection on the connected appliance. Load
 * binds the trigger and copies its password into the password box by hand, and ApplyChanges writes
 * it back. Validate_Click stores the typed password and sends a ValidateConnectionCommand
 * asynchronously. It also blocks the hosting EditDialog, and ValidateConnectionResult lifts that
 * block before reporting the outcome.
 */
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.Controls.ViewPaneLibrary;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for SmtpTriggerControl.xaml
    /// </summary>
    public partial class SmtpTriggerControl : UserControl, ITriggerContent, IPaneContent
    {
        private SmtpTrigger m_trigger;
        private ViewPane pane;
        /// <summary>
        /// Set from Host when the pane's content is an EditDialog; otherwise it is null and no busy
        /// indicator is used.
        /// </summary>
        private EditDialog editDlg;

        public SmtpTriggerControl()
        {
            InitializeComponent();
        }

        public bool ReadOnly
        {
            get
            {
                // Only the port's state is consulted, because the setter enables or disables all
                // the fields together.
                return !port.IsEnabled;
            }
            set
            {
                host.IsEnabled = !value;
                port.IsEnabled = !value;
                username.IsEnabled = !value;
                password.IsEnabled = !value;
                prefix.IsEnabled = !value;
                pollDelay.IsEnabled = !value;
            }
        }
        public void Load(Trigger trigger)
        {
            m_trigger = trigger as SmtpTrigger;
            // Load assumes an SmtpTrigger; any other trigger type leaves m_trigger null and this
            // line throws.
            password.Password = m_trigger.Password;
            // Resetting to null first refreshes the bindings even when the same trigger is
            // reloaded.
            DataContext = null;
            DataContext = m_trigger;
        }

        public bool Valid(out string message)
        {
            ushort port;
            // Only the port is checked, limited to 0 through 65535; the host may be left empty.
            if (string.IsNullOrEmpty(this.port.Text) || !ushort.TryParse(this.port.Text, out port))
            {
                message = "You must specify a valid port for your email trigger.";
                return false;
            }
            message = "Validation successful.";
            return true;
        }

        public void ApplyChanges()
        {
            // The password box is not bound, so edits reach the trigger only through this copy.
            m_trigger.Password = password.Password;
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
            // Skipped when the appliance is disconnected or no trigger has been loaded.
            if (AppContainer.CurAppliance.IsConnected && m_trigger != null)
            {
                if (editDlg != null)
                {
                    editDlg.busy.StartBlocking("Validating Connection...");
                }
                // The typed password is written into the trigger now so the command tests it, even
                // before ApplyChanges runs.
                m_trigger.Password = password.Password;
                ValidateConnectionCommand cmd = new ValidateConnectionCommand(m_trigger, m_trigger.Adapter);
                string pwd = Util.PasswordFromBase64(Util.PasswordToBase64(password.Password));
                if (password.Password != pwd)
                {
                    System.Diagnostics.Debugger.Break();
                }

                // ValidateConnectionResult is called with the response; the control's Dispatcher
                // is passed alongside it.
                AppContainer.commClient.SendCommandAsync(cmd, null, ValidateConnectionResult, Dispatcher);
            }
        }

        private void ValidateConnectionResult(CommandResponse resp, object contextObj)
        {
            if (editDlg != null)
            {
                editDlg.busy.StopBlocking();
            }
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                // A success response is cast to StringListResponse, and its first string becomes
                // the message.
                AppContainer.ShowMessageBox((resp as StringListResponse).Strings[0], "Connection Status", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                AppContainer.ShowMessageBox("The connection is invalid!", "Connection Status", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
    }
}
