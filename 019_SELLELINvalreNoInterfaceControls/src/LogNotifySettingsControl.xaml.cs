using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.valreNo.EditModel;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;
using SELLELIN.Tools.ViewModels;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.InterfaceControls.ViewModels;

namespace SELLELIN.valreNo.InterfaceControls
{
	/// <summary>
	/// Interaction logic for LogNotifySettingsControl.xaml
	/// </summary>
	public partial class LogNotifySettingsControl : UserControl, IPaneContent
	{
        /// <summary>
        /// The result of the dialog for SMTP settings.
        /// </summary>
        private bool? m_result = null;

        private OpenPane m_openOp = null;

        private bool m_nullSMTP = false;

        /// <summary>
        /// Communications client used to communicate with Switcher.
        /// </summary>
        private ICommClient m_client = null;

        /// <summary>
        /// Edit command handler that interfaces with Switcher.
        /// </summary>
        private EditCommandHandler m_handler = null;

		public LogNotifySettingsControl()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// Initialize the communciations client.
        /// </summary>
        /// <param name="client">Instance of ICommClient interface.</param>
        public void InitCommClient(EditCommandHandler handler, ICommClient client)
        {
            m_client = client;
            m_handler = handler;
        }

        public void AssignOpenPaneOperation(OpenPane op)
        {
            m_openOp = op;
        }

        /// <summary>
        /// Accessor for configuration.
        /// </summary>
        public Config Config { get; set; }

        /// <summary>
        /// The EditHandler object.
        /// </summary>
        public IEditHandler editHandler { get; set; }

        /// <summary>
        /// The DisplayService to display ViewModels.
        /// </summary>
        public IDisplayContentService DisplayService { get; set; }

        /// <summary>
        /// Gets the view model for the object being edited.
        /// </summary>
        public LogNotificationSettings NotificationSettings
        {
            get
            {
                return DataContext as LogNotificationSettings;
            }
        }

        /// <summary>
        /// Gets the result of the dialog.
        /// </summary>
        public bool? ChangesAccepted
        {
            get
            {
                return m_result;
            }
        }

        /// <summary>
        /// Handles the Click event of the SMTP settings button.
        /// </summary>
        private void smtpSettings_Click(object sender, RoutedEventArgs e)
        {
            // Assumes DataContext is a LogNotificationSettings; any other value makes this null.
            LogNotificationSettings nSettings = NotificationSettings;

            // The editor needs an object to bind to, so a blank one is created; m_nullSMTP records
            // that it was created here so it can be removed if never edited.
            if (nSettings.SMTPSettings == null)
            {
                m_nullSMTP = true;
                nSettings.SMTPSettings = new SMTPSettings();
            }
            else
            {
                m_nullSMTP = false;
            }
            SMTPSettingsVM vm = new SMTPSettingsVM(Config, nSettings.SMTPSettings, m_client, m_handler, this.Dispatcher);
            vm.EditBehavior.BeginEdit();

            // Subscribe after BeginEdit; only an ObjectEdited raised during this edit clears
            // m_nullSMTP and keeps the new settings.
            vm.EditBehavior.ObjectEdited += SMTPSettings_Edited;
            // Disabled while the editor is open so a second click cannot open another editor over
            // the same settings.
            smtpSettings.IsEnabled = false;
            this.DisplayService.DisplayContent(vm, SMTPPane_Closed);
        }

        /// <summary>
        /// Handles the edited event for the SMTP view model.
        /// </summary>
        private void SMTPSettings_Edited(object obj)
        {
            m_nullSMTP = false;
        }

        /// <summary>
        /// Handles the closed event for the SMTP settings control.
        /// </summary>
        private void SMTPPane_Closed(ViewModelBase vm, object container)
        {
            smtpSettings.IsEnabled = true;
            // The editor closed without an edit, so the blank settings created on open are dropped
            // and OK still reports that SMTP settings are missing.
            if (m_nullSMTP)
            {
                NotificationSettings.SMTPSettings = null;
            }
        }

        #region IPaneContent Members

        public ViewPane Host { get; set; }

        #endregion

        /// <summary>
        /// Handles the Click event of the OK button.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            LogNotificationSettings logNotifySettings = this.DataContext as LogNotificationSettings;
            // Checked first so a missing SMTP configuration is reported before any field errors.
            if (logNotifySettings.SMTPSettings == null)
            {
                Util.ShowMessageBox("SMTP settings not specified.");
                return;
            }
            // ValidatesOnExceptions marks the binding as failed when the setter throws, so invalid
            // text stays in the box while the bound value keeps its last valid setting.
            if (period.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                period.Focus();
                Util.ShowMessageBox("Minimum period field contains an invalid value.");
                return;
            }
            if (maximum.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                maximum.Focus();
                Util.ShowMessageBox("Maximum messages field contains an invalid value.");
                return;
            }

            // Set before Close so whoever handles the host closing reads true from
            // ChangesAccepted; it stays null if the host is closed without either button.
            m_result = true;
            if (Host != null)
            {
                Host.Close();
            }
        }

        /// <summary>
        /// Handles the Click event of the Cancel button.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            m_result = false;
            if (Host != null)
            {
                Host.Close();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            smtpSettings.Focus();
        }

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // show the associated help document for this window
            Help.ShowContextHelp(Application.Current.MainWindow, ContextIDs.Log_Configuration);
            // Opening help also writes an activity log entry through the edit handler, so Config
            // and editHandler must be set before help is used.
            string res = "Help Page: Log Configuration, accessed from Log Notify Settings Control";
            LogMessageEditCommand cmdLog = new LogMessageEditCommand(Config.ConfigVersion, LogType.AUDIT, res);
            editHandler.ExecuteCommand(cmdLog, null, this.Dispatcher, null);
        }
	}
}
