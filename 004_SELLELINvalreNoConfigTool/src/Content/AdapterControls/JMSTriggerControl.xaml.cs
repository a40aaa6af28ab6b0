/*
 * Edits a JMS trigger inside a pane and lets the user check its connection. Load binds the trigger
 * as DataContext. Valid checks that three text fields are not empty. The Validate button sends an
 * asynchronous connection check and reports the reply in a message box. The Advanced button opens
 * a settings pane, built once in the constructor, as a modal child of the host pane and gives it a
 * clone of the trigger. When that pane closes, accepted values are copied back into the trigger,
 * and m_controlOpen stops the pane from being opened twice in the meantime.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class JMSTriggerControl : UserControl, ITriggerContent, SELLELIN.Controls.ViewPaneLibrary.IPaneContent
    {
        /// <summary>
        /// Null when Load was given a trigger that is not a JMSTrigger.
        /// </summary>
        private SELLELIN.valreNo.EditModel.JMSTrigger m_trigger;
        /// <summary>
        /// Built once and reused for every opening; its Settings is replaced with a fresh clone
        /// each time.
        /// </summary>
        private JMSAdvTrigControl m_advControl;
        /// <summary>
        /// Set only after the pane has been opened modally, and cleared in SettingsPane_Closed.
        /// </summary>
        private bool m_controlOpen;
        private SELLELIN.Controls.ViewPaneLibrary.ViewPane pane;
        /// <summary>
        /// Taken from the Host setter; it is null when the host's content is not an EditDialog, and
        /// then no busy indicator is shown.
        /// </summary>
        EditDialog editDlg;

        public JMSTriggerControl()
        {
            this.InitializeComponent();
            SELLELIN.Controls.ViewPaneLibrary.ViewPane advancedSettingsPane = new SELLELIN.Controls.ViewPaneLibrary.ViewPane();
            advancedSettingsPane.Title = "Advanced Trigger Settings";
            advancedSettingsPane.HorizontalAlignment = HorizontalAlignment.Center;
            advancedSettingsPane.VerticalAlignment = VerticalAlignment.Center;
            advancedSettingsPane.Serialize = false;
            advancedSettingsPane.Width = 500;
            m_advControl = new JMSAdvTrigControl();
            m_advControl.Host = advancedSettingsPane;
            // The handler is attached once here because the same pane is reused, so each close
            // runs it exactly once.
            m_advControl.Host.Closed += new RoutedEventHandler(SettingsPane_Closed);
            advancedSettingsPane.Content = m_advControl;

        }

        public bool ReadOnly
        {
            // Reports read-only only when all three text fields are disabled; the Advanced
            // button's state is not checked.
            get { return !connectionFactory.IsEnabled && !targetType.IsEnabled && !targetName.IsEnabled; }
            set
            {
                connectionFactory.IsEnabled = !value;
                targetType.IsEnabled = !value;
                targetName.IsEnabled = !value;
                Advanced.IsEnabled = !value;
            }
        }

        public void Load(SELLELIN.valreNo.EditModel.Trigger trigger)
        {

            m_trigger = trigger as SELLELIN.valreNo.EditModel.JMSTrigger;
            // Clearing DataContext first makes the bindings refresh even when the same trigger
            // object is loaded again.
            this.DataContext = null; this.DataContext = m_trigger;
        }

        /// <summary>
        /// Checks the controls' text, not the trigger, in the order target type, connection
        /// factory, target name, and returns the message for the first empty field.
        /// </summary>
        public bool Valid(out string message)
        {
            if (string.IsNullOrEmpty(targetType.Text))
            {
                message = "The TargetType was not specified for your JMS trigger.";
                return false;
            }
            if (string.IsNullOrEmpty(connectionFactory.Text))
            {
                message = "The Connection Factory was not specified for your JMS trigger.";
                return false;
            }

            if (string.IsNullOrEmpty(targetName.Text))
            {
                message = "The Target Name was not specified for your JMS trigger.";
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
            // When the appliance is not connected or no trigger is loaded, the click does nothing
            // and shows no message.
            if (AppContainer.CurAppliance.IsConnected && m_trigger != null)
            {

                if (editDlg != null)
                {
                    // The busy indicator started here is stopped in ValidateConnectionResult.
                    editDlg.busy.StartBlocking("Validating Connection...");
                }

                SELLELIN.valreNo.EditModel.Comm.ValidateConnectionCommand comm = new
                    SELLELIN.valreNo.EditModel.Comm.ValidateConnectionCommand(m_trigger, m_trigger.Adapter);

                // The control's Dispatcher is passed along with the callback.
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
            OpenAdvancedSettings();
        }

        private void OpenAdvancedSettings()
        {
            if (!m_controlOpen)
            {
                // The advanced pane edits a clone, so m_trigger changes only when
                // SettingsPane_Closed sees the changes accepted; on cancel the clone is simply
                // dropped.
                m_advControl.Settings = (SELLELIN.valreNo.EditModel.JMSTrigger)m_trigger.Clone();
                m_advControl.ReadOnly = this.ReadOnly;
                AppContainer.layout.AddPaneWithoutPositioning(m_advControl.Host);
                if (Host != null)
                {
                    // Places the pane just below the Advanced button. For example, a host at (100,
                    // 50), a button offset of (20, 200) and a button height of 30 give the pane
                    // (120, 280).
                    System.Windows.Vector offset = SELLELIN.Tools.VisualUtility.GetOffset(Host, this.Advanced);
                    m_advControl.Host.HorizontalAlignment= System.Windows.HorizontalAlignment.Left;
                    m_advControl.Host.VerticalAlignment= System.Windows.VerticalAlignment.Top;
                    m_advControl.Host.XOffset = Host.XOffset + offset.X;
                    m_advControl.Host.YOffset = Host.YOffset + offset.Y + this.Advanced.ActualHeight;
                    // Forces a layout pass before IsOnScreen is checked.
                    m_advControl.UpdateLayout();
                    // If the placement runs off screen, the pane falls back to being centred.
                    if (!m_advControl.Host.IsOnScreen)
                    {
                        m_advControl.Host.XOffset = 0; m_advControl.Host.YOffset = 0;
                        m_advControl.Host.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        m_advControl.Host.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    }

                    Host.OpenModalChild(m_advControl.Host);
                    // When Host is null, the pane is added to the layout but not opened modally,
                    // and the flag stays false.
                    m_controlOpen = true;
                }
            }
        }

        private void SettingsPane_Closed(object sender, RoutedEventArgs e)
        {
            m_controlOpen = false;
            // A null ChangesAccepted counts as not accepted.
            if (m_advControl.ChangesAccepted.HasValue && m_advControl.ChangesAccepted.Value)
            {
                // Only these three values are copied back; anything else changed on the clone is
                // dropped.
                m_trigger.PollingRate = m_advControl.Settings.PollingRate;
                m_trigger.SelectorExpression = m_advControl.Settings.SelectorExpression;
                m_trigger.ExeTimer = m_advControl.Settings.ExeTimer;
            }
        }
    }
}
