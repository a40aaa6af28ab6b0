/*
 * Edits an MQTT trigger with the same layout as the endpoint editor, except that it uses a
 * subscribe topic instead of a publish topic. Load binds the trigger and adjusts the Client ID
 * field for Azure IoT Hub adapters. Valid checks the bound fields and the device ID rule, and the
 * Validate button sends an asynchronous connection test to the connected appliance. One
 * advanced-settings ViewPane is reused for every opening: OpenAdvTrigSettings fills it from the
 * trigger, including a Clone passed as Settings, and SettingsPane_Closed writes the values back
 * only after the user accepts. m_controlOpen keeps it from opening twice.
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
    /// Interaction logic for MqttTriggerControl.xaml
    /// </summary>
    public partial class MqttTriggerControl : UserControl, ITriggerContent, SELLELIN.Controls.ViewPaneLibrary.IPaneContent
    {
        /// <summary>
        /// True from the moment the advanced pane opens until its Closed handler runs; Advanced
        /// clicks in between are ignored.
        /// </summary>
        private bool m_controlOpen = false;
        private MqttTrigger m_trigger = null;
        /// <summary>
        /// Created once in the constructor and refilled from the trigger on each opening.
        /// </summary>
        private MqttAdvTrigControl m_advControl = null;
        private ViewPane pane = null;
        /// <summary>
        /// Taken from the host pane's content when that content is an EditDialog; it is used only
        /// to show and hide the busy overlay during validation.
        /// </summary>
        private EditDialog editDlg = null;

        /// <summary>
        /// Constructor for MqttTriggerControl class.
        /// </summary>
        public MqttTriggerControl()
        {
            InitializeComponent();

            // Create the settings popup panel
            ViewPane settingsPane = new ViewPane();
            settingsPane.Title = "Advanced Trigger Settings";
            settingsPane.Serialize = false;

            m_advControl = new MqttAdvTrigControl();
            m_advControl.Host = settingsPane;
            // Wired a single time; because the pane object is reused, this handler runs on every
            // later close.
            m_advControl.Host.Closed += new RoutedEventHandler(this.SettingsPane_Closed);
            settingsPane.Content = m_advControl;
        }

        /// <summary>
        /// Gets / Sets ReadOnly property.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                // True only when the client ID box, the generate button and the subscribe topic
                // box are all disabled; Load re-enables the generate button, so ReadOnly should be
                // set after Load.
                return (!this.clientID.IsEnabled && !this.GenerateControl.IsEnabled && !this.subscribeTopic.IsEnabled);
            }
            set
            {
                this.clientID.IsEnabled = !value;
                this.GenerateControl.IsEnabled = !value;
                this.subscribeTopic.IsEnabled = !value;
            }
        }

        /// <summary>
        /// Load method for MqttTriggerControl class.
        /// </summary>
        /// <param name="trigger"></param>
        public void Load(SELLELIN.valreNo.EditModel.Trigger trigger)
        {
            // A Trigger of any other type becomes null here, and the control is then bound to
            // nothing.
            this.m_trigger = trigger as MqttTrigger;

            this.clientID.ToolTip = "Required: Enter or modify a unique Client ID";
            this.GenerateControl.IsEnabled = true;
            if (this.m_trigger != null)
            {
                // Null check here for safety. This should never happen, but if something gets screwed up client-side, we don't want to crash.
                MqttAdapter adapter = (MqttAdapter)this.m_trigger.Adapter;
                // The adapter counts as Azure when its cloud setting is Azure, or when the setting
                // is none and the host name ends with the Azure postfix; the client ID must then
                // be the device ID, so generation is disabled.
                if ((adapter.CloudIoT.Equals(MqttAdapter.CLOUD_IOT_NONE) && adapter.HostStr.EndsWith(MqttAdapter.AZURE_HOSTNAME_POSTFIX)) ||
                    adapter.CloudIoT.Equals(MqttAdapter.CLOUD_IOT_MICROSOFT_AZURE))
                {
                    this.clientID.ToolTip = "Required: Enter or modify the desired Azure IoT Hub device ID.";
                    this.GenerateControl.IsEnabled = false;
                }
            }

            // Resetting to null first makes WPF re-read every binding even if the same trigger is
            // loaded again.
            this.DataContext = null;
            this.DataContext = this.m_trigger;
        }

        /// <summary>
        /// Validity check method for MqttTriggerControl class.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool Valid(out string message)
        {
            System.Windows.Data.BindingExpression expression;

            // Each failing binding focuses its box and throws ValidationException carrying the
            // binding's error text; returning true with a message happens only when every check
            // passes.
            expression = this.clientID.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
            if (expression.HasError)
            {
                this.clientID.Focus();
                System.Windows.Controls.ValidationError error = expression.ValidationError;
                throw new ValidationException(error.ErrorContent.ToString());
            }

            expression = this.subscribeTopic.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
            if (expression.HasError)
            {
                this.subscribeTopic.Focus();
                System.Windows.Controls.ValidationError error = expression.ValidationError;
                throw new ValidationException(error.ErrorContent.ToString());
            }

            MqttAdapter adapter = (MqttAdapter)this.m_trigger.Adapter;
            if ((adapter.CloudIoT.Equals(MqttAdapter.CLOUD_IOT_NONE) && adapter.HostStr.EndsWith(MqttAdapter.AZURE_HOSTNAME_POSTFIX)) ||
                adapter.CloudIoT.Equals(MqttAdapter.CLOUD_IOT_MICROSOFT_AZURE))
            {
                // For Azure adapters the client ID text must exactly match the adapter's DeviceID,
                // case included.
                if (!adapter.DeviceID.Equals(this.clientID.Text))
                {
                    throw new ValidationException("DeviceID portion of Username (Host/DeviceID) and ClientID must be identical.");
                }
            }

            message = "Validation successful.";
            return true;
        }

        /// <summary>
        /// ApplyChanges method for MqttTriggerControl class.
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
                    // When the host pane holds something other than an EditDialog, editDlg becomes
                    // null; a null Host leaves the previous value in place.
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
            // Gated on the text box state, so a read-only control ignores the click.
            if (this.clientID.IsEnabled)
            {
                Guid guid;

                guid = Guid.NewGuid();
                String generated = guid.ToString();
                // Produces 32 hex digits from the 36-character GUID text, e.g.
                // 0f8fad5b-d9cb-469f-a165-70867728950e becomes 0f8fad5bd9cb469fa16570867728950e,
                // and sets it on both the box and the trigger.
                generated = generated.Replace("-", "");
                this.clientID.Text = m_trigger.ClientID = generated;
            }
        }

        /// <summary>
        /// Event handler for Validate Button's clicked event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="rea"></param>
        private void Validate_Click(object sender, RoutedEventArgs rea)
        {
            // No command is sent and no message is shown unless the appliance is connected and a
            // trigger is loaded.
            if (AppContainer.CurAppliance.IsConnected)
            {
                if (m_trigger != null)
                {
                    if (this.editDlg != null)
                    {
                        this.editDlg.busy.StartBlocking("Validating Connection...");
                    }

                    ValidateConnectionCommand command = new ValidateConnectionCommand(m_trigger, m_trigger.Adapter);
                    // The callback is dispatched on this control's Dispatcher; the busy overlay
                    // stays until it runs.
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

            // A successful reply is expected to be a StringListResponse, and its first string is
            // shown to the user.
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
            this.OpenAdvTrigSettings();
        }

        /// <summary>
        /// Event handler for opening Advanced Trigger Settings.
        /// </summary>
        private void OpenAdvTrigSettings()
        {
            if (!this.m_controlOpen)
            {
                // Settings receives the result of Clone and becomes the advanced control's
                // DataContext; the separate fields below are still copied one by one from the
                // trigger itself.
                m_advControl.Settings = (MqttTrigger)this.m_trigger.Clone();
                m_advControl.KeepAliveInterval = this.m_trigger.KeepAliveInterval;
                m_advControl.QualityOfService = (decimal)this.m_trigger.QualityOfService;
                m_advControl.EnableRetained = this.m_trigger.EnableRetained;
                m_advControl.CleanSession = this.m_trigger.CleanSession;
                m_advControl.MaxInflight = this.m_trigger.MaxInflight;
                m_advControl.EnableLwt = this.m_trigger.EnableLwt;
                m_advControl.LwtQos = (decimal)this.m_trigger.LwtQos;
                m_advControl.EnableLwtRetained = this.m_trigger.EnableLwtRetained;
                m_advControl.Will = this.m_trigger.Will;
                m_advControl.Testament = this.m_trigger.Testament;
                m_advControl.ExeTimer = this.m_trigger.ExeTimer;
                // The advanced pane copies this control's read-only state at the moment it opens.
                m_advControl.ReadOnly = this.ReadOnly;
                // The pane is added without automatic positioning; with a host, the offsets are
                // then zeroed and the pane is centered before it opens modally.
                AppContainer.layout.AddPaneWithoutPositioning(m_advControl.Host);

                if (this.Host != null)
                {
                    m_advControl.Host.XOffset = 0; // Override previous positioning to center window
                    m_advControl.Host.YOffset = 0; // Override previous positioning to center window
                    m_advControl.Host.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    m_advControl.Host.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                    this.Host.OpenModalChild(m_advControl.Host);
                }

                // Runs after the pane is placed, whether or not a host exists.
                m_advControl.InitializeContent();

                this.m_controlOpen = true;
            }
        }

        /// <summary>
        /// Event handler for advanded trigger settings' Closed event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingsPane_Closed(object sender, RoutedEventArgs e)
        {
            this.m_controlOpen = false;

            // Only an explicit true from ChangesAccepted copies values back; null or false leaves
            // the trigger unchanged.
            if ((m_advControl.ChangesAccepted != null) && (bool)m_advControl.ChangesAccepted)
            {
                this.m_trigger.KeepAliveInterval = m_advControl.KeepAliveInterval;
                // QoS values come from the numeric controls and are cast to int, so a fraction is
                // dropped, e.g. 2.0 becomes 2.
                this.m_trigger.QualityOfService = (int)m_advControl.QualityOfServiceControl.Value;
                this.m_trigger.EnableRetained = m_advControl.EnableRetained;
                this.m_trigger.CleanSession = m_advControl.CleanSession;
                this.m_trigger.MaxInflight = m_advControl.MaxInflight;
                this.m_trigger.EnableLwt = m_advControl.EnableLwt;
                this.m_trigger.LwtQos = (int)m_advControl.LwtQosControl.Value;
                this.m_trigger.EnableLwtRetained = m_advControl.EnableLwtRetained;
                this.m_trigger.Will = m_advControl.Will;
                this.m_trigger.Testament = m_advControl.Testament;
                this.m_trigger.ExeTimer = m_advControl.ExeTimer;
            }
        }
    }
}
