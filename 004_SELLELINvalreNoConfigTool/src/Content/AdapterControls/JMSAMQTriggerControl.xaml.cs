/*
 * Edits a JMS AMQ trigger. Load makes the trigger the DataContext, and Valid requires three text
 * fields to be non-empty. The Validate button sends an asynchronous connection check to the
 * connected appliance and reports the reply. Advanced opens a reusable JMSAMQAdvTrigControl pane
 * that works on a clone of the trigger and is placed just below the Advanced button, or centred if
 * that spot is off screen. When that pane closes with its changes accepted, only the polling rate,
 * selector expression and execution timer are copied back onto the trigger.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.InterfaceControls;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for JMSAMQTriggerControl.xaml
    /// </summary>
    public partial class JMSAMQTriggerControl : UserControl, ITriggerContent
    {
        /// <summary>
        /// This is null if Load received a trigger that is not a JMSAMQTrigger.
        /// </summary>
        JMSAMQTrigger m_trigger;
        /// <summary>
        /// A single advanced control and its pane are created once and reused for every opening.
        /// </summary>
        JMSAMQAdvTrigControl m_advControl;
        /// <summary>
        /// True while the advanced pane is open. It is reset in SettingsPane_Closed.
        /// </summary>
        bool m_controlOpen;

        private ViewPane pane;
        /// <summary>
        /// The EditDialog hosting this control, whose busy overlay is shown during validation. It
        /// is null if the host's content is not an EditDialog.
        /// </summary>
        private EditDialog editDlg;

        #region Constructor
        public JMSAMQTriggerControl()
        {
            InitializeComponent();
            //Build the advanced settings control
            ViewPane settingsPane = new ViewPane();

            settingsPane.Title = "Advanced Trigger Settings";
            // These centred alignments are replaced with Left/Top each time OpenAdvancedSettings
            // positions the pane.
            settingsPane.HorizontalAlignment = HorizontalAlignment.Center;
            settingsPane.VerticalAlignment = VerticalAlignment.Center;
            settingsPane.Serialize = false;
            settingsPane.Width = 500d;
            m_advControl = new JMSAMQAdvTrigControl();
            m_advControl.Host = settingsPane;
            // The handler is attached once here, so every close of the pane runs the copy-back
            // step.
            m_advControl.Host.Closed += new RoutedEventHandler(SettingsPane_Closed);
            settingsPane.Content = m_advControl;
        }
        #endregion

        #region Events
        #region ITriggerContent Members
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
                // The setter also disables Advanced, which blocks opening the advanced pane.
                Advanced.IsEnabled = !value;
            }
        }
        public void Load(Trigger trigger)
        {
            m_trigger = trigger as JMSAMQTrigger;
            // Clearing DataContext first forces the bindings to refresh, even when the same
            // trigger object is loaded again.
            DataContext = null;
            DataContext = m_trigger;
        }
        public bool Valid(out string message)
        {
            // The fields are checked in order: target type, then connection factory, then target
            // name. The first empty one returns its message. The control text is read, not the
            // model.
            if (String.IsNullOrEmpty(targetType.Text))
            {
                message = "The TargetType was not specified for your JMS trigger.";
                return false;
            }
            if (String.IsNullOrEmpty(connectionFactory.Text))
            {
                message = "The Connection Factory was not specified for your JMS trigger.";
                return false;
            }

            if (String.IsNullOrEmpty(targetName.Text))
            {
                message = "The Target Name was not specified for your JMS trigger.";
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
            // Nothing happens when the appliance is disconnected or no trigger is loaded.
            if (AppContainer.CurAppliance.IsConnected)
            {
                if (m_trigger != null)
                {
                    //We can only validate a connection when the current appliance is connected.
                    if (editDlg != null)
                    {
                        editDlg.busy.StartBlocking("Validating Connection...");
                    }

                    ValidateConnectionCommand command = new ValidateConnectionCommand(m_trigger, m_trigger.Adapter);
                    // This control's Dispatcher is passed along with the result callback, and the
                    // busy overlay stays up until that callback runs.
                    AppContainer.commClient.SendCommandAsync(command, null, ValidateConnectionResult, this.Dispatcher);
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
            OpenAdvancedSettings();
        }
        #endregion
        #region Helpers
        private void OpenAdvancedSettings()
        {
            if (!m_controlOpen)
            {
                // The advanced pane edits a clone, so m_trigger changes only when the pane closes
                // with its changes accepted. The cast expects Clone to return a JMSAMQTrigger.
                m_advControl.Settings = (JMSAMQTrigger)m_trigger.Clone();
                m_advControl.ReadOnly = ReadOnly;
                AppContainer.layout.AddPaneWithoutPositioning(m_advControl.Host);

                if (Host != null)
                {
                    // offset is the Advanced button's position relative to Host. The pane's
                    // top-left corner is set to the button's bottom-left. For example, a host at
                    // (100, 50) and a button at (20, 200) that is 24 high give a pane at (120,
                    // 274).
                    Vector offset = VisualUtility.GetOffset(Host, Advanced);
                    m_advControl.Host.HorizontalAlignment = HorizontalAlignment.Left;
                    m_advControl.Host.VerticalAlignment = VerticalAlignment.Top;

                    m_advControl.Host.XOffset = Host.XOffset + offset.X;
                    m_advControl.Host.YOffset = Host.YOffset + offset.Y + Advanced.ActualHeight;
                    // The layout is updated so that IsOnScreen reflects the new offsets before it
                    // is checked.
                    m_advControl.UpdateLayout();

                    if (!m_advControl.Host.IsOnScreen)
                    {
                        // If the pane would fall off screen, it is centred instead.
                        m_advControl.Host.XOffset = 0;
                        m_advControl.Host.YOffset = 0;
                        m_advControl.Host.HorizontalAlignment = HorizontalAlignment.Center;
                        m_advControl.Host.VerticalAlignment = VerticalAlignment.Center;
                    }

                    Host.OpenModalChild(m_advControl.Host);

                    // The flag is set only when a host exists, which is also the only case in
                    // which the pane is opened modally.
                    m_controlOpen = true;
                }
            }
        }
        private void SettingsPane_Closed(object sender, RoutedEventArgs e)
        {
            // The flag is reset first, so the pane can be reopened whether or not the changes were
            // accepted.
            m_controlOpen = false;

            // Only these three fields are copied back, and any other change made to the clone is
            // dropped. Both null and false skip the copy.
            if (m_advControl.ChangesAccepted == true)
            {
                m_trigger.PollingRate = m_advControl.Settings.PollingRate;
                m_trigger.SelectorExpression = m_advControl.Settings.SelectorExpression;
                m_trigger.ExeTimer = m_advControl.Settings.ExeTimer;
            }
        }
        #endregion
        #endregion
    }
}
