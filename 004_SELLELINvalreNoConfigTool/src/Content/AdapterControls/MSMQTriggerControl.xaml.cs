/*
 * Edits an MSMQ trigger that Load binds as the DataContext and checks it in two ways: Valid checks
 * the queue name binding locally, and the validate button sends a connection check to the server
 * asynchronously. The constructor builds one advanced-settings pane and control and reuses them
 * each time the pane opens. The advanced control edits a clone of the trigger. When its pane
 * closes, only ExeTimer is copied back, and only if the changes were accepted. m_controlOpen stays
 * true while that pane is open, so a second Advanced click does nothing.
 */
using System.Windows;
using System.Windows.Data;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using Microsoft.Win32;
using System.Windows.Controls;
using System.ComponentModel;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for MSMQTriggerControl.xaml
    /// </summary>
    public partial class MSMQTriggerControl : System.Windows.Controls.UserControl, ITriggerContent, IPaneContent
    {
        #region Private Variables
        /// <summary>
        /// Set true only after the advanced pane opens as a modal child, and cleared in
        /// SettingsPane_Closed.
        /// </summary>
        private bool m_controlOpen;
        private MsMqTrigger m_trigger;
        /// <summary>
        /// Created once in the constructor and given a new trigger clone on each opening.
        /// </summary>
        private MSMQAdvTrigControl m_advControl;
        private ViewPane pane;
        private EditDialog editDlg;
        #endregion
        public MSMQTriggerControl()
        {
            InitializeComponent();
            #region Set up Advanced settings Pane
            ViewPane settingsPane = new ViewPane();
            settingsPane.Title = "Advanced Trigger Settings";
            settingsPane.Serialize = false;
            settingsPane.HorizontalAlignment = HorizontalAlignment.Center;
            settingsPane.VerticalAlignment = VerticalAlignment.Center;
            settingsPane.Width = 350;
            m_advControl = new MSMQAdvTrigControl();
            m_advControl.Host = settingsPane;
            // The handler is attached once, here, because the same pane is reused; attaching it on
            // each opening would run SettingsPane_Closed several times per close.
            m_advControl.Host.Closed += new RoutedEventHandler(SettingsPane_Closed);
            settingsPane.Content = m_advControl;
            #endregion
        }

        #region ITriggerContent Members

        public bool ReadOnly
        {
            // Read-only state is judged from the queue name box alone, the only input this control
            // enables or disables.
            get { return (!queueName.IsEnabled); }
            set { queueName.IsEnabled = !value;}
        }

        public void Load(SELLELIN.valreNo.EditModel.Trigger trigger)
        {
            m_trigger = trigger as MsMqTrigger;
            // Clearing the DataContext first makes the bindings refresh even when the same trigger
            // is loaded again, since setting an equal value raises no change.
            this.DataContext = null;
            this.DataContext = m_trigger;
        }

        /// <summary>
        /// Either returns true or throws ValidationException carrying the binding's first error
        /// text; it never returns false.
        /// </summary>
        public bool Valid(out string message)
        {
            BindingExpression queueNameBind = queueName.GetBindingExpression(TextBox.TextProperty);
            if (queueNameBind.HasError)
            {
                queueName.Focus();
                throw new ValidationException(queueNameBind.ValidationError.ErrorContent.ToString());
            }
            message = "Validation successful.";
            return true;
        }

        public void ApplyChanges()
        {
        }

        public ViewPane Host
        {
            get { return pane; }
            set
            {
                pane = value;
                if (pane != null)
                {
                    // Caches the dialog only when the pane's content is an EditDialog; a null pane
                    // leaves the earlier cached value in place.
                    editDlg = pane.Content as EditDialog;
                }
            }
        }

        #endregion


        #region Interface Control event handlers.

        /// <summary>
        /// Validate_Click :
        /// Event handler for the validate button.  Sends a validation command
        /// to the server.
        /// </summary>
        /// <param name="sender"> Standard event handler arguments </param>
        /// <param name="rea"> Standard event handler arguments </param>
        private void Validate_Click(object sender, RoutedEventArgs rea)
        {
            // Does nothing when the appliance is disconnected or no trigger has been loaded.
            if (AppContainer.CurAppliance.IsConnected && m_trigger != null)
            {
                if (editDlg != null)
                {
                    // The busy overlay started here is stopped in ValidateConnectionResult.
                    editDlg.busy.StartBlocking("Validating Connection...");
                }
                ValidateConnectionCommand comm = new ValidateConnectionCommand(m_trigger, m_trigger.Adapter);
                AppContainer.commClient.SendCommandAsync(comm, null, ValidateConnectionResult, this.Dispatcher);
            }
        }

        /// <summary>
        /// ValidateConnectionResult:
        /// Notifies a user of whether or not the connection information they
        /// entered worked.  This is just a MessageBox with a summary of what was
        /// displayed to the LogPane on the server.
        /// </summary>
        /// <param name="resp"> The string list response from the server. </param>
        /// <param name="contextObj"> Standard event handler args.  Unused. </param>
        private void ValidateConnectionResult(CommandResponse resp, object contextObj)
        {
            // The overlay is cleared before checking the status, so it ends whether validation
            // succeeded or failed.
            if (editDlg != null)
            {
                editDlg.busy.StopBlocking();
            }
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                // On success the response is taken as a StringListResponse, and its first string
                // is shown.
                AppContainer.ShowMessageBox((resp as StringListResponse).Strings[0], "Connection Status", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                AppContainer.ShowMessageBox("The connection is invalid!", "Connection Status", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            OpenAdvTrigSettings();
        }

        #endregion

        #region Methods
        private void OpenAdvTrigSettings()
        {
            if (!m_controlOpen)
            {
                // The advanced control works on a clone, so Cancel leaves m_trigger untouched.
                m_advControl.Settings = m_trigger.Clone() as MsMqTrigger;
                m_advControl.ReadOnly = ReadOnly;
                AppContainer.layout.AddPaneWithoutPositioning(m_advControl.Host);
                if (Host != null)
                {
                    //  Anchor trigger adapter pane.
                    Vector anchorOffset = VisualUtility.GetOffset(Host, Advanced);
                    m_advControl.Host.HorizontalAlignment = HorizontalAlignment.Left;
                    m_advControl.Host.VerticalAlignment = VerticalAlignment.Top;
                    m_advControl.Host.XOffset = Host.XOffset + anchorOffset.X;
                    m_advControl.Host.YOffset = Host.YOffset + anchorOffset.Y + Advanced.ActualHeight;

                    //  Make sure position is valid.
                    m_advControl.UpdateLayout();
                    if (!m_advControl.Host.IsOnScreen)
                    {
                        m_advControl.Host.XOffset = 0;
                        m_advControl.Host.YOffset = 0;
                        m_advControl.Host.HorizontalAlignment = HorizontalAlignment.Center;
                        m_advControl.Host.VerticalAlignment = VerticalAlignment.Center;
                    }
                    Host.OpenModalChild(m_advControl.Host);
                    m_controlOpen = true;
                }
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// SettingsPane_Closed :
        /// Event handler to update the adapter setting when the settings pane is closed.
        /// </summary>
        /// <param name="sender"> Standard event handler arguments</param>
        /// <param name="e"> Standard event handler arguments. </param>
        private void SettingsPane_Closed(object sender, RoutedEventArgs e)
        {
            // Reset first so the pane can be opened again whatever the outcome.
            m_controlOpen = false;
            // Only an explicit true copies the setting back; false or null leaves the trigger
            // unchanged.
            if (m_advControl.ChangesAccepted != null && (bool)m_advControl.ChangesAccepted)
            {
                m_trigger.ExeTimer = m_advControl.Settings.ExeTimer;
            }
        }
        #endregion
    }
}
