using SELLELIN.Controls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using UserControl = System.Windows.Controls.UserControl;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Represents a user control that displays the settings for a WMQ Trigger.
    /// </summary>
    public partial class WMQTriggerControl : UserControl, ITriggerContent
    {
        /// <summary>
        /// true, if the Advanced Trigger Settings dialog is open; otherwise false.
        /// </summary>
        private bool m_controlOpen = false;

        /// <summary>
        /// The WMQTrigger to display.
        /// </summary>
        private WMQTrigger m_trigger;

        /// <summary>
        /// A user control that displays the WMQ advanced trigger settings.
        /// </summary>
        private WMQAdvTrigControl m_advControl;

        /// <summary>
        /// Represents the ViewPane in which this control is displayed.
        /// </summary>
        private ViewPane pane;

        /// <summary>
        /// The EditDialog in which this control is displayed.
        /// </summary>
        private EditDialog editDlg;


        /// <summary>
        /// Initializes a new instance of the <see cref="WMQTriggerControl"/> class.
        /// </summary>
        public WMQTriggerControl()
        {
            // The popup pane is built once here and reused for every opening, so its Closed
            // handler is attached only once and later openings only change its content and
            // position.
            InitializeComponent();
            ViewPane advSettingsPane = new ViewPane();
            advSettingsPane.Title = "Advanced Trigger Settings";
            advSettingsPane.Serialize = false;
            advSettingsPane.HorizontalAlignment = HorizontalAlignment.Center;
            advSettingsPane.VerticalAlignment = VerticalAlignment.Center;
            advSettingsPane.Width = 350;
            this.m_advControl = new WMQAdvTrigControl();
            this.m_advControl.Host = advSettingsPane;
            // Closing the pane, whether accepted or cancelled, is the only place that clears
            // m_controlOpen, so this subscription must stay in place or the popup could never be
            // reopened.
            this.m_advControl.Host.Closed += new RoutedEventHandler(SettingsPane_Closed);
            advSettingsPane.Content = m_advControl;
        }


        #region ITriggerContent Members

        /// <summary>
        /// Gets or sets a value that indicates whether or not the displayed object may be edited.  A value of true indicates that the 
        /// displayed object may be edited; a value of false indicates that the object is read-only.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                // Read-only only when both text boxes are disabled; the setter always changes them
                // together, so the two stay in step unless something else toggles one of them.
                return !this.queueName.IsEnabled && !this.channelName.IsEnabled;
            }
            set
            {
                this.queueName.IsEnabled = !value;
                this.channelName.IsEnabled = !value;
            }
        }

        /// <summary>
        /// Loads the specified Trigger object to display.
        /// </summary>
        /// <param name="trigger">The trigger to load.</param>
        public void Load(Trigger trigger)
        {
            this.m_trigger = trigger as WMQTrigger;
            // Clearing the DataContext first makes every binding refresh even when the same
            // trigger instance is loaded again.
            this.DataContext = null;
            this.DataContext = this.m_trigger;
        }

        /// <summary>
        /// Validates the values on this control and subcontrols.
        /// </summary>
        /// <param name="message">The message, which indicates the nature of the failure if the method fails.</param>
        /// <returns>true, if validation is successful.  When a field is invalid, the cursor focus is set to the control
        /// from which the error originated and a ValidationException holding the specifics of the error is thrown.</returns>
        public bool Valid(out string message)
        {
            // The boxes use ValidatesOnExceptions, so a value the trigger rejects leaves a binding
            // error here instead of reaching the trigger.
            BindingExpression expr = this.queueName.GetBindingExpression(TextBox.TextProperty);
            if (expr.HasError)
            {
                this.queueName.Focus();
                // Despite the bool return, a bad field is reported by throwing after moving focus,
                // so callers must catch ValidationException; false is never returned.
                throw new ValidationException(expr.ValidationError.ErrorContent.ToString());
            }

            expr = this.channelName.GetBindingExpression(TextBox.TextProperty);
            if (expr.HasError)
            {
                this.channelName.Focus();
                throw new ValidationException(expr.ValidationError.ErrorContent.ToString());
            }

            message = "Validation successful.";
            return true;
        }

        /// <summary>
        /// Applies any changes to the currently displayed trigger. 
        /// </summary>
        public void ApplyChanges()
        {
        }

        #endregion


        #region IPaneContent Members

        /// <summary>
        /// Gets or sets the View Pane in which the user control belongs.
        /// </summary>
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
                    this.editDlg = pane.Content as EditDialog;
            }
        }

        #endregion


        #region Event Handlers

        /// <summary>
        /// Validates the connection related properties.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="rea">The event arguments.</param>
        private void Validate_Click(object sender, RoutedEventArgs rea)
        {
            // Nothing happens without a connected appliance or a loaded trigger; in that case the
            // button gives no feedback at all.
            if (AppContainer.CurAppliance.IsConnected && this.m_trigger != null)
            {
                if (this.editDlg != null)
                    this.editDlg.busy.StartBlocking("Validating Connection...");
                ValidateConnectionCommand cmd = new ValidateConnectionCommand(this.m_trigger, this.m_trigger.Adapter);
                // The reply is marshalled back through this control's Dispatcher, so
                // ValidateConnectionResult runs on the UI thread and may touch the busy indicator
                // and show message boxes.
                AppContainer.commClient.SendCommandAsync(cmd, null, new CommCallback(ValidateConnectionResult), this.Dispatcher);
            }
        }

        /// <summary>
        /// Handles the asynchronous response from issuing a ValidateConnection command.
        /// </summary>
        /// <param name="resp">The response.</param>
        /// <param name="contextObj">A context object, which is set to null for this implementation.</param>
        private void ValidateConnectionResult(CommandResponse resp, object contextObj)
        {
            // The busy block is lifted before the result is examined, so the dialog is unblocked
            // whatever the status.
            if (this.editDlg != null)
                this.editDlg.busy.StopBlocking();
            if (resp.Status == CommandResponse.CommandStatus.Success)
                AppContainer.ShowMessageBox((resp as StringListResponse).Strings[0], "Connection Status", MessageBoxButton.OK, MessageBoxImage.Information);
            else
                AppContainer.ShowMessageBox("The connection is invalid!", "Connection Status", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Opens the Advanced Trigger Settings control.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event arguments.</param>
        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            OpenAdvTrigSettings();
        }

        /// <summary>
        /// Opens the Advanced Trigger Settings control.
        /// </summary>
        private void OpenAdvTrigSettings()
        {
            if (!this.m_controlOpen)
            {
                // The popup edits a clone, so cancelling leaves the trigger untouched; only the
                // fields copied back in SettingsPane_Closed are applied.
                this.m_advControl.Settings = this.m_trigger.Clone() as WMQTrigger;
                this.m_advControl.ReadOnly = this.ReadOnly;
                AppContainer.layout.AddPaneWithoutPositioning(this.m_advControl.Host);

                if (this.Host != null)
                {
                    // Places the popup just below the Advanced button: pane offset plus the
                    // button's offset within it, plus the button height for Y.
                    Vector offSet = VisualUtility.GetOffset(this.Host, Advanced);
                    this.m_advControl.Host.HorizontalAlignment = HorizontalAlignment.Left;
                    this.m_advControl.Host.VerticalAlignment = VerticalAlignment.Top;
                    this.m_advControl.Host.XOffset = Host.XOffset + offSet.X;
                    this.m_advControl.Host.YOffset = Host.YOffset + offSet.Y + Advanced.ActualHeight;
                    // Layout is forced so IsOnScreen reflects the new offsets before the on-screen
                    // check.
                    this.m_advControl.UpdateLayout();
                    // If the popup would fall off screen it is reset to the centred placement set
                    // in the constructor.
                    if (!this.m_advControl.Host.IsOnScreen)
                    {
                        this.m_advControl.Host.XOffset = 0;
                        this.m_advControl.Host.YOffset = 0;
                        this.m_advControl.Host.HorizontalAlignment = HorizontalAlignment.Center;
                        this.m_advControl.Host.VerticalAlignment = VerticalAlignment.Center;
                    }
                    this.Host.OpenModalChild(this.m_advControl.Host);
                    // Without a host the pane is added to the layout but never opened modally and
                    // the flag stays false, so a later click adds it again.
                    this.m_controlOpen = true;
                }
            }
        }

        /// <summary>
        /// Handles the Closed event of the WMQ Advanced Trigger Settings child pane.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event arguments.</param>
        private void SettingsPane_Closed(object sender, RoutedEventArgs e)
        {
            // Cleared first so the popup can reopen even if copying the settings fails.
            this.m_controlOpen = false;
            if (this.m_advControl.ChangesAccepted == true)
            {
                // Only these three settings are copied back; anything else edited on the clone is
                // dropped.
                this.m_trigger.PollingRate = this.m_advControl.Settings.PollingRate;
                this.m_trigger.CorrelationId = this.m_advControl.Settings.CorrelationId;
                this.m_trigger.ExeTimer = this.m_advControl.Settings.ExeTimer;
            }
        }
        #endregion
    }
}
