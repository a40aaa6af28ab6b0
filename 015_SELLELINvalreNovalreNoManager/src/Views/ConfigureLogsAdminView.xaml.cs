/*
 * Code-behind for an admin view that edits system and audit log settings through two log-setting
 * panes, sysLogSet and audLogSet. Init hands both panes dialog openers, the appliance config, a
 * display service and the edit handler. InitAppliance creates a ConfigureLogsAdminVM, makes it the
 * data context and connects the panes' communication clients. RestoreSettings loads working copies
 * of both log settings into the panes. SystemLogLevelChanged later compares those fields with the
 * config, and GetLogCommand packs them into one composite command. The view model's editing state
 * enables or disables both panes and switches the button area.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.valreNoManager.Views
{
    /// <summary>
    /// Interaction logic for ConfigureLogsAdminView.xaml
    /// </summary>
    public partial class ConfigureLogsAdminView : UserControl
    {
        /// <summary>
        /// Working system log settings, null until RestoreSettings runs; SystemLogLevelChanged
        /// dereferences it, so RestoreSettings must run before it.
        /// </summary>
        EditModel.LogSettings m_curSysLog;
        /// <summary>
        /// Working audit log settings, also assigned only by RestoreSettings.
        /// </summary>
        EditModel.LogSettings m_curAudLog;

        public ConfigureLogsAdminView()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(UserControl_Loaded);
            DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(ConfigureLogsAdminView_DataContextChanged);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void Init()
        {
            // Both panes receive identical setup from the current appliance and the main window.
            sysLogSet.AssignOpenPaneOperation(App.MainWindow.OpenDialog, App.MainWindow.OpenNestedDialog);
            sysLogSet.SetConfig(App.CurAppliance.Config);
            sysLogSet.DisplayService = App.MainWindow;
            sysLogSet.SetEditHandler(App.CurAppliance.EditHandler);

            audLogSet.AssignOpenPaneOperation(App.MainWindow.OpenDialog, App.MainWindow.OpenNestedDialog);
            audLogSet.SetConfig(App.CurAppliance.Config);
            audLogSet.DisplayService = App.MainWindow;
            audLogSet.SetEditHandler(App.CurAppliance.EditHandler);
        }

        public void InitAppliance()
        {
            // Resets the buttons to read-only before a new view model replaces the data context.
            GotoReadOnlyMode();

            ViewModels.ConfigureLogsAdminVM vm = new ViewModels.ConfigureLogsAdminVM(App.CurAppliance, Dispatcher, this);
            vm.NotifyBehavior.Notify += Tools.Services.MessageBoxQueryService.NotifyService;
            vm.QueryBehavior.QueryService = Tools.Services.MessageBoxQueryService.GetService();
            // Assigning the data context raises DataContextChanged, which subscribes this view to
            // the new view model's edit events.
            DataContext = vm;

            sysLogSet.InitCommClient(App.CurAppliance.EditHandler, App.CurAppliance.Comm);
            audLogSet.InitCommClient(App.CurAppliance.EditHandler, App.CurAppliance.Comm);

            // EditingChanged fires only on later changes, so the panes' starting enabled state is
            // copied from IsEditing here.
            sysLogSet.IsEnabled = vm.EditBehavior.IsEditing;
            audLogSet.IsEnabled = vm.EditBehavior.IsEditing;
        }

        void ConfigureLogsAdminView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ViewModels.ConfigureLogsAdminVM nextVM = e.OldValue as ViewModels.ConfigureLogsAdminVM;
            if (nextVM != null)
            {
                nextVM.EditBehavior.EditingChanged -= EditingChanged;
                nextVM.EditBehavior.InProgressChanged -= InProgressChanged;
            }
            nextVM = e.NewValue as ViewModels.ConfigureLogsAdminVM;
            if (nextVM != null)
            {
                nextVM.EditBehavior.EditingChanged += EditingChanged;
                nextVM.EditBehavior.InProgressChanged += InProgressChanged;
            }
        }

        void EditingChanged(object obj, bool editing)
        {
            // Marks the sender's edit behavior dirty on every edit-state change, whether entering
            // or leaving edit mode, as long as the sender implements IEditBehavior.
            Tools.ViewModels.IEditBehavior edit = obj as Tools.ViewModels.IEditBehavior;
            if (edit != null)
            {
                edit.Dirty = true;
            }
            // The panes accept input only while editing.
            sysLogSet.IsEnabled = editing;
            audLogSet.IsEnabled = editing;
            if (editing)
            {
                GotoEditMode();
            }
            else
            {
                GotoReadOnlyMode();
            }
        }

        void InProgressChanged(object obj, bool inProgress)
        {
            if (inProgress)
            {
                App.MainWindow.StartBlocking("Saving log file settings...");
            }
            else
            {
                App.MainWindow.StopBlocking();
            }
        }

        void GotoEditMode()
        {
            (ButtonArea.FindResource("GotoEdit") as System.Windows.Media.Animation.Storyboard).Begin(this);

            Apply.Visibility = Visibility.Visible;
            Cancel.Visibility = Visibility.Visible;
        }

        private void GotoEdit_Completed(object sender, System.EventArgs e)
        {
            Apply.Visibility = Visibility.Visible;
            Cancel.Visibility = Visibility.Visible;
            Edit.Visibility = Visibility.Hidden;
        }

        void GotoReadOnlyMode()
        {
            (ButtonArea.FindResource("GotoReadOnly") as System.Windows.Media.Animation.Storyboard).Begin(this);

            Edit.Visibility = Visibility.Visible;
        }

        private void GotoReadOnly_Completed(object sender, System.EventArgs e)
        {
            Edit.Visibility = Visibility.Visible;
            Apply.Visibility = Visibility.Hidden;
            Cancel.Visibility = Visibility.Hidden;
        }

        public void RestoreSettings()
        {
            // Each pane gets a Clone() of the config's settings, and later edits are read back
            // from these fields rather than from the config.
            m_curSysLog = App.CurAppliance.Config.SystemLogSettings.Clone() as EditModel.LogSettings;
            sysLogSet.InitializeContents(m_curSysLog, EditModel.LogType.SYSTEM);

            m_curAudLog = App.CurAppliance.Config.AuditLogSettings.Clone() as EditModel.LogSettings;
            audLogSet.InitializeContents(m_curAudLog, EditModel.LogType.AUDIT);
        }

        public bool SystemLogLevelChanged()
        {
            // Compares only Level: a working copy whose Level differs from the config's system log
            // Level returns true even if nothing else changed, while changes to other fields alone
            // return false.
            if (m_curSysLog.Level != App.CurAppliance.Config.SystemLogSettings.Level)
                return true;
            return false;
        }
        
        public EditModel.Comm.Command GetLogCommand()
        {
            // Both commands carry the current ConfigVersion, and the audit settings are added
            // before the system settings.
            EditModel.EditCommands.CompositeEditCommand cec = new EditModel.EditCommands.CompositeEditCommand(App.CurAppliance.Config.ConfigVersion);
            cec.AddCommand(new EditModel.EditCommands.EditLogSettingsCommand(App.CurAppliance.Config.ConfigVersion, m_curAudLog));
            cec.AddCommand(new EditModel.EditCommands.EditLogSettingsCommand(App.CurAppliance.Config.ConfigVersion, m_curSysLog));
            return cec;
        }
    }
}
