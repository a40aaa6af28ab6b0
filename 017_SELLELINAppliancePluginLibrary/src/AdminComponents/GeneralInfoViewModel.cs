/*
 * Lets a user view and edit an appliance's general information and save it back. Init runs when
 * the appliance is already loaded or finishes loading. It takes the model from the appliance
 * config, sets the edit permissions and fills the read-only facts. OnLoadModel and Revert call
 * LoadSettings, which copies the editable values into the bindable properties. Save validates the
 * name, then starts m_saveInfo, which builds an EditGeneralInfoCommand through CreateSaveCommand
 * and passes the reply to HandleResponse. On success the same edit is replayed on the local config
 * and the model is reloaded.
 */
using System;
using System.ComponentModel;
using System.Windows;
using MvvmPearls.Metadata;
using MvvmPearls.ViewModels;
using MvvmPearls.ViewModels.Behaviors;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.Tasking;
using SELLELIN.Tools.ValidationRules;
using SELLELIN.valreNo.CommBase;
using Security = SELLELIN.valreNo.CommBase.Security;
using MvvmPearls.Threading;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents
{
    public class GeneralInfoViewModel : ViewModel<GeneralInfo>                         
    {        
        /// <summary>
        /// Holds the command from the latest CreateSaveCommand call; HandleResponse replays it
        /// locally on success and clears it on every reply.
        /// </summary>
        UndoableCommand m_generalCmd;
        /// <summary>
        /// The save operation behind SaveChanges, wired to CreateSaveCommand and HandleResponse in
        /// the constructor.
        /// </summary>
        CommandOperation m_saveInfo;

        #region Properties
        /// <summary>
        /// Each setter raises PropertyChanged only when the value really changes, using the cached
        /// static args below.
        /// </summary>
        public bool Editable
        {
            get { return m_editable;  }
            set { if (m_editable != value) { m_editable = value; RaisePropertyChanged(_editableArgs); } }
        }

        /// <summary>
        /// Set in Init: true with ADMIN or ITADMIN permission, while Editable needs ADMIN alone.
        /// </summary>
        public bool ITEditable
        {
            get { return m_iteditable; }
            set { if (m_iteditable != value) { m_iteditable = value; RaisePropertyChanged(_iteditableArgs); } }
        }

        public String ApplianceName
        {
            get { return m_appName; }
            set { if (m_appName != value) { m_appName = value; RaisePropertyChanged(_appNameArgs); } }
        }

        /// <summary>
        /// ApplianceType, Version and SerialNumber have private setters and are filled only by
        /// Init.
        /// </summary>
        public String ApplianceType
        {
            get { return m_appType; }
            private set { if (m_appType != value) { m_appType = value; RaisePropertyChanged(_appTypeArgs); } }
        }

        public String Version
        {
            get { return m_version; }
            private set { if (m_version != value) { m_version = value; RaisePropertyChanged(_versionArgs); } }
        }

        public String SerialNumber
        {
            get { return m_serialNum; }
            private set { if (m_serialNum != value) { m_serialNum = value; RaisePropertyChanged(_serialNumArgs); } }
        }

        public String Description
        {
            get { return m_description; }
            set { if (m_description != value) { m_description = value; RaisePropertyChanged(_descriptionArgs); } }
        }

        public String Location
        {
            get { return m_location; }
            set { if (m_location != value) { m_location = value; RaisePropertyChanged(_locationArgs); } }
        }

        public String Contact
        {
            get { return m_contact; }
            set { if (m_contact != value) { m_contact = value; RaisePropertyChanged(_contactArgs); } }
        }
        #endregion

        public GeneralInfoViewModel(IAppliance appliance)
        {
            // Only the four user-editable properties are registered; the read-only facts and the
            // permission flags are not.
            RegisterSignificantProperty("Description" );
            RegisterSignificantProperty("Location"    );
            RegisterSignificantProperty("Contact"     );
            RegisterSignificantProperty("ApplianceName");

            m_appliance = appliance;
            // The handler is attached before IsLoaded is checked, so a load that completes in
            // between still reaches Init.
            m_appliance.Load.Finished += OnApplianceLoaded;

            if( appliance.IsLoaded )
                Init();

            UseDirty = true;
            // m_appliance must already be set here, because its Comm is handed to the operation.
            m_saveInfo = new CommandOperation( this, m_appliance.Comm, CreateSaveCommand,
                                                HandleResponse, null, DuplicateProcessMode.IGNORE );
            m_saveInfo.Description = "Saving settings...";
            m_saveInfo.OperationDescription = new CommandOperationDescription {
                CancelledMessage = "Saving general information settings was cancelled.",
                ErrorMessage     = "Failed to save general information settings. ",
                SuccessMessage   = "General information settings were successfully saved.",
                RestartReason    = "Renaming appliance...",
                RestartRequest   = "The appliance must be restarted in order to change the name of the appliance. Are you sure you want to continue?"
            };
            // A change in dirtiness discards the previous save result, so an old success or error
            // is not shown against new edits.
            IsDirtyChanged += OnIsDirtyChanged;
        }

        #region ViewModel Methods

        protected override void OnLoadModel()
        {
            base.OnLoadModel();

            // LoadSettings reads Model, so it must run after the base class has loaded the model.
            LoadSettings();

            var validation = new OnChangeValidationBehavior<GeneralInfoViewModel>(this);
            // Only ApplianceName gets a validation rule; Description, Location and Contact are
            // accepted as typed.
            validation.AddRule( owner => owner.ApplianceName, ValidateComputerName );

            ValidationBehavior = validation;
        }

        void OnIsDirtyChanged( object sender, EventArgs e )
        {
            m_saveInfo.ClearLastResult();
        }

        #endregion

        #region UI Actions
        public IOperation SaveChanges { get { return m_saveInfo; } }

        SELLELIN.valreNo.CommBase.Command CreateSaveCommand()
        {
            // The old values pair the name from the last load with the model's current text
            // fields, so the command carries both sides of the edit.
            GeneralInfo oldGeneralInfo = new GeneralInfo( m_oldAppName, Model.Description, Model.Location, Model.Contact);
            GeneralInfo genInfo = new GeneralInfo {
                Name = ApplianceName,
                Description = Description,
                Location = Location,
                Contact = Contact
            };
            // The config version is sent with the edit.
            m_generalCmd = new EditGeneralInfoCommand(m_appliance.Config.ConfigVersion, oldGeneralInfo, genInfo);
            return m_generalCmd;
        }

        StatusResult HandleResponse( CommandResponse cmdResponse )
        {
            // A null reply counts as an error without touching m_generalCmd.
            if( cmdResponse == null )
                return new StatusResult( StatusResult.Type.Error, "Null response");
            else
            {
                if( cmdResponse.WasSuccessful() )
                {
                    // Replaying the already accepted edit on the local config keeps it in step
                    // with the appliance before Model is reread from it.
                    if( m_generalCmd != null )
                        m_appliance.Config.ExecuteCommand( ServicesContainer.Session.Username, m_generalCmd as Command );

                    Model = m_appliance.Config.GeneralInfo;
                    // Save and Revert depend on state that just changed, so their command state is
                    // refreshed on the UI thread.
                    Execute.OnUIThread( () =>
                    {
                        UpdateCommand("Save");
                        UpdateCommand("Revert");
                    } );
                    m_generalCmd = null;

                    return new StatusResult( StatusResult.Type.Success, m_saveInfo.OperationDescription.SuccessMessage );
                }

                m_generalCmd = null;
                // The operation's error text is followed directly by the appliance's failure
                // reason.
                return new StatusResult( StatusResult.Type.Error, m_saveInfo.OperationDescription.ErrorMessage + cmdResponse.FailureReason );
            }
         }

        [Command( Preview="IsDirty" )]
        public void Save()
        {
            // An invalid name stops the save with a message box, and no command is sent.
            if (!ValidationBehavior.IsValid)
            {
                ServicesContainer.MessageBox.Show(ValidationBehavior.Error, "Validation failed", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                return;
            }

            // Renaming is described by RestartRequest, but this save is started with
            // RequiresApplianceStop set to false each time.
            m_saveInfo.OperationDescription.RequiresApplianceStop = false;
            m_saveInfo.Start();
        }

        [Command( Preview="IsDirty" )]
        public void Revert()
        {
            m_saveInfo.ClearLastResult();
            // This reloads the name from the appliance and the other fields from Model, then
            // clears IsDirty.
            LoadSettings();
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Any save still running is cancelled, and the load handler is detached so the
            // appliance's event no longer reaches this view model.
            m_saveInfo.Cancel();
            m_appliance.Load.Finished -= OnApplianceLoaded;
            m_appliance = null;
        }
        #endregion

        #region Helper Methods
        void OnApplianceLoaded( object sender, EventArgs<StatusResult> e )
        {
            // A failed load leaves the fields as they were; a successful one runs Init on the UI
            // thread.
            if( e.Value.Successful )
                Execute.OnUIThread( Init );

        }
        void Init()
        {
            Model   = m_appliance.Config.GeneralInfo;
            m_oldAppName = ApplianceName;

            // Permissions are read once here and are not refreshed later.
            Editable = m_appliance.Security.Allowed( Security.Permission.ADMIN );
            ITEditable = m_appliance.Security.Allowed(Security.Permission.ADMIN) || m_appliance.Security.Allowed(Security.Permission.ITADMIN);

            ApplianceType = m_appliance.Description.DeviceInfo.Name;
            Version = m_appliance.ApplianceVersion.ToString();
            // The X format gives uppercase hexadecimal, so a serial number of 255 shows as FF.
            SerialNumber = String.Format("{0:X}", m_appliance.SerialNum);
        }
        void LoadSettings()
        {
            // The name comes from the appliance itself, not from Model, and becomes the old name
            // for the next save command.
            ApplianceName = m_appliance.Name;
            m_oldAppName  = ApplianceName;
            Description = Model.Description;
            Location    = Model.Location;
            Contact     = Model.Contact;
            // IsDirty is cleared last, after the setters above have run, so a fresh load or a
            // revert leaves nothing pending.
            IsDirty     = false;
        }

        static string ValidateComputerName(string value)
        {
            if (value != null)
            {
                // For example, a 21-character name returns the length message and "my_app" returns
                // the underscore message; null skips both checks and goes to the host-name
                // validator.
                if (value.Length > 20)
                    return "Appliance Name must be 20 characters or less.";

                if (value.IndexOf('_') != -1)
                    return "Appliance Name cannot contain the '_' character.";
            }
            string retVal = HostNameValidator.Validate(value);
            // The validator's wording is adapted by replacing "Host" with "Appliance" in any error
            // text; a null result means the name is valid.
            if (retVal != null) retVal = retVal.Replace("Host", "Appliance");
            return retVal;
        }
        #endregion

        #region Fields
        IAppliance m_appliance;

        bool m_editable, m_iteditable;
        /// <summary>
        /// m_oldAppName is the name captured at the last Init or LoadSettings and is used as the
        /// old value in the save command.
        /// </summary>
        string m_oldAppName, m_appName, m_appType, m_version, m_serialNum, m_description, m_location, m_contact;

        /// <summary>
        /// Event args are created once per property and shared by all instances.
        /// </summary>
        static PropertyChangedEventArgs _editableArgs = ObservableHelper.CreateArgs<GeneralInfoViewModel>(x => x.Editable);
        static PropertyChangedEventArgs _iteditableArgs = ObservableHelper.CreateArgs<GeneralInfoViewModel>(x => x.ITEditable);
        static PropertyChangedEventArgs _appNameArgs      = ObservableHelper.CreateArgs<GeneralInfoViewModel>(x => x.ApplianceName);
        static PropertyChangedEventArgs _appTypeArgs      = ObservableHelper.CreateArgs<GeneralInfoViewModel>(x => x.ApplianceType);
        static PropertyChangedEventArgs _versionArgs      = ObservableHelper.CreateArgs<GeneralInfoViewModel>(x => x.Version);
        static PropertyChangedEventArgs _serialNumArgs    = ObservableHelper.CreateArgs<GeneralInfoViewModel>(x => x.SerialNumber);
        static PropertyChangedEventArgs _descriptionArgs  = ObservableHelper.CreateArgs<GeneralInfoViewModel>(x => x.Description);
        static PropertyChangedEventArgs _locationArgs     = ObservableHelper.CreateArgs<GeneralInfoViewModel>(x => x.Location);
        static PropertyChangedEventArgs _contactArgs      = ObservableHelper.CreateArgs<GeneralInfoViewModel>(x => x.Contact);
        #endregion
    }
}
