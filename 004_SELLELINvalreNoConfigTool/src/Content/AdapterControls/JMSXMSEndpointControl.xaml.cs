/*
 * Edits a JMS XMS endpoint in a pane, following the same pattern as the trigger control. Load
 * binds the endpoint, Valid checks three text fields, and Validate sends an asynchronous
 * connection check. The Advanced button opens a message-selector pane, built once, as a centred
 * modal child. It copies in the endpoint's time-to-live, delivery mode, priority and reply-to,
 * plus a clone of its selector settings. When the pane closes with changes accepted, all of these
 * are written back to the endpoint.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class JMSXMSEndpointControl : UserControl, ICustomContent, SELLELIN.Controls.ViewPaneLibrary.IPaneContent
    {
        /// <summary>
        /// Null when Load was given an object that is not a JmsXMSEndpoint.
        /// </summary>
        private SELLELIN.valreNo.EditModel.Adapters.JmsXMSEndpoint m_endpoint;
        private SELLELIN.Controls.ViewPaneLibrary.ViewPane pane;
        /// <summary>
        /// Reused for every opening; its values are refilled from the endpoint each time.
        /// </summary>
        private JMSMsgSelectorControl m_selectorControl;
        /// <summary>
        /// Set after each opening and cleared in SettingsPane_Closed.
        /// </summary>
        private bool m_controlOpen;
        /// <summary>
        /// Taken from the Host setter; it is null when the host's content is not an EditDialog.
        /// </summary>
        EditDialog editDlg;

        public JMSXMSEndpointControl()
        {
            this.InitializeComponent();
            SELLELIN.Controls.ViewPaneLibrary.ViewPane msgSelectorPane = new SELLELIN.Controls.ViewPaneLibrary.ViewPane();
             msgSelectorPane.Title = "Message Selector Settings";
             msgSelectorPane.Serialize = false;
            m_selectorControl = new JMSMsgSelectorControl();
            m_selectorControl.Host = msgSelectorPane;
            // The handler is attached once because the pane is reused.
            m_selectorControl.Host.Closed += new RoutedEventHandler(SettingsPane_Closed);
            msgSelectorPane.Content = m_selectorControl;

        }

        public bool ReadOnly
        {
            // Reports read-only only when all three text fields are disabled; the Advanced button
            // is not checked.
            get { return !connectionFactory.IsEnabled && !targetType.IsEnabled && !targetName.IsEnabled; }
            set
            {
                connectionFactory.IsEnabled = !value;
                targetType.IsEnabled = !value;
                targetName.IsEnabled = !value;
                Advanced.IsEnabled = !value;
            }
        }

        public void Load(SELLELIN.valreNo.EditModel.ConfigObject obj)
        {

            m_endpoint = obj as SELLELIN.valreNo.EditModel.Adapters.JmsXMSEndpoint;
            // Clearing DataContext first forces the bindings to refresh when the same endpoint is
            // loaded again.
            this.DataContext = null; this.DataContext = m_endpoint;
        }

        /// <summary>
        /// Checks the text fields in the order target type, connection factory, target name, and
        /// returns the first failure.
        /// </summary>
        public bool Valid(out string message)
        {
            if (string.IsNullOrEmpty(targetType.Text))
            {
                message = "The TargetType was not specified for your JMS endpoint.";
                return false;
            }
            if (string.IsNullOrEmpty(connectionFactory.Text))
            {
                message = "The Connection Factory was not specified for your JMS endpoint.";
                return false;
            }

            if (string.IsNullOrEmpty(targetName.Text))
            {
                message = "The Target Name was not specified for your JMS endpoint.";
                return false;
            }
            {
                message = "Validation successful.";
                return true;
            }
        }

        public void ApplyChanges()
        {
        }

        public SELLELIN.Controls.ViewPaneLibrary.ViewPane Host
        {
            get { return pane; }
            set
            {
               pane = value;
                if (pane != null)
                {
                    editDlg = pane.Content as EditDialog;
                }
 
            }
        }


        void Validate_Click(object sender, RoutedEventArgs rea)
        {
            // When the appliance is not connected or no endpoint is loaded, the click does
            // nothing.
            if (AppContainer.CurAppliance.IsConnected && m_endpoint != null)
            {

                if (editDlg != null)
                {
                    // Stopped again in ValidateConnectionResult.
                    editDlg.busy.StartBlocking("Validating Connection...");
                }

                SELLELIN.valreNo.EditModel.Comm.ValidateConnectionCommand comm = new
                    SELLELIN.valreNo.EditModel.Comm.ValidateConnectionCommand(m_endpoint, m_endpoint.Adapter);

                AppContainer.commClient.SendCommandAsync(comm, null,
                     new SELLELIN.valreNo.EditModel.Comm.CommCallback(ValidateConnectionResult), this.Dispatcher);
            }
        }

        void ValidateConnectionResult(SELLELIN.valreNo.EditModel.Comm.CommandResponse resp, object contextObj)
        {

            if (editDlg != null)
            {
                editDlg.busy.StopBlocking();
            }

            // On success the first string of the reply is shown; any other status gives a fixed
            // warning.
            if (resp.Status == SELLELIN.valreNo.EditModel.Comm.CommandResponse.CommandStatus.Success)
            {
                AppContainer.ShowMessageBox((resp as SELLELIN.valreNo.EditModel.Comm.StringListResponse).Strings[0],
                    "Connection Status", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                AppContainer.ShowMessageBox("The connection is invalid!", "Connection Status",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            OpenSelectorSettings();
        }

        private void OpenSelectorSettings()
        {
            if (!m_controlOpen)
            {
                // The simple values are copied in on every opening, so the pane always starts from
                // the endpoint's current values.
                m_selectorControl.TimeToLive = this.m_endpoint.MsgTimeToLive;
                m_selectorControl.JMSDeliveryMode = this.m_endpoint.JMSDeliveryMode;
                m_selectorControl.JMSPriority = this.m_endpoint.JMSPriority;
                m_selectorControl.JMSReplyTo = this.m_endpoint.JMSReplyTo;
                m_selectorControl.ReadOnly = this.ReadOnly;
                if (this.m_endpoint.MsgSelectorSettings != null)
                {
                    // Cloned so a cancelled edit leaves the endpoint's selector settings
                    // untouched; when the endpoint has none, null is passed.
                    m_selectorControl.Settings = m_endpoint.MsgSelectorSettings.Clone() as SELLELIN.valreNo.EditModel.Adapters.JMSMsgSelectorSettings;
                }
                else
                {
                    m_selectorControl.Settings = null;
                }
                AppContainer.layout.AddPaneWithoutPositioning(m_selectorControl.Host);
                if (Host != null)
                {
                    // Always centred, with no placement relative to the button.
                    m_selectorControl.Host.XOffset = 0;
                    m_selectorControl.Host.YOffset = 0;
                    m_selectorControl.Host.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    m_selectorControl.Host.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    Host.OpenModalChild(m_selectorControl.Host);
                }

                // The selector starts enabled exactly when the endpoint already has selector
                // settings; this runs after the pane has been opened.
                bool EnableSelector = this.m_endpoint.MsgSelectorSettings != null;
                this.m_selectorControl.InitializeContent(EnableSelector);
                // Set whether or not Host was available to open the pane modally.
                m_controlOpen = true;
            }
        }

        private void SettingsPane_Closed(object sender, RoutedEventArgs e)
        {
            m_controlOpen = false;
            // A null ChangesAccepted counts as not accepted.
            if (m_selectorControl.ChangesAccepted.HasValue && m_selectorControl.ChangesAccepted.Value)
            {
                this.m_endpoint.MsgSelectorSettings = this.m_selectorControl.Settings;
                this.m_endpoint.MsgTimeToLive = m_selectorControl.TimeToLive;
                this.m_endpoint.JMSDeliveryMode = m_selectorControl.JMSDeliveryMode;
                // Priority is read from the PriorityControl's Value and cast to int, not taken
                // from the control's JMSPriority property.
                this.m_endpoint.JMSPriority = (int)m_selectorControl.PriorityControl.Value;
                this.m_endpoint.JMSReplyTo = m_selectorControl.JMSReplyTo;
            }
        }
    }
}
