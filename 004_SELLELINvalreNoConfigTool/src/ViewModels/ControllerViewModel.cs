/*
 * Wraps one controller device instance for a ControllerManager view and runs its delete flow.
 * Delete refuses while the device is referenced, asks for confirmation, builds a
 * UIDeleteDevInstCommand, warns about running dependent objects that would be stopped, and then
 * passes the command to the shared edit command handler with Device_DeleteCompleteCallback. The
 * view's busy overlay starts just before execution and stops at the top of the callback, so every
 * outcome leaves the view unblocked. On success with stopped objects, a restart pane lists them
 * beside the host window.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.UICommands;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;

namespace SELLELIN.valreNo.ConfigTool.ViewModels {
    /// <summary>
    /// Name is copied from the device once, at construction.
    /// </summary>
    public class ControllerViewModel : ConfigObject {
        public ControllerManager view;
        public DevInst Dev;
        private ICommand? _deleteCommand;

        public ControllerViewModel(DevInst dev, ControllerManager view) {
            this.Name = dev.Name;
            this.Dev = dev;
            this.view = view;
        }
        /// <summary>
        /// The command is created on first access and cached, so every binding gets the same
        /// instance; WPF re-queries its enabled state through CommandManager.RequerySuggested.
        /// </summary>
        public ICommand DeleteCommand {
            get {
                if ( _deleteCommand == null )
                    _deleteCommand = new CommandHandler(() => Delete(), () => CanDeleteExecute);
                return _deleteCommand;
            }
        }
        /// <summary>
        /// Always true, so the delete command is never disabled; the in-use refusal happens inside
        /// Delete instead.
        /// </summary>
        public bool CanDeleteExecute {
            get { return true; }
        }

        public void Delete() {
            List<string> usedBy = new List<string>();
            // DeviceInUse fills usedBy with the names that reference the device, and those names
            // become the body of the error message; an in-use device ends the flow before any
            // confirmation is shown.
            bool inUse = Dev.DeviceInUse( AppContainer.Config, usedBy );
            if (inUse) {
                string text = "The controller is used by the following...\n" + InterfaceControls.Util.CreateUsedByText( usedBy );

                AppContainer.ShowMessageBox("The controller is currently in use.\nYou must delete all references to the controller before you can delete it.\n" + text,
                                            "Error",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Error,
                                            MessageBoxResult.None);
                return;
            }
            // The default result is No, so pressing Enter does not delete.
            MessageBoxResult answer = AppContainer.ShowMessageBox( "Are you sure you want to delete the '" + Name + "' controller?",
                                                                   "Confirm Delete",
                                                                   MessageBoxButton.YesNo,
                                                                   MessageBoxImage.Question,
                                                                   MessageBoxResult.No);
            if ( answer == MessageBoxResult.Yes ) {
                // The command identifies the device by the current config version, the parent's
                // device path and the device's own name.
                var cmd = new UIDeleteDevInstCommand(AppContainer.Config.ConfigVersion, this.Dev.parent.DevicePath, this.Dev.Name);
                bool proceed = true;
                // When no running objects would have to be stopped, the second warning is skipped
                // and proceed stays true.
                var stopList = cmd.GetRunningStopEntries(AppContainer.Config);
                if (stopList.Any()) {
                    MessageBoxResult result = AppContainer.ShowMessageBox(
                    "The controller you are deleting has dependent objects.\n" +
                    "Do you wish to stop the following objects and delete the controller?\n" +
                    cmd.GetStopTriggersWarningList( AppContainer.Config ),
                    "Warning",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.No);
                    // Any answer but Yes, including closing the dialog, cancels without executing
                    // anything.
                    if (result != MessageBoxResult.Yes) {
                        proceed = false;
                    }
                }
                if (proceed) {
                    // Blocking starts only when the command is actually sent; the matching
                    // StopBlocking is the first step of the callback.
                    view.GetBusyControl().StartBlocking("Deleting controller");
                    AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd,
                                                                                        Device_DeleteCompleteCallback,
                                                                                        view.Dispatcher,
                                                                                        stopList);
                }
            }
        }

        private void Device_DeleteCompleteCallback(CommandResponse response, Command cmd, object? contextObj) {
            // Unblocking before the switch means every status, including those that fall to
            // default, releases the busy overlay.
            view.GetBusyControl().StopBlocking();
            switch (response.Status) {
                case CommandResponse.CommandStatus.Success: {
                    // Open the Restart Objects pane, which displays all objects that were stopped as a result of
                    // a command execution for the purpose of allowing command execution.
                    if (cmd is EditCommand editCommand && contextObj is List<StopEntry> objs && objs.Any()) {
                        var stagingPaneId = "Dependent Stopped Objects";
                        // The pane opens down and to the right of the host by its minimum size;
                        // for example, an XOffset of 100 and a MinWidth of 300 give an x position
                        // of 400.
                        var restartPane = AppContainer.layout.OpenRestartPane(stagingPaneId, view.Host.XOffset + view.Host.MinWidth, view.Host.YOffset + view.Host.MinHeight, view.Host.HorizontalAlignment, view.Host.VerticalAlignment);
                        if (restartPane.Content is RestartPaneContent content) {
                            content.FillRestartList(objs);
                        }
                    }
                    break;
                }
                case CommandResponse.CommandStatus.LockFailed: {
                    // A LockFailed status is read as a LockFailedResponse so that its details can
                    // be appended to the message.
                    LockFailedResponse lockFailedResponse = (LockFailedResponse)response;
                    AppContainer.ShowMessageBox("Failed to acquire locks!" + lockFailedResponse.GetDetails(),
                                                "Error",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Warning,
                                                MessageBoxResult.OK);
                    break;
                }
                default:
                    // Every status other than Success and LockFailed ends here with a generic
                    // failure message.
                    AppContainer.ShowMessageBox("Module configuration delete failed!",
                                                "Error",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Warning,
                                                MessageBoxResult.OK);
                    break;

            }
        }
    }
}
