/*
 * Lets a user edit an appliance's computer name and workgroup name, checks both, and sends the
 * change to the appliance as a command. The constructor sets up validation and reads the current
 * names from the appliance, either at once or when its load finishes. It also builds a save
 * operation from CreateCommand and HandleResponse. Save starts that operation only when validation
 * passes. A successful reply copies the edited names onto the appliance and clears the dirty flag,
 * while Revert reads them back from the appliance.
 */
using System;
using MvvmPearls;
using SELLELIN.Tools;
using SELLELIN.Tools.ValidationRules;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.valreNo.CommBase;
using MvvmPearls.ViewModels;
using MvvmPearls.Metadata;
using MvvmPearls.Threading;
using System.ComponentModel;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
    public class ComputerNameViewModel : ViewModelBase
    {
        #region Properties

        #region WorkgroupName  [get, set, NotifyChange ]
        private string m_workgroupName;
        /// <summary>
        /// Built once per type and reused for every change notification of this property.
        /// </summary>
        private static PropertyChangedEventArgs _workgroupNameArgs = ObservableHelper.CreateArgs<ComputerNameViewModel>(x => x.WorkgroupName);
        public string WorkgroupName
        {
            get
            {
                return m_workgroupName;
            }
            set
            {
                // Only a differing value is stored and announced; assigning the same string raises
                // nothing.
                if (m_workgroupName != value)
                {
                    m_workgroupName = value;
                    RaisePropertyChanged(_workgroupNameArgs);
                }
            }
        }
        #endregion

        #region WorkgroupSupported  [get, NotifyChange ]
        private bool m_workgroupSupported;
        private static PropertyChangedEventArgs _workgroupSupportedArgs = ObservableHelper.CreateArgs<ComputerNameViewModel>(x => x.WorkgroupSupported);

        /// <summary>
        /// Fixed in the constructor from the appliance's platform type; the private setter keeps it
        /// read-only to the view.
        /// </summary>
        public bool WorkgroupSupported
        {
            get
            {
                return m_workgroupSupported;
            }
            private set
            {
                if (m_workgroupSupported != value)
                {
                    m_workgroupSupported = value;
                    RaisePropertyChanged(_workgroupSupportedArgs);
                }
            }
        }
        #endregion
        #region ComputerName  [get, set, NotifyChange ]
        private string m_computerName;
        private static PropertyChangedEventArgs _computerNameArgs = ObservableHelper.CreateArgs<ComputerNameViewModel>(x => x.ComputerName);
        public string ComputerName
        {
            get
            {
                return m_computerName;
            }
            set
            {
                if (m_computerName != value)
                {
                    m_computerName = value;
                    RaisePropertyChanged(_computerNameArgs);
                }
            }
        }
        #endregion

        /// <summary>
        /// Source of the names shown and target of every save; set to null on dispose.
        /// </summary>
        private IAppliance m_appliance;

        #endregion

        #region C O N S T R U C T O R

        public ComputerNameViewModel(IAppliance appliance)
            : base()
        {
            RegisterSignificantProperty("ComputerName");
            RegisterSignificantProperty("WorkgroupName");

            // Each rule pairs a property with a validator that returns an error string or null;
            // Save consults the result through ValidationBehavior.IsValid.
            var behavior = new MvvmPearls.ViewModels.Behaviors.OnChangeValidationBehavior<ComputerNameViewModel>(this);
            behavior.AddRule(owner => owner.ComputerName, ValidateComputerName);
            behavior.AddRule(owner => owner.WorkgroupName, ValidateWorkgroup);

            ValidationBehavior = behavior;

            m_appliance = appliance;

            // Only the exact string "Linux" turns workgroup support off; any other platform
            // string, including an unknown one, counts as supported.
            if (m_appliance.Description.DeviceInfo.PlatformType == "Linux")
            {
                WorkgroupSupported = false;
            }
            else
            {
                WorkgroupSupported = true;
            }

            // The workgroup is only populated once the appliance has finished loading
            m_appliance.Load.Finished += Appliance_Loaded;

            // The subscription above comes first, so a load that finishes later still fills the
            // fields; if loading is already done, the names are read here.
            if (m_appliance.IsLoaded)
                RestoreSettings();

            // Dirty tracking is switched on only after the initial names are in place.
            UseDirty = true;
            // CreateCommand builds the request from the current fields, and HandleResponse turns
            // the reply into a StatusResult.
            SaveOperation = new CommandOperation(this, m_appliance.Comm, CreateCommand, HandleResponse, SaveSettings);
            SaveOperation.Description = "Changing the name of the appliance...";
            SaveOperation.OperationDescription = new CommandOperationDescription()
            {
                RestartRequest = "Changing the name of the appliance requires the appliance to restart. Are you sure you want to continue?",
                RestartReason = "Changing appliance name...",
                CancelledMessage = "Changes to network settings were cancelled",
                SuccessMessage = "Network settings were updated successfully.",
                ErrorMessage = "Failed to update network settings. "
            };

            // Any change of the dirty state clears the result the operation kept from the previous
            // save.
            IsDirtyChanged += (s, e) => SaveOperation.ClearLastResult();
        }

        #endregion C O N S T R U C T O R

        #region D I S P O S E

        protected override void OnDispose()
        {
            base.OnDispose();
            // Detaching stops the appliance from calling Appliance_Loaded on this disposed view
            // model.
            m_appliance.Load.Finished -= Appliance_Loaded;
            m_appliance = null;
        }

        #endregion D I S P O S E

        private void Appliance_Loaded(object sender, SELLELIN.Tools.EventArgs<SELLELIN.Tools.DataStructures.StatusResult> e)
        {
            // A failed load leaves the fields as they are; a successful one restores them through
            // Execute.OnUIThread.
            if (e.Value.Successful)
                Execute.OnUIThread(() => RestoreSettings());
        }

        #region Save Operation / ServerCommand

        public CommandOperation SaveOperation { get; private set; }

        /// <summary>
        /// Reads both fields when the operation asks for the command, so the values sent are the
        /// ones present at that moment.
        /// </summary>
        public Command CreateCommand()
        {
            return new ChangeApplianceNameCommand(ComputerName, WorkgroupName);
        }

        /// <summary>
        /// On success the edited names are written back through SaveSettings; on failure the
        /// appliance keeps its old names and the message ends with resp.FailureReason.
        /// </summary>
        private SELLELIN.Tools.DataStructures.StatusResult HandleResponse(CommandResponse resp)
        {
            if (resp.WasSuccessful())
            {
                SaveSettings();
                return new SELLELIN.Tools.DataStructures.StatusResult(SELLELIN.Tools.DataStructures.StatusResult.Type.SUCCESS, "Changes to network settings have been saved");
            }
            else
            {
                return new SELLELIN.Tools.DataStructures.StatusResult(SELLELIN.Tools.DataStructures.StatusResult.Type.ERROR, "Failed to save changes to network settings. " + resp.FailureReason);
            }
        }

        #endregion Save Operation / ServerCommand

        #region Validators

        private static string ValidateComputerName(string value)
        {
            string error = HostNameValidator.Validate(value);
            return error;
        }

        /// <summary>
        /// Null or empty returns null, so a blank workgroup passes, while a non-empty one must pass
        /// the same host-name check as the computer name.
        /// </summary>
        private static string ValidateWorkgroup(string value)
        {
            // For some reason, Workgroup name doesn't have a length limit, so
            // we'll apply our own validation rules here
            if (String.IsNullOrEmpty(value))
            {
                return null;
            }

            string error = HostNameValidator.Validate(value);
            return error;
        }

        #endregion Validators

        #region SAVE / GET

        /// <summary>
        /// Writes the names onto the appliance, clears IsDirty, then refreshes Save and Revert,
        /// whose Preview attribute names IsDirty.
        /// </summary>
        private void SaveSettings()
        {
            m_appliance.Name = ComputerName;
            m_appliance.WorkgroupName = WorkgroupName;

            IsDirty = false;
            UpdateCommand("Save");
            UpdateCommand("Revert");
        }

        /// <summary>
        /// Overwrites any unsaved edits with the appliance's current names and marks the view model
        /// clean.
        /// </summary>
        private void RestoreSettings()
        {
            ComputerName = m_appliance.Name;
            WorkgroupName = m_appliance.WorkgroupName;

            IsDirty = false;
        }

        #endregion SAVE / GET

        #region C O M M A N D S

        [CommandAttribute(Preview = "IsDirty")]
        public void Save()
        {
            // With invalid input Save does nothing and shows no message from here.
            if (ValidationBehavior.IsValid)
            {
                SaveOperation.Start();
            }
        }

        [CommandAttribute(Preview = "IsDirty")]
        public void Revert()
        {
            RestoreSettings();
        }

        #endregion C O M M A N D S
    }
}
