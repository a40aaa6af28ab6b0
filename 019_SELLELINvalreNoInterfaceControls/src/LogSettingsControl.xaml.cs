/*
 * Edits one log's settings: the file size and count, how many message bytes are logged, and
 * optional FTP, SMTP and notification sub-settings that are switched on and off with check boxes.
 * InitializeContents binds the control to a settings object and sets its layout by log type. Only
 * the two transaction types get an enable check box as header, and the Settings getter uses that
 * header to decide whether to return null. Each sub-setting is held in a local copy that its check
 * box writes into or clears from the model, and it is edited in a nested pane. Those panes rely on
 * the comm client, handler, config, display service and open-pane delegate being supplied
 * beforehand.
 */
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.InterfaceControls.ViewModels;
using SELLELIN.Controls.ViewPaneLibrary;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace SELLELIN.valreNo.InterfaceControls
{
    public partial class LogSettingsControl : UserControl, INotifyPropertyChanged, IPaneContent
    {

        private SELLELIN.valreNo.EditModel.LogSettings m_logSettings; // Editing version of input
        private LogNotificationSettings m_notifySettings; // Editing version of input
        private LogNotifySettingsControl m_notifyControl;

        private SMTPSettings m_smtpSettings;                // Editing version of input
        private bool m_nullSMTP; // Null state of SMTP settings when dialog closed

        private FtpSettings m_ftpSettings; // Editing version of input
        private bool m_nullFTP; // Null state of FTP settings when dialog closed

        private ICommClient m_client;                 // The communication client (or stub)
        private EditCommandHandler m_handler;         // The command handler and editor
        private Config m_config;                      // The config for the communication system

        private OpenPane m_openOp;              // The delegate for opening panes

        private bool m_readonly = false; // The readonly state of all controls

        private ContentControl header;

        public event PropertyChangedEventHandler PropertyChanged;

        #region Title dependency property
        /// <summary>
        /// Identifies the Title dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(object), typeof(LogSettingsControl), new FrameworkPropertyMetadata(null, OnTitleChanged));

        /// <summary>
        /// Gets/sets the Title
        /// </summary>
        public string Title
        {
            // Title is registered with type object, so a value that is not a string reads back
            // here as null.
            get { return GetValue(TitleProperty) as string; }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Handles changes to the Title property.
        /// </summary>
        private static void OnTitleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as LogSettingsControl).UpdateTitle();
        }

        #endregion Title dependency property

        /// <summary>
        /// Byte count shown in the bytes-to-log box. It is kept apart from the model so it survives
        /// while log-all holds the model at Int32.MaxValue. It starts at -1 so the first assignment
        /// always differs and is stored.
        /// </summary>
        private int m_bytesToLog = -1;

        public LogSettingsControl()
        {
            InitializeComponent();

            // Box gets the title until InitializeContents swaps in the enable check box for
            // transaction logs.
            header = Box;

            // Setup notification configuration control
            ViewPane hostPane = new ViewPane();
            // The notification control lives in its own pane, reachable later through
            // m_notifyControl.Host and opened by OpenNotificationSettings.
            hostPane.Title = "Log Notification Settings";
            hostPane.HorizontalAlignment = HorizontalAlignment.Center;
            hostPane.VerticalAlignment = VerticalAlignment.Center;
            m_notifyControl = new LogNotifySettingsControl();
            m_notifyControl.Host = hostPane;
            hostPane.Content = m_notifyControl;
        }


        public void InitCommClient(EditCommandHandler handler, ICommClient client)
        {
            // The client and handler are passed to the FTP and SMTP view models that the settings
            // panes build.
            m_client = client;
            m_handler = handler;

            m_notifyControl.InitCommClient(handler, client);
        }

        #region DisplayService property
        // Use the display service to display panes
        private SELLELIN.Tools.Services.IDisplayContentService m_displayService = null;

        public SELLELIN.Tools.Services.IDisplayContentService DisplayService
        {
            get { return m_displayService; }
            set
            {
                // m_notifyControl is created in the constructor, so the service is passed on to it
                // whenever this is set after construction.
                m_displayService = value;
                if (m_notifyControl != null)
                {
                    m_notifyControl.DisplayService = value;
                }
            }
        }
        #endregion

        public void AssignOpenPaneOperation(OpenPane op)
        {
            // One delegate serves both this control's notification pane and the panes opened by
            // the notification control.
            m_openOp = op;
            m_notifyControl.AssignOpenPaneOperation(op);
        }

        public void AssignOpenPaneOperation(OpenPane logPaneOp, OpenPane smtpPaneOp)
        {
            // logPaneOp opens this control's notification pane, while smtpPaneOp goes only to the
            // notification control.
            m_openOp = logPaneOp;
            m_notifyControl.AssignOpenPaneOperation(smtpPaneOp);
        }

        public void SetConfig(Config config)
        {
            // The config is also used when building the FTP and SMTP view models.
            m_config = config;

            m_notifyControl.Config = config;
        }

        public void SetEditHandler(IEditHandler editHandler)
        {
            // The edit handler goes only to the notification control; this control does not keep
            // it.
            m_notifyControl.editHandler = editHandler;
        }

        // For EcpSettings and TgSettings, the log can be enabled or disabled.
        // For other log pieces, the log can't be disabled. Determines types that
        // can log only messages of a certain level.
        public void InitializeContents(SELLELIN.valreNo.EditModel.LogSettings settings, LogType type)
        {
            // Stored first, because the BytesToLog setter and the check box handlers below write
            // into m_logSettings.
            m_logSettings = settings;

            if (type == LogType.TX_ENDPOINT)
            {
                // Endpoint and trigger logs get the enable check box as the group header;
                // UpdateTitle then writes the title into its content.
                CheckBox enableLog = FindResource("enableLog") as CheckBox;
                Box.Header = enableLog;
                header = enableLog;

                // With no settings, a default is generated so the fields have something to bind
                // to. The box stays unticked, so Settings returns null unless the user turns the
                // log on.
                if (settings == null)
                {
                    settings = GenerateDefEpTransLog();
                    m_logSettings = settings;
                    enableLog.IsChecked = false;
                }
                else
                {
                    enableLog.IsChecked = true;
                }

                // A one-way binding enables or disables the whole canvas with the check box, which
                // also makes IsInvalidFields skip validation while the log is off.
                Binding enableBind = new Binding("IsChecked");
                enableBind.Source = enableLog;
                enableBind.Mode = BindingMode.OneWay;

                MainCanvas.SetBinding(UIElement.IsEnabledProperty, enableBind);

                MsgBytes.Visibility = Visibility.Visible;

                // Int32.MaxValue means log all bytes. Log-all is ticked before 64 is assigned, so
                // the setter leaves the model at MaxValue. For a default log the box shows 64, and
                // unticking log-all later writes 64 into the model.
                if (settings.BytesToLog >= Int32.MaxValue)
                {
                    logAll.IsChecked = true;
                    BytesToLog = 64;
                }
                else
                {
                    // Set before unticking: LogAll_Unchecked writes the local count into the new
                    // settings, so it must already be their count.
                    BytesToLog = settings.BytesToLog;
                    logAll.IsChecked = false;
                }
            }
            else if (type == LogType.TX_TRIGGER)
            {
                CheckBox enableLog = FindResource("enableLog") as CheckBox;
                Box.Header = enableLog;
                header = enableLog;

                if (settings == null)
                {
                    settings = GenerateDefTgTransLog();
                    m_logSettings = settings;
                    enableLog.IsChecked = false;
                }
                else
                {
                    enableLog.IsChecked = true;
                }

                Binding enableBind = new Binding("IsChecked");
                enableBind.Source = enableLog;
                enableBind.Mode = BindingMode.OneWay;

                MainCanvas.SetBinding(UIElement.IsEnabledProperty, enableBind);

                MsgBytes.Visibility = Visibility.Visible;

                if (settings.BytesToLog >= Int32.MaxValue)
                {
                    logAll.IsChecked = true;
                    BytesToLog = 64;
                }
                else
                {
                    BytesToLog = settings.BytesToLog;
                    logAll.IsChecked = false;
                }
            }
            else 
            {
                // Removes the enable binding a previous transaction-log initialization may have
                // left, so a reused control is not stuck disabled.
                BindingOperations.ClearBinding(MainCanvas, UIElement.IsEnabledProperty);
                MainCanvas.IsEnabled = true;

                if (type == LogType.SYSTEM)
                {
                    // Show extra features for the LocalLog - log level and enable notification button

                    levelLabel.Visibility = Visibility.Visible;
                    logLevel.Visibility = Visibility.Visible;
                    notifyEnabled.Visibility = Visibility.Visible;
                    logNotifySettings.Visibility = Visibility.Visible;

                }

                // Returning the header to Box makes Settings always return the settings.
                // UpdateTitle then replaces any check box still sitting in Box.Header with the
                // title.
                header = Box;

                // File size and count are shown as read-only text here. Hidden, unlike Collapsed,
                // keeps the text boxes' layout space.
                fileSize.Visibility = Visibility.Hidden;
                fileSizeBlock.Visibility = Visibility.Visible;
                numFiles.Visibility = Visibility.Hidden;
                numFilesBlock.Visibility = Visibility.Visible;
                numFileLabel.Content = "Number of log files:";

            }

            // Set notifications/SMTP/FTP parameters
            if(m_logSettings.SmtpSettings != null)
            {
                // The copy is assigned before the box is ticked, so the Checked handler finds it
                // non-null and stores it instead of opening the SMTP pane.
                m_smtpSettings = m_logSettings.SmtpSettings;
                enableSMTP.IsChecked = true;
            }
            else
            {
                m_smtpSettings = null;
                enableSMTP.IsChecked = false;
            }

            if(m_logSettings.FTPSettings != null)
            {
                m_ftpSettings = m_logSettings.FTPSettings;
                enableFTP.IsChecked = true;
            }
            else
            {
                m_ftpSettings = null;
                enableFTP.IsChecked = false;
            }

            // An existing notification object is kept as the local copy and reused as the
            // notification pane's data context.
            if (m_logSettings.NotificationSettings != null)
            {
                m_notifySettings = m_logSettings.NotificationSettings;
                notifyEnabled.IsChecked = true;
            }
            else
            {
                m_notifySettings = null;
                notifyEnabled.IsChecked = false;
            }

            UpdateTitle();

            // Clearing first forces every binding to refresh, even when the same settings object
            // is passed in again.
            DataContext = null;
            DataContext = settings;
        }

        // Updates the title to match the current parameter
        private void UpdateTitle()
        {
            // The header is either a headered control, which takes the title as Header, or the
            // enable check box, which takes it as content.
            if (logControl.header != null)
            {
                if (logControl.header is HeaderedContentControl)
                    (logControl.header as HeaderedContentControl).Header = Title;
                else
                    logControl.header.Content = Title;
            }
        }

        // Creates default log stuff
        public SELLELIN.valreNo.EditModel.LogSettings GenerateDefEpTransLog()
        {
            // BytesToLog is set to Int32.MaxValue, the log-all value, so a new default shows
            // log-all ticked.
            return new SELLELIN.valreNo.EditModel.LogSettings(LogType.TX_ENDPOINT)
            {
                BytesToLog = Int32.MaxValue,
                FileSize = 1,
                Level = LogSettings.Levels.INFO,
                NumFiles = 5,
                Pattern = "%date %message%newline"
            };
        }

        public SELLELIN.valreNo.EditModel.LogSettings GenerateDefTgTransLog()
        {
            return new SELLELIN.valreNo.EditModel.LogSettings(LogType.TX_TRIGGER)
            {
                BytesToLog = Int32.MaxValue,
                FileSize = 1,
                Level = LogSettings.Levels.INFO,
                NumFiles = 5,
                Pattern = "%date %message%newline"
            };
        }


        public SELLELIN.valreNo.EditModel.LogSettings Settings
        {
            get
            {
                // The enableLog resource is used as the header only for Ecp and Tg, whose log the
                // user can turn off. Other types can't be disabled, so their settings are always
                // returned.
                CheckBox enableLog = FindResource("enableLog") as CheckBox;

                // Relies on FindResource returning the same check box instance that
                // InitializeContents installed as the header.
                if (header != enableLog)
                    return m_logSettings;

                if (enableLog != null)
                {
                    if (enableLog.IsChecked != true)
                        return null;
                    else
                        return m_logSettings;
                }

                return null;
            }
        }

        public int BytesToLog
        {
            get { return m_bytesToLog; }
            set
            {
                // Equal values are ignored, so no change notification is raised and nothing is
                // written to the model.
                if (value != m_bytesToLog)
                {
                    m_bytesToLog = value;

                    // While log-all is ticked the model must keep Int32.MaxValue, so only the
                    // local count changes. A null IsChecked counts as unticked.
                    if (!logAll.IsChecked.HasValue || !(bool)logAll.IsChecked)
                        m_logSettings.BytesToLog = value;

                    if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("BytesToLog"));
                }

            }
        }

        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                if (m_readonly != value)
                {
                    m_readonly = value;
                    // Disabling Box disables everything inside it, including a check box header.
                    Box.IsEnabled = !m_readonly;
                }
            }
        }


        public bool IsInvalidFields(out string msg)
        {
            // Check main fields - make sure groupbox is enabled first
            if (this.MainCanvas.IsEnabled)
            {
                // Checks the bound boxes in order and stops at the first error, focusing that box
                // and returning its message.
                if (this.numFiles.GetBindingExpression(TextBox.TextProperty).HasError)
                {
                    msg = "Number of log files must be an integer from 2 to 20.";
                    this.numFiles.Focus();
                    return true;
                }

                if (this.fileSize.GetBindingExpression(TextBox.TextProperty).HasError)
                {
                    msg = "Log file size must be an integer from 1 to 10.";
                    this.fileSize.Focus();
                    return true;
                }

                BindingExpression bytesToLogBindingExpr = this.bytesToLog.GetBindingExpression(TextBox.TextProperty);

                if (bytesToLogBindingExpr.HasError)
                {
                    msg = bytesToLogBindingExpr.ValidationError.ErrorContent.ToString();
                    this.bytesToLog.Focus();
                    return true;
                }

                if (!this.logAll.IsChecked.HasValue || !this.logAll.IsChecked.Value)
                {
                    if (this.bytesToLog.GetBindingExpression(TextBox.TextProperty).HasError)
                    {
                        msg = "Invalid value in bytes to log field.";
                        this.logAll.Focus();
                        return true;
                    }
                }
            }

            // Also reached when the canvas is disabled, so a transaction log that is turned off
            // always passes.
            msg = "Validation successful.";
            return false;
        }

        private void FtpSettings_Click(object sender, RoutedEventArgs e)
        {
            OpenFTPSettings();
        }

        private void OpenFTPSettings()
        {
            // With no copy yet, an empty one is created for the pane. The flag marks it to be
            // discarded on close unless an edit arrives.
            if (m_ftpSettings == null)
            {
                m_nullFTP = true;
                m_ftpSettings = new FtpSettings();
            }
            else
            {
                m_nullFTP = false;
            }

            // Built from the local copy, so an edit updates m_ftpSettings; the model sees it once
            // enableFTP is ticked.
            FTPSettingsVM ftpVM = new FTPSettingsVM(m_config, m_ftpSettings, m_client, m_handler, this.Dispatcher);

            // Fully edit copy and replace self when done
            ftpVM.EditBehavior.BeginEdit();
            ftpVM.EditBehavior.ObjectEdited += FTPSettings_Edited;

            DisplayArgs args = new DisplayArgs();

            // Places the pane at the button's lower-left corner, converted to main-window
            // coordinates.
            Point screenLoc = ftpSettings.TranslatePoint(new Point(0, ftpSettings.ActualHeight), Application.Current.MainWindow);
            args.HorizontalAlignment = HorizontalAlignment.Left;
            args.VerticalAlignment = VerticalAlignment.Top;
            args.AutoPosition = false;
            args.X = screenLoc.X;
            args.Y = screenLoc.Y;
            

            // The button stays disabled until FTPPane_Closed, so only one FTP pane can be opened
            // from it at a time.
            ftpSettings.IsEnabled = false;
            ViewPane settingsPane = DisplayService.DisplayContent(ftpVM, FTPPane_Closed, args) as ViewPane;

            // Without a host pane the settings pane is shown only by the display service and is
            // not attached as a modal child.
            if(settingsPane != null && m_host != null)
            {
                m_host.OpenModalChild(settingsPane);
            }

        }

        private void FTPSettings_Edited(object obj)
        {
            // Clearing the flag keeps the new copy on close. Ticking the box lets
            // EnableFTP_Checked store the copy in the model.
            m_nullFTP = false;
            enableFTP.IsChecked = true;
        }

        private void FTPPane_Closed(ViewModelBase vm, object container)
        {
            // A pane closed with no edit leaves m_ftpSettings null again, so a later tick reopens
            // the editor.
            ftpSettings.IsEnabled = true;
            if (m_nullFTP)
                m_ftpSettings = null;
        }

        private void EnableFTP_Checked(object sender, RoutedEventArgs e)
        {
            // The box can be ticked only once settings exist. Otherwise it is unticked again and
            // the editor opens, and FTPSettings_Edited ticks it after a successful edit.
            if (m_ftpSettings != null)
            {
                m_logSettings.FTPSettings = m_ftpSettings;
            }
            else
            {
                enableFTP.IsChecked = false;
                OpenFTPSettings();
            }
        }

        private void EnableFTP_Unchecked(object sender, RoutedEventArgs e)
        {
            // Only the model is cleared; m_ftpSettings is kept, so ticking the box again restores
            // the same settings.
            m_logSettings.FTPSettings = null;
        }

        private void SmtpSettings_Click(object sender, RoutedEventArgs e)
        {
            OpenSMTPSettings();
        }

        private void OpenSMTPSettings()
        {
            // Same scheme as FTP: an empty copy is created and flagged for discarding unless
            // SMTPSettings_Edited clears the flag.
            if (m_smtpSettings == null)
            {
                m_nullSMTP = true;
                m_smtpSettings = new SMTPSettings();
            }
            else
            {
                m_nullSMTP = false;
            }

            SMTPSettingsVM smtpVM = new SMTPSettingsVM(m_config, m_smtpSettings, m_client, m_handler, this.Dispatcher);
            // Fully edit copy and replace self when done
            smtpVM.EditBehavior.BeginEdit();
            smtpVM.EditBehavior.ObjectEdited += SMTPSettings_Edited;

            DisplayArgs args = new DisplayArgs();

            Point screenLoc = smtpSettings.TranslatePoint(new Point(0, smtpSettings.ActualHeight), Application.Current.MainWindow);
            args.HorizontalAlignment = HorizontalAlignment.Left;
            args.VerticalAlignment = VerticalAlignment.Top;
            args.AutoPosition = false;
            args.X = screenLoc.X;
            args.Y = screenLoc.Y;


            // The SMTP button stays disabled until SMTPPane_Closed runs.
            smtpSettings.IsEnabled = false;
            ViewPane settingsPane = DisplayService.DisplayContent(smtpVM, SMTPPane_Closed, args) as ViewPane;

            if (settingsPane != null && m_host != null)
            {
                m_host.OpenModalChild(settingsPane);
            }
        }

        private void SMTPSettings_Edited(object obj)
        {
            // Clearing the flag before ticking keeps the copy, and the tick lets
            // EnableSMTP_Checked store it in the model.
            m_nullSMTP = false;
            enableSMTP.IsChecked = true;
        }

        private void SMTPPane_Closed(ViewModelBase vm, object container)
        {
            // An unedited new copy is dropped, so enableSMTP stays unticked and the model keeps no
            // SMTP settings.
            smtpSettings.IsEnabled = true;
            if (m_nullSMTP)
                m_smtpSettings = null;
        }

        private void EnableSMTP_Checked(object sender, RoutedEventArgs e)
        {
            // As with FTP, a tick without settings is undone and the editor opens instead.
            if (m_smtpSettings != null)
            {
                m_logSettings.SmtpSettings = m_smtpSettings;
            }
            else
            {
                enableSMTP.IsChecked = false;
                OpenSMTPSettings();
            }
        }

        private void EnableSMTP_Unchecked(object sender, RoutedEventArgs e)
        {
            // The local copy survives unticking, so re-ticking restores it.
            m_logSettings.SmtpSettings = null;
        }

        private void LogNotifySettings_Click(object sender, RoutedEventArgs e)
        {
            OpenNotificationSettings();
        }

        private void OpenNotificationSettings()
        {
            // The close handler is attached on every opening of the pane.
            m_notifyControl.Host.Closed += LogNotifyPane_Closed;

            if (m_notifySettings != null)
            {
                m_notifyControl.DataContext = m_notifySettings;
            }
            else
            {
                // Without existing settings a fresh object is edited; it reaches the model only if
                // LogNotifyPane_Closed sees the changes accepted.
                LogNotificationSettings settings = new LogNotificationSettings();
                settings.SMTPSettings = null;
                m_notifyControl.DataContext = settings;
            }

            // m_openOp is called unconditionally, so AssignOpenPaneOperation must have been called
            // before the notification pane can open.
            m_openOp(m_notifyControl.Host, false);

            // With a host, the pane is placed as a modal child just below the notification
            // settings button.
            if (m_host != null)
            {
                OpenModalChild(m_notifyControl.Host, m_host, logNotifySettings);
            }
        }

        private void LogNotifyPane_Closed(object sender, RoutedEventArgs e)
        {
            // A pane closed without accepted changes leaves the model and check box as they were,
            // so a pane opened from NotifyEnabled_Checked leaves the box unticked.
            if (m_notifyControl.ChangesAccepted.HasValue && (bool)m_notifyControl.ChangesAccepted)
            {
                m_notifySettings = m_notifyControl.DataContext as LogNotificationSettings;
                m_logSettings.NotificationSettings = m_notifySettings;

                notifyEnabled.IsChecked = true;
            }
        }

        private void NotifyEnabled_Checked(object sender, RoutedEventArgs e)
        {
            // Ticking without notification settings is undone and opens the pane;
            // LogNotifyPane_Closed ticks the box after acceptance.
            if (m_notifySettings != null)
            {
                m_logSettings.NotificationSettings = m_notifySettings;
            }
            else
            {
                notifyEnabled.IsChecked = false;
                OpenNotificationSettings();
            }
        }

        private void NotifyEnabled_Unchecked(object sender, RoutedEventArgs e)
        {
            m_logSettings.NotificationSettings = null;
        }

        private void LogAll_Checked(object sender, RoutedEventArgs e)
        {
            // Int32.MaxValue is the log-all value that InitializeContents recognizes when it
            // reloads settings.
            m_logSettings.BytesToLog = Int32.MaxValue;
        }

        private void LogAll_Unchecked(object sender, RoutedEventArgs e)
        {
            // Restores the count the user last entered, which the BytesToLog setter kept locally
            // while log-all was ticked.
            m_logSettings.BytesToLog = m_bytesToLog;
        }

        private void OpenModalChild(ViewPane childPane, ViewPane parentPane, FrameworkElement hostControl)
        {
            // Find offset
            Vector offset = VisualUtility.GetOffset(parentPane, hostControl);

            // Places the child at the control's left edge just below it. Example: parent offset
            // (100, 50), control offset (20, 40) and height 25 give a child at (120, 115).
            childPane.HorizontalAlignment = HorizontalAlignment.Left;
            childPane.VerticalAlignment = VerticalAlignment.Top;
            childPane.XOffset = parentPane.XOffset + offset.X;
            childPane.YOffset = parentPane.YOffset + offset.Y + hostControl.ActualHeight;

            // To force position determination
            childPane.UpdateLayout();

            // Check if we need to position manually
            if (!childPane.IsOnScreen)
            {
                // UpdateLayout has just run, so IsOnScreen reflects the new position. An
                // off-screen pane falls back to being centered with zero offsets.
                childPane.XOffset = 0;
                childPane.YOffset = 0;
                childPane.HorizontalAlignment = HorizontalAlignment.Center;
                childPane.VerticalAlignment = VerticalAlignment.Center;
            }

            parentPane.OpenModalChild(childPane);
        }

        private ViewPane m_host;
        public ViewPane Host
        {
            // Parent pane for the FTP, SMTP and notification panes. When it is null they are
            // displayed but not attached as modal children.
            get { return m_host; }
            set { m_host = value; }
        }

        private void LogControl_Loaded(object sender, RoutedEventArgs e)
        {
            // When the control loads, focus starts on the FTP enable check box.
            enableFTP.Focus();
        }
    }
}
