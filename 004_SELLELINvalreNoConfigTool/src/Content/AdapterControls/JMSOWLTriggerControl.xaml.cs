/*
 * Edits a JMSOWLTrigger in a dialog: Load binds the trigger, Valid checks the three required
 * fields, and Validate sends an asynchronous connection test to the connected appliance. The
 * constructor builds a single JMSOWLAdvTrigControl in a ViewPane 500 wide, which is reused for
 * every Advanced click. Opening passes the dialog a clone of the trigger and places it just below
 * the Advanced button, or centered when that spot is off-screen. On close, the polling rate,
 * selector expression and execution timer are copied back only when the dialog returns
 * ChangesAccepted true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.Tools;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.EditModel.EditCommands;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class JMSOWLTriggerControl : UserControl, ITriggerContent, IPaneContent
    {
        private JMSOWLTrigger m_trigger;
        private JMSOWLAdvTrigControl m_advControl;
        /// <summary>
        /// Guards against opening the advanced pane twice; it is set only when the pane actually
        /// opens modally and is cleared on close.
        /// </summary>
        private bool m_controlOpen;

        public JMSOWLTriggerControl()
        {
            InitializeComponent();

            #region ~Initializes the advanced control~

            // Built once, with the Closed handler attached here, so every close of the reused pane
            // runs SettingsPane_Closed.
            ViewPane viewPane = new ViewPane();
            viewPane.Title = "Advanced Trigger Settings";
            viewPane.HorizontalAlignment = HorizontalAlignment.Center;
            viewPane.VerticalAlignment = VerticalAlignment.Center;
            viewPane.Serialize = false;
            viewPane.Width = 500;
            m_advControl = new JMSOWLAdvTrigControl();
            m_advControl.Host = viewPane;
            m_advControl.Host.Closed += SettingsPane_Closed;
            viewPane.Content = m_advControl;

            #endregion
        }

        #region ITriggerContent Members

        public bool ReadOnly
        {
            get
            {
                // Reports read-only only when all three fields are disabled; the Advanced button
                // is not part of the test.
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

        public void Load(Trigger trigger)
        {
            // A non-trigger or other trigger type yields null. Setting DataContext to null first
            // forces a rebind even when the same trigger is loaded again.
            m_trigger = trigger as JMSOWLTrigger;
            DataContext = null;
            DataContext = m_trigger;
        }

        public bool Valid(out string message)
        {
            // Reads the bound controls' text in the order target type, connection factory, target
            // name, and returns at the first empty one.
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
                // Caches the pane content as an EditDialog when it is one, so that the busy
                // overlay can be shown during validation.
                pane = value;
                if (pane != null)
                    editDlg = pane.Content as EditDialog;
            }
        }

        private EditDialog editDlg;

        #endregion
        private void Validate_Click(object sender, RoutedEventArgs rea)
        {
            // Does nothing, and shows nothing, when disconnected or when no trigger is loaded.
            if (AppContainer.CurAppliance.IsConnected && m_trigger != null)
            {
                if (editDlg != null)
                    editDlg.busy.StartBlocking("Validating Connection...");

                #region ~Tests the connection~

                ValidateConnectionCommand connectCmd = new ValidateConnectionCommand(m_trigger, m_trigger.Adapter);
                AppContainer.commClient.SendCommandAsync(connectCmd, null, ValidateConnectionResult, Dispatcher);

                #endregion
            }
        }

        private void ValidateConnectionResult(CommandResponse resp, object contextObj)
        {
            // The overlay is stopped before any message, on both outcomes.
            if (editDlg != null)
                editDlg.busy.StopBlocking();

            // On success the first string of the StringListResponse is shown; any other status
            // shows a fixed warning.
            if (resp.Status == CommandResponse.CommandStatus.Success)
                AppContainer.ShowMessageBox((resp as StringListResponse).Strings[0], "Connection Status", MessageBoxButton.OK, MessageBoxImage.Information);
            else
                AppContainer.ShowMessageBox("The connection is invalid!", "Connection Status", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            OpenAdvancedSettings();
        }

        private void OpenAdvancedSettings()
        {
            if (!m_controlOpen)
            {
                #region ~Passes settings to advanced control and opens it~

                // The dialog edits a clone, so Cancel discards everything and OK changes the
                // trigger only through the three fields copied back on close.
                m_advControl.Settings = (JMSOWLTrigger)m_trigger.Clone();
                m_advControl.ReadOnly = ReadOnly;

                AppContainer.layout.AddPaneWithoutPositioning(m_advControl.Host);

                if (Host != null)
                {
                    // Compute offset of the Advanced button relative to Host
                    Vector offset = VisualUtility.GetOffset(Host, Advanced);

                    // Align upper left corner of m_advControl pane with lower left corner of the Advanced button
                    m_advControl.Host.HorizontalAlignment = HorizontalAlignment.Left;
                    m_advControl.Host.VerticalAlignment = VerticalAlignment.Top;
                    // The pane's top-left corner lands at the button's bottom-left corner. For
                    // example, a host at (100, 50), a button offset of (20, 300) and a button
                    // height of 25 give XOffset 120 and YOffset 375.
                    m_advControl.Host.XOffset = Host.XOffset + offset.X;
                    m_advControl.Host.YOffset = Host.YOffset + offset.Y + Advanced.ActualHeight;

                    // Layout is refreshed so that IsOnScreen is evaluated against the new offsets.
                    m_advControl.UpdateLayout();

                    // If it is not on the screen, center it instead
                    if (m_advControl.Host.IsOnScreen == false)
                    {
                        // Offsets are zeroed because centering uses the alignment alone, and
                        // leftover offsets would shift the centered pane.
                        m_advControl.Host.XOffset = 0;
                        m_advControl.Host.YOffset = 0;

                        // Center it
                        m_advControl.Host.HorizontalAlignment = HorizontalAlignment.Center;
                        m_advControl.Host.VerticalAlignment = VerticalAlignment.Center;
                    }

                    Host.OpenModalChild(m_advControl.Host);
                    // Set only inside the host branch, so without a host the pane is added to the
                    // layout but Advanced remains clickable.
                    m_controlOpen = true;
                }

                #endregion
            }
        }

        private void SettingsPane_Closed(object sender, RoutedEventArgs e)
        {
            // Cleared before the result is checked so that a cancelled dialog can be reopened.
            m_controlOpen = false;

            if (m_advControl.ChangesAccepted == true)
            {
                #region ~Retrieve settings from the advanced control~

                // Only these three values come back from the clone; other properties edited on it
                // are not copied to the trigger.
                m_trigger.PollingRate = m_advControl.Settings.PollingRate;
                m_trigger.SelectorExpression = m_advControl.Settings.SelectorExpression;
                m_trigger.ExeTimer = m_advControl.Settings.ExeTimer;
                #endregion
            }
        }
    }
}
