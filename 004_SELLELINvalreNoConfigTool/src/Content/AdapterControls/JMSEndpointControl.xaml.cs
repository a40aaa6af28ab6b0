/*
 * Binds a JMS endpoint to its editing controls, checks its required fields, and can ask the
 * connected appliance to test the connection. The constructor builds one reusable "Message
 * Selector Settings" pane around a JMSMsgSelectorControl. The Advanced button copies the
 * endpoint's TTL, delivery mode, priority, reply-to and a clone of its selector settings into that
 * control and opens it modally. When the pane closes, the values are written back to the endpoint
 * only if the user accepted them. Connection validation is sent asynchronously, and a busy overlay
 * on the hosting EditDialog stays up until the response arrives.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for JMSEndpointControl.xaml
    /// </summary>
    public partial class JMSEndpointControl : UserControl, ICustomContent, SELLELIN.Controls.ViewPaneLibrary.IPaneContent
    {
        // local reference to the object
        private JmsEndpoint m_endpoint = null;

        /// <summary>
        /// One selector control and pane are created per endpoint control and reused every time the
        /// dialog is opened.
        /// </summary>
        private JMSMsgSelectorControl m_selectorControl = null;
        /// <summary>
        /// Set when the selector pane is opened and cleared in its Closed handler, so repeated
        /// Advanced clicks cannot open it twice.
        /// </summary>
        private bool m_controlOpen = false;
        private ViewPane pane;
        private EditDialog editDlg = null;

        #region Constructor
        public JMSEndpointControl()
        {
            InitializeComponent();
            // create settings pane reference here
            ViewPane settingsPane = new ViewPane();
            settingsPane.Title = "Message Selector Settings";
            settingsPane.Serialize = false;
            m_selectorControl = new JMSMsgSelectorControl();
            m_selectorControl.Host = settingsPane;
            // Subscribed once here; the handler runs every time the reused pane closes.
            m_selectorControl.Host.Closed += new RoutedEventHandler(SettingsPane_Closed);
            settingsPane.Content = m_selectorControl;
        }
        #endregion Constructor

        #region ICustomContent methods
        public bool ReadOnly
        {
            get
            {
                // Reports read-only only when all three fields are disabled.
                return !connectionFactory.IsEnabled && !targetType.IsEnabled && !targetName.IsEnabled;
            }
            set
            {
                connectionFactory.IsEnabled = !value;
                targetType.IsEnabled = !value;
                targetName.IsEnabled = !value;
                Advanced.IsEnabled = !value;
            }
        }

        /// <summary>
        /// The DataContext is cleared before it is set, so bindings refresh even when the same
        /// endpoint object is loaded again. A non-JmsEndpoint object leaves m_endpoint null.
        /// </summary>
        public void Load(SELLELIN.valreNo.EditModel.ConfigObject obj)
        {
            m_endpoint = obj as JmsEndpoint;
            this.DataContext = null;
            this.DataContext = m_endpoint;
        }

        /// <summary>
        /// Fields are checked in order: target type, connection factory, target name. Only the
        /// first missing one is reported.
        /// </summary>
        public bool Valid(out string message)
        {
            if (string.IsNullOrEmpty(targetType.Text))
            {
                message = "The TargetType was not specified for your JMS endpoint.";
                return false;
            }
            else if (string.IsNullOrEmpty(connectionFactory.Text))
            {
                message = "The Connection Factory was not specified for your JMS endpoint.";
                return false;
            }
            else if (string.IsNullOrEmpty(targetName.Text))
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

        #region IPaneContent methods
        public ViewPane Host
        {
            get
            {
                return pane;
            }
            set
            {
                // The host pane's content is kept as an EditDialog, when it is one, so that
                // validation can show its busy indicator; otherwise editDlg stays null.
                pane = value;
                if (pane != null)
                {
                    editDlg = pane.Content as EditDialog;
                }
            }
        }
        #endregion // IPaneContent methods

        private void Validate_Click(object sender, RoutedEventArgs rea)
        {
            // first, send test command to the app
            if (AppContainer.CurAppliance.IsConnected && m_endpoint != null)
            {
                if (editDlg != null)
                {
                    editDlg.busy.StartBlocking("Validating Connection...");
                }

                ValidateConnectionCommand cmd = new ValidateConnectionCommand((Endpoint)m_endpoint, m_endpoint.Adapter);
                // The response callback is dispatched through this control's Dispatcher, so
                // ValidateConnectionResult can touch UI elements.
                AppContainer.commClient.SendCommandAsync(cmd, null, new CommCallback(ValidateConnectionResult), this.Dispatcher);
            }
        }

        private void ValidateConnectionResult(CommandResponse resp, Object contextObj)
        {
            if (editDlg != null)
            {
                // The busy overlay is removed before either result message is shown.
                editDlg.busy.StopBlocking();
            }

            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                StringListResponse r = resp as StringListResponse;
                // On success the first string of the response is shown as the connection status.
                AppContainer.ShowMessageBox(r.Strings[0], "Connection Status", MessageBoxButton.OK, MessageBoxImage.Asterisk);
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

        private void OpenSelectorSettings()
        {
            if (!m_controlOpen)
            {
                // Values are copied into the selector control rather than shared, so its edits
                // stay out of the endpoint until the user accepts.
                m_selectorControl.TimeToLive = m_endpoint.MsgTimeToLive;
                m_selectorControl.JMSDeliveryMode = m_endpoint.JMSDeliveryMode;
                m_selectorControl.JMSPriority = m_endpoint.JMSPriority;
                m_selectorControl.JMSReplyTo = m_endpoint.JMSReplyTo;
                m_selectorControl.ReadOnly = ReadOnly;
                // clone because editable in subdialog
                if (m_endpoint.MsgSelectorSettings != null)
                    m_selectorControl.Settings = m_endpoint.MsgSelectorSettings.Clone() as JMSMsgSelectorSettings;
                else
                    m_selectorControl.Settings = null;
                // The pane is added to the layout first, then centred and opened modally over this
                // control's host when one exists.
                AppContainer.layout.AddPaneWithoutPositioning(m_selectorControl.Host);
                if (Host != null)
                {
                    m_selectorControl.Host.XOffset = 0;
                    m_selectorControl.Host.YOffset = 0;
                    m_selectorControl.Host.HorizontalAlignment = HorizontalAlignment.Center;
                    m_selectorControl.Host.VerticalAlignment = VerticalAlignment.Center;
                    this.Host.OpenModalChild(m_selectorControl.Host);
                }
                // The selector checkbox starts checked only when the endpoint already has selector
                // settings; a null value was turned into empty settings by the Settings setter.
                bool selectorEnabled = (m_endpoint.MsgSelectorSettings != null);
                m_selectorControl.InitializeContent(selectorEnabled);
                m_controlOpen = true;
            }
        }

        private void SettingsPane_Closed(object sender, RoutedEventArgs e)
        {
            m_controlOpen = false;
            // A null or false result leaves the endpoint unchanged.
            if (m_selectorControl.ChangesAccepted.HasValue && m_selectorControl.ChangesAccepted.Value)
            {
                // clone because editable in subdialog, caller only sets value, if true
                m_endpoint.MsgSelectorSettings = m_selectorControl.Settings;// true clone done in caller!,
                m_endpoint.MsgTimeToLive = m_selectorControl.TimeToLive;
                m_endpoint.JMSDeliveryMode = m_selectorControl.JMSDeliveryMode;
                // The priority is read from the control's current value rather than from the
                // JMSPriority property.
                m_endpoint.JMSPriority = (int)m_selectorControl.PriorityControl.Value;
                m_endpoint.JMSReplyTo = m_selectorControl.JMSReplyTo;
            }
        }
    }
}
