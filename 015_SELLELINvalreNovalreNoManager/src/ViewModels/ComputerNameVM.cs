/*
 * Edits an appliance's computer and workgroup names, keeping local copies that are loaded from the
 * appliance info service at construction and on cancel, and written back when an edit ends.
 * Applying asks for confirmation and adds a stop command if the appliance is not suspended. It
 * then sends the rename as one composite command asynchronously and blocks the main window. On
 * success the callback ends the edit, asks the main services to reconnect to the same host, and
 * disconnects the current appliance. On failure it reports the status and leaves the edit open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using SELLELIN.Tools;
using SELLELIN.Tools.ViewModels;
using SELLELIN.Tools.ValidationRules;
using SELLELIN.Tools.Services;

using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;
using static SELLELIN.valreNo.EditModel.Config;

using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.valreNoManager.Services;
using SELLELIN.valreNo.valreNoManager.ManagerCommands;

namespace SELLELIN.valreNo.valreNoManager.ViewModels
{
    internal class ComputerNameVM : ViewModelBase
    {

        #region Private Fields

        /// <summary>
        /// Supplies the current names and mode, and the communication channel the rename command is
        /// sent through.
        /// </summary>
        private IApplianceInfoService m_appliance;

        // reconnection service
        private IMainServices m_reconnect;

        private Dispatcher m_dispatcher;

        #endregion

        #region Constructors
        /// <summary>
        /// Behaviors are wired first and the fields assigned next. RestoreSettings must follow the
        /// assignment of m_appliance because it reads the names from it. The final Dirty = false
        /// clears any dirty state that loading those values may have left.
        /// </summary>
        public ComputerNameVM(IApplianceInfoService app, IMainServices reconnectService, Dispatcher disp)
        {

            DataEditBehavior editBehavior = new DataEditBehavior(this);
            ValidationBehavior validationBehavior = new ValidationBehavior(this);
            NotifyBehavior = new NotifyBehavior(this);
            QueryBehavior = new QueryBehavior(this);

            EditBehavior = editBehavior;
            ValidationBehavior = validationBehavior;

            // Only these two properties are tracked by the edit behavior.
            editBehavior.RegisterSignificantProperty("ComputerName");
            editBehavior.RegisterSignificantProperty("WorkgroupName");

            // ComputerName is checked against the host-name rule, and a model-level validator is
            // registered as well.
            validationBehavior.RegisterValidation("ComputerName", ValidateComputerName);

            validationBehavior.RegisterValidation(OnValidate);
            // Apply runs OnApplyChanges, cancel reloads from the appliance, and end-edit copies
            // the local values into it.
            editBehavior.ExecuteApply += OnApplyChanges;
            editBehavior.OnCancelEdit = OnCancelEdit;
            editBehavior.OnEndEdit = OnEndEdit;

            //////////////////////////////

            m_appliance = app;

            // reconnection service
            m_reconnect = reconnectService;

            // the dispatcher we've been given.
            m_dispatcher = disp;

            RestoreSettings();

            //Initialize the VM in the non-Dirty state.
            editBehavior.Dirty = false;
        }

        #endregion Constructors

        #region Public Properties

        private string m_workgroupName;
        /// <summary>
        /// Raises a change notification only when the value actually differs, so assigning the same
        /// string twice notifies once.
        /// </summary>
        public string WorkgroupName
        {
            get { return m_workgroupName; }
            set
            {
                if (m_workgroupName != value)
                {
                    m_workgroupName = value;
                    OnPropertyChanged("WorkgroupName");
                }
            }
        }
 
        private string m_computerName;
        /// <summary>
        /// Same pattern as WorkgroupName: the backing field is updated and the change raised only
        /// on a real difference.
        /// </summary>
        public string ComputerName
        {
            get { return m_computerName; }
            set
            {
                if (m_computerName != value)
                {
                    m_computerName = value;
                    OnPropertyChanged("ComputerName");
                }
            }
        }

        #endregion Public Properties

        /// <summary>
        /// Each early return clears IsInProgress so the edit behavior is not left waiting for a
        /// command that was never sent.
        /// </summary>
        private void OnApplyChanges(Object sender)
        {
            // If there is no query service, the confirmation is skipped and the apply goes ahead;
            // it aborts only when the query returns false.
            if (QueryBehavior.QueryService != null &&
                QueryBehavior.QueryService.Query(QueryType.OK, "Requires Restart",
                "Changing the name of the appliance requires the appliance to restart. Are you sure you want to continue?") == false)
            {
                // We aborted so we set the IsInProgress value to false.
                EditBehavior.IsInProgress = false;

                // and exit the function.
                return;
            }

            CompositeCommand compCmd = new CompositeCommand();

            // The composite keeps its order. A running appliance gets SetMode(Suspended) followed
            // by the rename, while an already suspended one gets only the rename.
            if (m_appliance.Mode != EditModel.Config.Mode.Suspended)
            {
                if (App.ShowMessageBox("The appliance must be stopped to make changes to the appliance name. Do you want to stop the appliance?",
                   "Confirm Appliance Stop", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    // We aborted so we set the IsInProgress value to false.
                    EditBehavior.IsInProgress = false;

                    // and exit the function.
                    return;
                }
                compCmd.AddCommand(new SetModeCommand(EditModel.Config.Mode.Suspended));
            }

            compCmd.AddCommand(new ChangeApplianceNameCommand(ComputerName, WorkgroupName));


            // The response arrives through ChangeNameCallback on the dispatcher of the calling
            // thread, and the window is blocked right after the send.
            m_appliance.Comm.SendCommandAsync(compCmd, null, ChangeNameCallback, Dispatcher.CurrentDispatcher);

            // block the appliance manager from doing anything while we are going through the sequence.
            App.MainWindow.StartBlocking("Changing appliance name...");
        }


        /// <summary>
        /// The rename restarts the appliance: the main window waits for it and reconnects to the
        /// same host, and this session is closed.
        /// </summary>
        private void ReconnectCallback(object sender, EventArgs e)
        {
            // The reconnect goes to the host held by the info service and the port of the current
            // appliance, and it waits using the rename command's execute and reconnect times.
            m_reconnect.Reconnect(m_appliance.Host, App.CurAppliance.Port, "Changing appliance name...",
                ChangeApplianceNameCommand.ExecuteTime, ChangeApplianceNameCommand.ReconnectTime);
            App.CurAppliance.Disconnect();
        }

        /// <summary>
        /// The callback to use with sending the commands to the appliance.  Needed so validation
        /// can be handled correctly.
        /// </summary>
        /// <param name="resp">The CommandRespond that was sent back.</param>
        /// <param name="contextObj">Optional context object for the callback.</param>
        private void ChangeNameCallback(CommandResponse resp, Object contextObj)
        {
            // placeholders to view information.
            String commandError;

            // IsInProgress is cleared before the status is checked, so it is reset on both success
            // and failure.
            EditBehavior.IsInProgress = false;
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                // EndEdit runs OnEndEdit, which stores the new names in the appliance info before
                // the reconnect starts.
                EditBehavior.EndEdit();
                ReconnectCallback(this, EventArgs.Empty);
                return;
            }

            // BadMode is the only failure given a custom message.
            if (resp.Status == CommandResponse.CommandStatus.BadMode)
                commandError = "Appliance must be halted before network settings can be changed";
            else
                commandError = resp.Status.ToString();

            // On failure the edit is not ended, so the entered names remain unsaved and can be
            // corrected or cancelled.
            NotifyBehavior.OnNotify(false, "Edit Failed", commandError);
        }

        #region Validation Methods

        /// <summary>
        /// Always returns null, so there is never a model-level error.
        /// </summary>
        private static string OnValidate(ViewModelBase vmBase)
        {
            return null;
        }

        /// <summary>
        /// Returns the rule's error content when it is a string and null when the name is valid.
        /// Non-string error content also comes back as null.
        /// </summary>
        static string ValidateComputerName(ViewModelBase me)
        {
            ComputerNameVM localMe = me as ComputerNameVM;

            ValidationResult vr = HostNameValidation.Validate(localMe.ComputerName);

            if (vr.IsValid == false)
            {
                return vr.ErrorContent as string;
            }
            return null;
        }

        /// <summary>
        /// An empty or null workgroup is accepted, and any other value must pass the same host-name
        /// rule as the computer name.
        /// </summary>
        static string ValidateWorkgroup(ViewModelBase me)
        {
            ComputerNameVM localMe = me as ComputerNameVM;

            if (String.IsNullOrEmpty(localMe.WorkgroupName))
            {
                return null;
            }

            ValidationResult vr = HostNameValidation.Validate(localMe.WorkgroupName);

            if (vr.IsValid == false)
            {
                return vr.ErrorContent as string;
            }
            return null;
        }

        #endregion

        #region IEditableObject Methods

        /// <summary>
        /// Cancelling reloads both names from the appliance, discarding local edits.
        /// </summary>
        private bool OnCancelEdit()
        {
            RestoreSettings();
            return true;
        }

        /// <summary>
        /// Ending the edit always succeeds after copying the local values out.
        /// </summary>
        private bool OnEndEdit()
        {
            SaveSettings();
            return true;
        }


        
        /// <summary>
        /// Writes the names to the appliance info object only; sending them to the device is done
        /// by the rename command.
        /// </summary>
        private void SaveSettings()
        {
            m_appliance.ComputerName = this.ComputerName;
            m_appliance.WorkgroupName = this.WorkgroupName;
        }

        /// <summary>
        /// Assigns through the properties, so bound views are notified of the reloaded values.
        /// </summary>
        private void RestoreSettings()
        {
            ComputerName = m_appliance.ComputerName;
            WorkgroupName = m_appliance.WorkgroupName;
        }

        #endregion
    }
}
