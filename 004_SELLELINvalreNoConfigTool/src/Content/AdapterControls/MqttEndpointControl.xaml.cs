/*
 * Edits an MQTT endpoint. Load binds the endpoint as DataContext and adapts the Client ID field
 * when the adapter targets Azure IoT Hub. Valid checks the bound text fields and the Azure device
 * ID rule, and the Validate button asks the connected appliance to test the connection
 * asynchronously. Advanced settings live in a second ViewPane built once in the constructor:
 * OpenAdvEndptSettings copies endpoint values into it, and SettingsPane_Closed copies them back
 * only when the user accepted. m_controlOpen links those two calls so that only one advanced pane
 * is open at a time.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for MqttEndpointControl.xaml
    /// </summary>
    public partial class MqttEndpointControl : UserControl, ICustomContent, SELLELIN.Controls.ViewPaneLibrary.IPaneContent
    {
        /// <summary>
        /// Set when the advanced pane opens and cleared by its Closed handler; while it is true,
        /// further Advanced clicks do nothing.
        /// </summary>
        private bool m_controlOpen = false;
        private MqttEndpoint m_endpoint = null;
        /// <summary>
        /// Built once and reused for every opening, so its fields are refilled from the endpoint
        /// each time instead of keeping values from an earlier session.
        /// </summary>
        private MqttAdvEndptControl m_advEndptControl = null;
        private ViewPane pane = null;
        /// <summary>
        /// The EditDialog that hosts this control, found through Host; it is null when the host
        /// pane holds other content, and then no busy overlay is shown during validation.
        /// </summary>
        private EditDialog editDlg = null;

        /// <summary>
        /// Constructor for MqttEndpointControl class.
        /// </summary>
        public MqttEndpointControl()
        {
            InitializeComponent();

            // Create the settings popup panel
            ViewPane settingsPane = new ViewPane();
            settingsPane.Title = "Advanced Endpoint Settings";
            settingsPane.Serialize = false;

            // The Closed handler is attached only here; because the same pane instance is reused,
            // it also fires for every later close.
            m_advEndptControl = new MqttAdvEndptControl();
            m_advEndptControl.Host = settingsPane;
            m_advEndptControl.Host.Closed += new RoutedEventHandler(this.SettingsPane_Closed);
            settingsPane.Content = m_advEndptControl;
        }

        /// <summary>
        /// Gets / Sets readonly property.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                // Reports true only when all three inputs are disabled. Load sets
                // GenerateControl.IsEnabled itself, so ReadOnly has to be applied after Load for
                // this getter to read true.
                return (!this.clientID.IsEnabled && !this.GenerateControl.IsEnabled && !this.publishTopic.IsEnabled);
            }
            set
            {
                this.clientID.IsEnabled = !value;
                this.GenerateControl.IsEnabled = !value;
                this.publishTopic.IsEnabled = !value;
            }
        }

        /// <summary>
        /// Load method for MqttEndpointControl class.
        /// </summary>
        /// <param name="obj"></param>
        public void Load(ConfigObject obj)
        {
            // as yields null for any other object type; Load then only resets the tooltip and
            // clears the binding.
            this.m_endpoint = obj as MqttEndpoint;

            this.clientID.ToolTip = "Required: Enter or modify a unique Client ID";
            this.GenerateControl.IsEnabled = true;
            if (this.m_endpoint != null)
            {
                // Null check here for safety. This should never happen, but if something gets screwed up client-side, we don't want to crash.
                MqttAdapter adapter = (MqttAdapter)this.m_endpoint.Adapter;
                // The adapter counts as Azure when its cloud setting is explicitly Azure, or when
                // the setting is none but the host name ends with the Azure postfix. In that case
                // the client ID is the IoT Hub device ID, so random generation is turned off.
                if ((adapter.CloudIoT.Equals(MqttAdapter.CLOUD_IOT_NONE) && adapter.HostStr.EndsWith(MqttAdapter.AZURE_HOSTNAME_POSTFIX)) ||
                    adapter.CloudIoT.Equals(MqttAdapter.CLOUD_IOT_MICROSOFT_AZURE))
                {
                    this.clientID.ToolTip = "Required: Enter or modify the desired Azure IoT Hub device ID.";
                    this.GenerateControl.IsEnabled = false;
                }
            }

            // Clearing first forces every binding to refresh, even when the same endpoint object
            // is loaded again.
            this.DataContext = null;
            this.DataContext = this.m_endpoint;
        }

        /// <summary>
        /// Validity check method for MqttEndpointControl class.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool Valid(out string message)
        {
            System.Windows.Data.BindingExpression expression;

            // Failures are reported by throwing ValidationException with the binding's error text
            // after focusing the failing box; the out message is set only on success.
            expression = this.clientID.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
            if (expression.HasError)
            {
                this.clientID.Focus();
                System.Windows.Controls.ValidationError error = expression.ValidationError;
                throw new ValidationException(error.ErrorContent.ToString());
            }

            expression = this.publishTopic.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
            if (expression.HasError)
            {
                this.publishTopic.Focus();
                System.Windows.Controls.ValidationError error = expression.ValidationError;
                throw new ValidationException(error.ErrorContent.ToString());
            }

            MqttAdapter adapter = (MqttAdapter)this.m_endpoint.Adapter;
            if ((adapter.CloudIoT.Equals(MqttAdapter.CLOUD_IOT_NONE) && adapter.HostStr.EndsWith(MqttAdapter.AZURE_HOSTNAME_POSTFIX)) ||
                adapter.CloudIoT.Equals(MqttAdapter.CLOUD_IOT_MICROSOFT_AZURE))
            {
                // Uses the same Azure test as Load: the typed client ID must equal the adapter's
                // DeviceID exactly, with case-sensitive string comparison.
                if (!adapter.DeviceID.Equals(this.clientID.Text))
                {
                    throw new ValidationException("DeviceID portion of Username (Host/DeviceID) and ClientID must be identical.");
                }
            }

            message = "Validation successful.";
            return true;
        }

        /// <summary>
        /// ApplyChanges method for MqttEndpointControl class.
        /// </summary>
        public void ApplyChanges()
        {
            return;
        }

        /// <summary>
        /// Gets / Sets Host property.
        /// </summary>
        public ViewPane Host
        {
            get { return this.pane; }
            set
            {
                this.pane = value;
                if (this.pane != null)
                {
                    // Assigning a null Host leaves any dialog found earlier in editDlg.
                    editDlg = this.pane.Content as EditDialog;
                }
            }
        }

        /// <summary>
        /// Event handler for GenerateControl Button's Click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="rea"></param>
        private void Generate_Click(object sender, RoutedEventArgs rea)
        {
            // The check is on the text box, not on the button, so a read-only control ignores the
            // click.
            if (this.clientID.IsEnabled)
            {
                Guid guid;

                guid = Guid.NewGuid();
                String generated = guid.ToString();
                // Removes the dashes from the 36-character GUID text and leaves 32 hex digits,
                // e.g. 0f8fad5b-d9cb-469f-a165-70867728950e becomes
                // 0f8fad5bd9cb469fa16570867728950e; the result goes both into the box and directly
                // onto the endpoint.
                generated = generated.Replace("-", "");
                this.clientID.Text = m_endpoint.ClientID = generated;
            }
        }

        /// <summary>
        /// Event handler for Validate Button's clicked event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="rea"></param>
        private void Validate_Click(object sender, RoutedEventArgs rea)
        {
            // Nothing happens, and no message appears, when the appliance is offline or no
            // endpoint is loaded.
            if (AppContainer.CurAppliance.IsConnected)
            {
                if (m_endpoint != null)
                {
                    if (this.editDlg != null)
                    {
                        this.editDlg.busy.StartBlocking("Validating Connection...");
                    }

                    ValidateConnectionCommand command = new ValidateConnectionCommand(m_endpoint, m_endpoint.Adapter);
                    // The reply arrives through ValidateConnectionResult on this control's
                    // Dispatcher, so the busy overlay started above stays up until then.
                    AppContainer.commClient.SendCommandAsync(command, null, new CommCallback(ValidateConnectionResult), this.Dispatcher);
                }
            }
        }

        /// <summary>
        /// Event handler for ValidateConnection Result callback.
        /// </summary>
        /// <param name="resp"></param>
        /// <param name="contextObj"></param>
        void ValidateConnectionResult(CommandResponse resp, object contextObj)
        {
            if (this.editDlg != null)
            {
                this.editDlg.busy.StopBlocking();
            }

            // On success the response is treated as a StringListResponse, and its first string is
            // shown as the status text.
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                AppContainer.ShowMessageBox((resp as StringListResponse).Strings[0], "Connection Status", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                AppContainer.ShowMessageBox("The connection is invalid!", "Connection Status", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Event handler for Advanced Button's Click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            this.OpenAdvEndptSettings();
        }

        /// <summary>
        /// Event handler for opening Advanced Endpoint Settings.
        /// </summary>
        private void OpenAdvEndptSettings()
        {
            if (!this.m_controlOpen)
            {
                // Values are copied one field at a time into the advanced control; both QoS values
                // are widened to decimal for its numeric inputs.
                m_advEndptControl.KeepAliveInterval = this.m_endpoint.KeepAliveInterval;
                m_advEndptControl.QualityOfService = (decimal)this.m_endpoint.QualityOfService;
                m_advEndptControl.EnableRetained = this.m_endpoint.EnableRetained;
                m_advEndptControl.CleanSession = this.m_endpoint.CleanSession;
                m_advEndptControl.MaxInflight = this.m_endpoint.MaxInflight;
                m_advEndptControl.EnableLwt = this.m_endpoint.EnableLwt;
                m_advEndptControl.LwtQos = (decimal)this.m_endpoint.LwtQos;
                m_advEndptControl.EnableLwtRetained = this.m_endpoint.EnableLwtRetained;
                m_advEndptControl.Will = this.m_endpoint.Will;
                m_advEndptControl.Testament = this.m_endpoint.Testament;
                m_advEndptControl.XactOverrunTimer = this.m_endpoint.ExeTimer;
                // The advanced pane takes on this control's read-only state at the moment it
                // opens.
                m_advEndptControl.ReadOnly = this.ReadOnly;
                AppContainer.layout.AddPane(m_advEndptControl.Host);

                if (this.Host != null)
                {
                    m_advEndptControl.Host.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    m_advEndptControl.Host.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                    // With a host, the pane is centered and opened as a modal child of that host;
                    // without one it is only added to the layout.
                    this.Host.OpenModalChild(m_advEndptControl.Host);
                }

                m_advEndptControl.InitializeContent();

                this.m_controlOpen = true;
            }
        }

        /// <summary>
        /// Event handler for advanded endpoint settings' Closed event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingsPane_Closed(object sender, RoutedEventArgs e)
        {
            this.m_controlOpen = false;

            // A ChangesAccepted value of null or false means the user cancelled or never
            // confirmed, and the endpoint then keeps its old values.
            if ((m_advEndptControl.ChangesAccepted != null) && (bool)m_advEndptControl.ChangesAccepted)
            {
                this.m_endpoint.KeepAliveInterval = m_advEndptControl.KeepAliveInterval;
                // The QoS values are read from the numeric controls and cast to int, which drops
                // any fractional part, e.g. 1.0 becomes 1.
                this.m_endpoint.QualityOfService = (int)m_advEndptControl.QualityOfServiceControl.Value;
                this.m_endpoint.EnableRetained = m_advEndptControl.EnableRetained;
                this.m_endpoint.CleanSession = m_advEndptControl.CleanSession;
                this.m_endpoint.MaxInflight = m_advEndptControl.MaxInflight;
                this.m_endpoint.EnableLwt = m_advEndptControl.EnableLwt;
                this.m_endpoint.LwtQos = (int)m_advEndptControl.LwtQosControl.Value;
                this.m_endpoint.EnableLwtRetained = m_advEndptControl.EnableLwtRetained;
                this.m_endpoint.Will = m_advEndptControl.Will;
                this.m_endpoint.Testament = m_advEndptControl.Testament;
                this.m_endpoint.ExeTimer = m_advEndptControl.XactOverrunTimer;
            }
        }
    }
}
