/*
 * Edits a JmsOWLEndpoint in a dialog: Load binds the endpoint, Valid checks the three required
 * fields, and the Validate button asks the connected appliance to test the connection. The
 * constructor builds a single JMSMsgSelectorControl in its own ViewPane, which is reused every
 * time Advanced is pressed. Opening copies the endpoint's delivery values and a clone of its
 * selector settings into that control and shows it as a centered modal child. When the pane
 * closes, the values are written back to the endpoint only if the control reports ChangesAccepted
 * as true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.EditModel.Comm;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for JMSOWLEndpointControl.xaml
    /// </summary>
    public partial class JMSOWLEndpointControl : UserControl, ICustomContent, IPaneContent
    {
        private JmsOWLEndpoint m_endpoint;
        private JMSMsgSelectorControl m_selectorControl;
        /// <summary>
        /// Set when the selector pane is opened and cleared in SettingsPane_Closed, so repeated
        /// Advanced clicks cannot open it twice.
        /// </summary>
        private bool m_controlOpen;


        public JMSOWLEndpointControl()
        {
            InitializeComponent();

            #region ~Initializes the message selector control~

            // The pane and its Closed handler are set up once here; every later close of the
            // reused pane runs SettingsPane_Closed.
            ViewPane viewPane = new ViewPane();
            viewPane.Title = "Message Selector Settings";
            viewPane.Serialize = false;
            m_selectorControl = new JMSMsgSelectorControl();
            m_selectorControl.Host = viewPane;
            m_selectorControl.Host.Closed += SettingsPane_Closed;
            viewPane.Content = m_selectorControl;

            #endregion
        }

        #region ICustomContent Members

        public bool ReadOnly
        {
            get
            {
                // Reports read-only only when all three fields are disabled; the Advanced button
                // is not considered.
                return !connectionFactory.IsEnabled
                && !targetType.IsEnabled
                && !targetName.IsEnabled;
            }
            set
            {
                connectionFactory.IsEnabled = !value;
                targetType.IsEnabled = !value;
                targetName.IsEnabled = !value;
                Advanced.IsEnabled = !value;
            }
        }

        public void Load(ConfigObject obj)
        {
            // A non-matching type yields null. Clearing DataContext before setting it forces the
            // bindings to refresh even when the same endpoint is loaded again.
            m_endpoint = obj as JmsOWLEndpoint;
            DataContext = null;
            DataContext = m_endpoint;
        }

        public bool Valid(out string message)
        {           
            // Checks the control text rather than the endpoint properties, in the order target
            // type, connection factory, target name; only the first failure is reported.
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
            // Nothing to be explicitly done here
        }

        #endregion
        #region IPaneContent Members

        private ViewPane pane;
        public ViewPane Host
        {
            get { return pane; }
            set
            {
                // When the pane's content is an EditDialog it is cached so that its busy overlay
                // can block input during connection validation.
                pane = value;
                if (pane != null)
                    editDlg = pane.Content as EditDialog;
            }
        }

        private EditDialog editDlg;

        #endregion

        private void Validate_Click(object sender, RoutedEventArgs rea)
        {
            // If the appliance is not connected or no endpoint is loaded, the click does nothing
            // and shows no message.
            if (AppContainer.CurAppliance.IsConnected && m_endpoint != null)
            {
                if (editDlg != null)
                    editDlg.busy.StartBlocking("Validating Connection...");

                #region ~Tests the connection~

                // The command carries both the endpoint and its adapter, and the response arrives
                // in ValidateConnectionResult.
                ValidateConnectionCommand connectCmd = new ValidateConnectionCommand(m_endpoint, m_endpoint.Adapter);
                AppContainer.commClient.SendCommandAsync(connectCmd, null, ValidateConnectionResult, Dispatcher);

                #endregion
            }
        }

        private void ValidateConnectionResult(CommandResponse resp, object contextObj)
        {
            // The busy overlay is removed before either message box, so it clears on success and
            // on failure.
            if (editDlg != null)
                editDlg.busy.StopBlocking();

            // On success the first string of the StringListResponse is shown as the status text;
            // any other status shows a fixed warning.
            if (resp.Status == CommandResponse.CommandStatus.Success)
                AppContainer.ShowMessageBox((resp as StringListResponse).Strings[0], "Connection Status", MessageBoxButton.OK, MessageBoxImage.Information);
            else
                AppContainer.ShowMessageBox("The connection is invalid!", "Connection Status", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            OpenSelectorSettings();
        }

        private void OpenSelectorSettings()
        {
            if (!m_controlOpen)
            {
                #region ~Passes settings to message selector control and opens it~

                // The control receives copies of the endpoint's values and a clone of its selector
                // settings, so the endpoint stays unchanged until an accepted close writes them
                // back.
                m_selectorControl.TimeToLive = m_endpoint.MsgTimeToLive;
                m_selectorControl.JMSDeliveryMode = m_endpoint.JMSDeliveryMode;
                m_selectorControl.JMSPriority = m_endpoint.JMSPriority;
                m_selectorControl.JMSReplyTo = m_endpoint.JMSReplyTo;
                m_selectorControl.ReadOnly = ReadOnly;
                if (m_endpoint.MsgSelectorSettings != null)
                    m_selectorControl.Settings = m_endpoint.MsgSelectorSettings.Clone() as JMSMsgSelectorSettings;
                else
                    m_selectorControl.Settings = null;

                AppContainer.layout.AddPaneWithoutPositioning(m_selectorControl.Host);

                // Without a host the pane is added to the layout but is not opened as a modal
                // child.
                if (Host != null)
                {
                    m_selectorControl.Host.XOffset = 0;
                    m_selectorControl.Host.YOffset = 0;

                    // Center it only
                    m_selectorControl.Host.HorizontalAlignment = HorizontalAlignment.Center;
                    m_selectorControl.Host.VerticalAlignment = VerticalAlignment.Center;

                    Host.OpenModalChild(m_selectorControl.Host);
                }

                // Tells the control whether the endpoint already had selector settings; a null
                // Settings passes false.
                bool defaultContent = (m_endpoint.MsgSelectorSettings != null);
                m_selectorControl.InitializeContent(defaultContent);
                m_controlOpen = true;

                #endregion
            }
        }

        private void SettingsPane_Closed(object sender, RoutedEventArgs e)
        {
            // Cleared first so Advanced works again whether or not the changes were accepted.
            m_controlOpen = false;

            if (m_selectorControl.ChangesAccepted == true)
            {
                #region ~Retrieve settings from the message selector control~

                // All five values are written back together. The selector settings object becomes
                // the one edited in the control, which for an existing endpoint is the clone made
                // when the pane opened.
                m_endpoint.MsgSelectorSettings = m_selectorControl.Settings;
                m_endpoint.MsgTimeToLive = m_selectorControl.TimeToLive;
                m_endpoint.JMSDeliveryMode = m_selectorControl.JMSDeliveryMode;
                // Priority is read from the control's PriorityControl value and cast to int,
                // rather than from its JMSPriority property.
                m_endpoint.JMSPriority = (int)m_selectorControl.PriorityControl.Value;
                m_endpoint.JMSReplyTo = m_selectorControl.JMSReplyTo;

                #endregion
            }
        }

    }
}
