/*
 * Edits a JMS AMQ endpoint configuration object. Load makes the endpoint the DataContext, and
 * Valid requires three text fields to be non-empty. The Validate button sends an asynchronous
 * connection check to the connected appliance and shows the reply. Advanced opens a message
 * selector pane that is built once in the constructor and reused. On each opening the endpoint's
 * values are copied into that pane, and they are copied back only when the pane closes with its
 * changes accepted. m_controlOpen prevents the pane from being opened again while it is already
 * open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.InterfaceControls;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for JMSAMQEndpointControl.xaml
    /// </summary>
    public partial class JMSAMQEndpointControl : UserControl,ICustomContent
    {
        /// <summary>
        /// This is null if Load received an object that is not a JmsAMQEndpoint.
        /// </summary>
        JmsAMQEndpoint m_endpoint;
        /// <summary>
        /// A single selector control and its pane are created once and reused for every opening.
        /// </summary>
        JMSMsgSelectorControl m_selectorControl;
        /// <summary>
        /// Set to true when the pane is opened, and reset to false in SettingsPane_Closed.
        /// </summary>
        bool m_controlOpen;

        private ViewPane pane;
        /// <summary>
        /// The EditDialog hosting this control, whose busy overlay is shown during validation. It
        /// is null if the host's content is not an EditDialog.
        /// </summary>
        private EditDialog editDlg;

        #region Constructor
        public JMSAMQEndpointControl()
        {
            InitializeComponent();
            //Build the advanced settings control
            ViewPane settingsPane = new ViewPane();
            settingsPane.Title = "Message Selector Settings";
            settingsPane.Serialize = false;
            m_selectorControl = new JMSMsgSelectorControl();
            m_selectorControl.Host = settingsPane;
            // The handler is attached once here, so every close of the pane runs the copy-back
            // step.
            m_selectorControl.Host.Closed += new RoutedEventHandler(SettingsPane_Closed);
            settingsPane.Content = m_selectorControl;

        }
        #endregion
        #region Events
        #region ICustomContent Members
        public bool ReadOnly
        {
            get
            {
                // Reports read-only only when all three fields are disabled. The Advanced button
                // is not considered.
                return (!connectionFactory.IsEnabled && !targetType.IsEnabled && !targetName.IsEnabled);
            }
            set
            {
                connectionFactory.IsEnabled = !value;
                targetType.IsEnabled = !value;
                targetName.IsEnabled = !value;
                // The setter also disables Advanced, which blocks opening the selector pane.
                Advanced.IsEnabled = !value;
            }
        }
        public void Load(ConfigObject obj)
        {
            m_endpoint = obj as JmsAMQEndpoint;
            // Clearing DataContext first forces the bindings to refresh, even when the same
            // endpoint object is loaded again.
            DataContext = null;
            DataContext = m_endpoint;
        }
        public bool Valid(out string message)
        {
            // The fields are checked in order: target type, then connection factory, then target
            // name. The first empty one returns its message. The control text is read, not the
            // model.
            if (String.IsNullOrEmpty(targetType.Text))
            {
                message = "The TargetType was not specified for your JMS endpoint.";
                return false;
            }
            if (String.IsNullOrEmpty(connectionFactory.Text))
            {
                message = "The Connection Factory was not specified for your JMS endpoint.";
                return false;
            }

            if (String.IsNullOrEmpty(targetName.Text))
            {
                message = "The Target Name was not specified for your JMS endpoint.";
                return false;
            }
            message = "Validation successful.";
            return true;
        }

        public void ApplyChanges()
        {

        }
        #endregion

        #region IPaneContent Members
        public ViewPane Host
        {
            get
            {
                return pane;
            }
            set
            {
                pane = value;
                // A null host leaves the previously cached editDlg in place.
                if (pane != null)
                {
                    editDlg = pane.Content as EditDialog;
                }
            }
        }
        #endregion

        #region Event Handlers
        private void Validate_Click(object sender, RoutedEventArgs rea)
        {
            // Nothing happens when the appliance is disconnected or no endpoint is loaded.
            if (AppContainer.CurAppliance.IsConnected)
            {
                if (m_endpoint != null)
                {
                    //We can only validate a connection when the current appliance is connected.
                    if (editDlg != null)
                    {
                        // The busy overlay stays up until ValidateConnectionResult runs.
                        editDlg.busy.StartBlocking("Validating Connection...");
                    }

                    ValidateConnectionCommand command = new ValidateConnectionCommand(m_endpoint, m_endpoint.Adapter);
                    // This control's Dispatcher is passed along with the result callback.
                    AppContainer.commClient.SendCommandAsync(command, null, ValidateConnectionResult, Dispatcher);
                }
            }
        }

        private void ValidateConnectionResult(CommandResponse resp, object contextObj)
        {
            if (editDlg != null)
            {
                // The overlay is cleared first, whatever the outcome.
                editDlg.busy.StopBlocking();
            }

            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                // A success reply is read as a StringListResponse, and its first string is shown.
                AppContainer.ShowMessageBox((resp as StringListResponse).Strings[0], "Connection Status", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                AppContainer.ShowMessageBox("The connection is invalid!", "Connection Status", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            OpenSelectorSettings();
        }

        #endregion
        #region Helpers
        private void OpenSelectorSettings()
        {
            if (!m_controlOpen)
            {
                // The endpoint's current values are copied in on every opening, so the pane starts
                // from the endpoint's present state.
                m_selectorControl.TimeToLive = m_endpoint.MsgTimeToLive;
                m_selectorControl.JMSDeliveryMode = m_endpoint.JMSDeliveryMode;
                m_selectorControl.JMSPriority = m_endpoint.JMSPriority;
                m_selectorControl.JMSReplyTo = m_endpoint.JMSReplyTo;
                m_selectorControl.ReadOnly = ReadOnly;

                if (m_endpoint.MsgSelectorSettings != null)
                {
                    // The pane works on a clone. The endpoint gets the pane's settings back only
                    // in SettingsPane_Closed, and only when the changes are accepted.
                    m_selectorControl.Settings = m_endpoint.MsgSelectorSettings.Clone() as JMSMsgSelectorSettings;
                }
                else
                {
                    m_selectorControl.Settings = null;
                }

                AppContainer.layout.AddPaneWithoutPositioning(m_selectorControl.Host);

                if (Host != null)
                {
                    // The pane is centred and opened as a modal child of the host. If there is no
                    // host, the pane is added to the layout but not opened modally.
                    m_selectorControl.Host.XOffset = 0;
                    m_selectorControl.Host.YOffset = 0;
                    m_selectorControl.Host.HorizontalAlignment = HorizontalAlignment.Center;
                    m_selectorControl.Host.VerticalAlignment = VerticalAlignment.Center;
                    Host.OpenModalChild(m_selectorControl.Host);
                }

                // Whether the endpoint already had selector settings is passed to
                // InitializeContent.
                bool isKitchenSink = m_endpoint.MsgSelectorSettings != null;
                m_selectorControl.InitializeContent(isKitchenSink);

                // The flag is set even when there is no host.
                m_controlOpen = true;
            }
        }

        private void SettingsPane_Closed(object sender, RoutedEventArgs e)
        {
            // The flag is reset first, so the pane can be reopened whether or not the changes were
            // accepted.
            m_controlOpen = false;

            // ChangesAccepted is a nullable bool, so both null and false skip the copy-back.
            if (m_selectorControl.ChangesAccepted == true)
            {
                m_endpoint.MsgSelectorSettings = m_selectorControl.Settings;
                m_endpoint.MsgTimeToLive = m_selectorControl.TimeToLive;
                m_endpoint.JMSDeliveryMode = m_selectorControl.JMSDeliveryMode;
                // Priority is taken from PriorityControl's Value, not from the JMSPriority
                // property that was set when the pane opened.
                m_endpoint.JMSPriority = (int)m_selectorControl.PriorityControl.Value;
                m_endpoint.JMSReplyTo = m_selectorControl.JMSReplyTo;
            }
        }
        #endregion
        #endregion
    }
}
