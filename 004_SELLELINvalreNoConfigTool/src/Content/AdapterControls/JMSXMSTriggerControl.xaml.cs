/*
 * Edits a JMS trigger through bound text fields and an advanced-settings pane. Load binds the
 * trigger as DataContext, and Valid checks the three text boxes in a fixed order. Validate_Click
 * sends a connection check to the appliance and shows the reply in a message box.
 * OpenAdvancedSettings hands a clone of the trigger to a pane built once in the constructor and
 * opens it as a modal child of Host. SettingsPane_Closed copies three properties back only when
 * the changes were accepted, and m_controlOpen keeps a second copy of the pane from opening.
 */
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using System.Windows;
using System.Windows.Controls;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for JMSXMSTriggerControl.xaml
    /// </summary>
    public partial class JMSXMSTriggerControl : UserControl, ITriggerContent, IPaneContent
    {
        /// <summary>
        /// Set by Load through an "as" cast, so it is null when Load receives a trigger of another
        /// type.
        /// </summary>
        JMSXMSTrigger m_trigger;
        /// <summary>
        /// Created once in the constructor and reused for every opening, so its Closed handler is
        /// subscribed only once.
        /// </summary>
        JMSXMSAdvTrigControl m_advControl;
        /// <summary>
        /// Set only after Host.OpenModalChild succeeds in OpenAdvancedSettings, and cleared in
        /// SettingsPane_Closed.
        /// </summary>
        bool m_controlOpen = false;
        ViewPane pane;
        /// <summary>
        /// Taken from Host's content whenever Host is set; its busy overlay covers the
        /// connection-validation round trip.
        /// </summary>
        EditDialog editDlg;

        public JMSXMSTriggerControl()
        {
            InitializeComponent();
            // Centered by default; OpenAdvancedSettings re-anchors it to the top-left with offsets
            // whenever a Host is present.
            ViewPane controlPane = new ViewPane();
            controlPane.Title = "Advanced Trigger Settings";
            controlPane.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            controlPane.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            controlPane.Serialize = false;
            controlPane.Width = 500;
            m_advControl = new JMSXMSAdvTrigControl();
            m_advControl.Host = controlPane;
            m_advControl.Host.Closed += SettingsPane_Closed;
            controlPane.Content = m_advControl;
        }

        #region ITriggerContent Members

        public bool ReadOnly
        {
            get
            {
                // Reports read-only only when all three fields are disabled; the Advanced button's
                // state is not consulted.
                return (!connectionFactory.IsEnabled && !targetType.IsEnabled && !targetName.IsEnabled);
            }
            set
            {
                connectionFactory.IsEnabled = !value;
                targetType.IsEnabled = !value;
                targetName.IsEnabled = !value;
                Advanced.IsEnabled = !value;
            }
        }

        public void Load(Trigger trigger)
        {
            m_trigger = trigger as JMSXMSTrigger;

            // Clearing DataContext first makes the bindings refresh even when the same trigger
            // object is loaded again.
            DataContext = null;
            DataContext = m_trigger;
        }

        public bool Valid(out string message)
        {
            // Reads the text boxes rather than m_trigger, and returns at the first empty field, in
            // the order type, factory, name.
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

            message = "Validation successful.";
            return true;
        }

        public void ApplyChanges()
        {
        }

        //store off the pane so that we can lay out any children on top of it
        public ViewPane Host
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
        #endregion

        private void Validate_Click(object sender, RoutedEventArgs rea)
        {
            // Does nothing unless the appliance is connected and a JMS trigger has been loaded.
            if (AppContainer.CurAppliance.IsConnected && m_trigger != null)
            {
                if (editDlg != null)
                {
                    editDlg.busy.StartBlocking("Validating Connection...");
                }

                ValidateConnectionCommand cmd = new ValidateConnectionCommand(m_trigger, m_trigger.Adapter);
                // ValidateConnectionResult receives the reply with a null context object.
                AppContainer.commClient.SendCommandAsync(cmd, null, ValidateConnectionResult, Dispatcher);
            }
        }

        private void ValidateConnectionResult(CommandResponse resp, object contextObj)
        {
            // The overlay is cleared before the status is checked, so it comes down on both
            // success and failure.
            if (editDlg != null)
            {
                editDlg.busy.StopBlocking();
            }

            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                // On success, only the first string of the reply is shown.
                StringListResponse strResp = resp as StringListResponse;
                AppContainer.ShowMessageBox(strResp.Strings[0], "Connection Status", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            else
            {
                AppContainer.ShowMessageBox("The connection is invalid!", "Connection Status", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            OpenAdvancedSettings();
        }

        private void OpenAdvancedSettings()
        {
            // Keeps a second click from stacking another copy of the pane while one is open.
            if (!m_controlOpen)
            {
                // The pane edits a clone, so m_trigger stays untouched unless SettingsPane_Closed
                // copies the values back.
                m_advControl.Settings = (JMSXMSTrigger)m_trigger.Clone();
                m_advControl.ReadOnly = ReadOnly;
                AppContainer.layout.AddPaneWithoutPositioning(m_advControl.Host);

                if (Host != null)
                {
                    // Places the pane just below the Advanced button: Y = Host.YOffset + button Y
                    // + button height. For example, with the host at (100, 50) and the button at
                    // (20, 300) with height 25, the pane lands at (120, 375).
                    System.Windows.Vector offset = VisualUtility.GetOffset(Host, Advanced);
                    m_advControl.Host.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    m_advControl.Host.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    m_advControl.Host.XOffset = Host.XOffset + offset.X;
                    m_advControl.Host.YOffset = Host.YOffset + offset.Y + this.Advanced.ActualHeight;

                    // Forces a layout pass so IsOnScreen reflects the new offsets.
                    m_advControl.UpdateLayout();

                    // If the pane would be off screen, it falls back to being centered with zero
                    // offsets.
                    if (!m_advControl.Host.IsOnScreen)
                    {
                        m_advControl.Host.XOffset = 0;
                        m_advControl.Host.YOffset = 0;
                        m_advControl.Host.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        m_advControl.Host.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    }

                    Host.OpenModalChild(m_advControl.Host);
                    m_controlOpen = true;
                }
            }
        }

        private void SettingsPane_Closed(object sender, RoutedEventArgs e)
        {
            m_controlOpen = false;
            // Only PollingRate, SelectorExpression and ExeTimer are copied back; any other edits
            // to the clone are dropped.
            if (m_advControl.ChangesAccepted == true)
            {
                //store off our changes that happened in the settings window
                m_trigger.PollingRate = m_advControl.Settings.PollingRate;
                m_trigger.SelectorExpression = m_advControl.Settings.SelectorExpression;
                m_trigger.ExeTimer = m_advControl.Settings.ExeTimer;
            }
        }
    }
}
