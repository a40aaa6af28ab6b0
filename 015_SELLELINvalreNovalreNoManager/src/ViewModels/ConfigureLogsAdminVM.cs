/*
 * Applies log settings that live in the parent view. The view model holds none of the values
 * itself and asks the view for the command to send and whether the system log level changed.
 * Applying confirms a log-level change and sends the view's command through the appliance edit
 * handler. If the level changed, it also tells the main window a reconnect is pending and blocks
 * it. The callback reports the outcome, and cancel makes the view restore its settings.
 */
using System;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;
using static SELLELIN.valreNo.EditModel.Config;

using SELLELIN.Tools;
using SELLELIN.Tools.ViewModels;
using SELLELIN.Tools.ValidationRules;
using SELLELIN.Tools.Services;

using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.valreNoManager.Views;


namespace SELLELIN.valreNo.valreNoManager.ViewModels
{
    internal class ConfigureLogsAdminVM : ViewModelBase
    {

        #region Private Fields

        private Appliance m_appliance;
        private Dispatcher m_dispatcher;

        /// <summary>
        /// The view that owns the log settings; it builds the command and restores its values on
        /// cancel.
        /// </summary>
        private ConfigureLogsAdminView m_parent;

        #endregion

        #region Constructors
        public ConfigureLogsAdminVM(Appliance app, Dispatcher disp, ConfigureLogsAdminView parent)
        {           
            DataEditBehavior editBehavior = new DataEditBehavior(this);
            NotifyBehavior = new NotifyBehavior(this);
            QueryBehavior = new QueryBehavior(this);

            EditBehavior = editBehavior;
            editBehavior.ExecuteApply += OnApplyChanges;
            editBehavior.OnCancelEdit = OnCancelEdit;
            editBehavior.OnEndEdit = OnEndEdit;

            //////////////////////////////

            m_appliance = app;
            // the dispatcher we've been given.
            m_dispatcher = disp;

            m_parent = parent;

            // RestoreSettings delegates to the view. No properties are registered as significant
            // here, so the model is marked dirty from the start instead.
            RestoreSettings();

            //Initialize the VM in the Dirty state.
            editBehavior.Dirty = true;
        }

        #endregion Constructors
        #region Public Properties
        #endregion Public Properties

        /// <summary>
        /// SystemLogLevelChanged is asked twice: once before sending to decide on confirmation, and
        /// again after sending to decide on the reconnect wait.
        /// </summary>
        private void OnApplyChanges(Object sender)
        {
            // Request a confirmation on the change to the system log level
            if (m_parent.SystemLogLevelChanged())
            {
                if (App.ShowMessageBox("Changing the system log level requires that the appliance software be restarted. Would you like to change the system log level and restart the service?",
                    "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    // We aborted so we set the IsInProgress value to false.
                    EditBehavior.IsInProgress = false;

                    // and exit the function.
                    return;
                }
            }

            // The command is taken from the view at apply time, so it reflects the values
            // currently shown.
            Command logCommand = m_parent.GetLogCommand();

            // The result is delivered to GeneralInfoEditCallback through the stored dispatcher,
            // with no context object.
            m_appliance.EditHandler.ExecuteCommand(logCommand, GeneralInfoEditCallback, m_dispatcher, null);

            // When only other log settings changed, the window is not blocked and no reconnect is
            // expected.
            if (m_parent.SystemLogLevelChanged())
            {
                App.MainWindow.ReconnectPending("Changing the system log level...", EditModel.EditCommands.EditLogSettingsCommand.ExecuteTime,
                    EditModel.EditCommands.EditLogSettingsCommand.ReconnectTime);
                App.MainWindow.StartBlocking("Changing the system log level on the appliance...");
            }
        }
        /// <summary>
        /// Success notifies and ends the edit through IEditableObject. Failure notifies and only
        /// clears IsInProgress, leaving the edit open with its values.
        /// </summary>
        private void GeneralInfoEditCallback(CommandResponse response, Command cmd, object contextObj)
        {
            // placeholders to view information.
            String notifyMessage;

            if (response.Status == CommandResponse.CommandStatus.Success)
            {
                notifyMessage = "Log file settings were successfully saved.";

                NotifyBehavior.OnNotify(true, "Notify",
                    notifyMessage);

                ((IEditableObject)EditBehavior).EndEdit();

            }
            else
            {
                notifyMessage = "Failed to save log file settings.";

                NotifyBehavior.OnNotify(false, "Error", notifyMessage);

                EditBehavior.IsInProgress = false;

            }
        }

        #region IEditableObject Methods

        private bool OnCancelEdit()
        {
            RestoreSettings();
            return true;
        }

        /// <summary>
        /// Nothing to copy back because the sent command already carried the view's settings.
        /// </summary>
        private bool OnEndEdit()
        {
            return true;
        }

        private void RestoreSettings()
        {
            // With no parent view, cancel has nothing to restore.
            if (m_parent != null)
                m_parent.RestoreSettings();
        }

        #endregion
    }
}
