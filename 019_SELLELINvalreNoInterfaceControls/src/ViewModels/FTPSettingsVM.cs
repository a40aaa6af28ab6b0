/*
 * Edits the FTP settings of a configuration through a working copy. The user either points it at a
 * shared profile from the configuration's profile list or keeps a standalone profile of their own.
 * RestoreSettings clones the source settings into the working copy and wraps its profile in a
 * child profile view model, and UsingProfile switches between the selected shared profile and a
 * private clone. The edit behavior's begin, cancel and end hooks pass through to the child view
 * model, then reload the working copy or write it back. Connection validation sends a snapshot of
 * the unsaved edits over the comm client and reports the reply through the notify behavior.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Data;

using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.InterfaceControls.Services;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;

namespace SELLELIN.valreNo.InterfaceControls.ViewModels
{
    public class FTPSettingsVM : ViewModelBase, IBusySignaller
    {
        /// <summary>
        /// Holds the FTPProfiles list that the profile picker shows and that profile mode takes its
        /// shared profile from.
        /// </summary>
        public Config m_config;
        /// <summary>
        /// The source settings: written only by SaveSettings on commit and cloned by
        /// RestoreSettings.
        /// </summary>
        FtpSettings m_settings;
        /// <summary>
        /// The working copy being edited; RestoreSettings replaces it with a clone of m_settings,
        /// so edits stay off the source until commit.
        /// </summary>
        FtpSettings m_active;
        FTPProfileVM m_profileVM;
        ICommClient m_comm;
        public IEditHandler m_editHandler;
        System.Windows.Threading.Dispatcher m_dispatcher;
        /// <summary>
        /// True while the working copy refers to a named shared profile rather than a private one.
        /// </summary>
        bool m_usingProfile;
        ICollectionView _profilesView;

        public FTPSettingsVM(Config config, FtpSettings settings, ICommClient comm, IEditHandler editHandler, System.Windows.Threading.Dispatcher dispatcher)
        {
            this.DisplayName = "FTP Settings";

            // Behaviors
            DataEditBehavior editBehavior = new DataEditBehavior(this);
            ValidationBehavior valBehavior = new ValidationBehavior(this);
            this.NotifyBehavior = new NotifyBehavior(this);
            this.EditBehavior = editBehavior;
            this.ClosableBehavior = new ClosableBehavior(this);
            this.DisplayBehavior = new DisplayBehavior(this);
            this.ValidationBehavior = valBehavior;

            // hook up our commit handling
            editBehavior.ExecuteApply += OnApplyChanges;
            editBehavior.ExecuteCancel += OnCancelChanges;
            editBehavior.OnBeginEdit = OnBeginEdit;
            editBehavior.OnCancelEdit = OnCancelEdit;
            editBehavior.OnEndEdit = OnEndEdit;

            // hook up our significant properties
            editBehavior.RegisterSignificantProperty("Profile");

            // hook up our validation
            valBehavior.RegisterValidation("Profile", vm => Profile.Error);

            // This check runs after the behaviors are built but before the FTPProfiles
            // subscription on the next lines, which dereferences config.
            if (config == null)
                throw new ArgumentNullException("config");
            m_config = config;
            m_config.FTPProfiles.CollectionChanged += ProfilesCollectionChanged;

            if (settings == null)
                throw new ArgumentNullException("settings");
            m_settings = settings;
            m_active = m_settings;
            m_comm = comm;
            m_editHandler = editHandler;
            m_dispatcher = dispatcher;

            // commands
            ValidateCmd = new RelayCommand(param => ValidateConnection(), param => m_comm != null && !ValidationBehavior.HasError);
            ManageProfilesCmd = new RelayCommand(param => ManageProfiles(), param => DisplayBehavior.DisplayService != null, false);

            editBehavior.InProgressChanged += OnInProgressChanged;

            RestoreSettings();
            // RestoreSettings builds the first working copy during construction, and Dirty is
            // reset afterwards so the view model starts unmodified.
            editBehavior.Dirty = false;
        }

        private void ProfilesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // If the removed items include the profile the working copy points at, profile mode is
            // turned off, which leaves the working copy with a private clone of that profile.
            if (e.OldItems != null && e.OldItems.Any<FtpProfile>(profile => profile == Profile.Profile))
            {
                // uh-oh, our currently-selected profile has been removed. 
                // abort profile mode
                UsingProfile = false;
            }
            // AllowSelectProfile depends on whether the list is empty, so it is raised again on
            // every change.
            OnPropertyChanged("AllowSelectProfile");
        }

        /// <summary>
        /// Passes the edit behavior's in-progress flag on as the Busy and Finished events.
        /// </summary>
        void OnInProgressChanged(object obj, bool inProgress)
        {
            if (inProgress)
            {
                if (Busy != null)
                    Busy("Setting FTP settings...");
            }
            else
            {
                if (Finished != null)
                    Finished();
            }
        }

        #region Commands
        public ICommand ValidateCmd
        {
            get; private set;
        }

        public ICommand ManageProfilesCmd
        {
            get; private set;
        }

        private void ManageProfiles()
        {
            // The manager gets the same config, so profiles it adds or removes reach this view
            // model through ProfilesCollectionChanged; its edit is begun before it is shown.
            FTPProfileManagerVM vm = new FTPProfileManagerVM(m_config, m_editHandler, m_dispatcher);
            (vm.EditBehavior as DataEditBehavior).BeginEdit();
            DisplayBehavior.DisplayChild(vm);
        }
        #endregion

        public FtpSettings Settings
        {
            get
            {
                return m_settings;
            }
        }

        public bool UsingProfile
        {
            get
            {
                return m_usingProfile;
            }

            set
            {
                if (m_usingProfile != value)
                {
                    m_usingProfile = value;
                    if (m_usingProfile)
                    {
                        // The working copy shares the selected profile object itself, so it and
                        // the config list refer to the same instance.
                        FtpProfile profile = CurrentProfile;
                        m_active.ProfileName = profile.Name;
                        m_active.Profile = profile;
                    }
                    else
                    {
                        m_active.ProfileName = null;
                        // Leaving profile mode clones the profile, so later edits don't change the
                        // shared one in the config list.
                        m_active.Profile = m_active.Profile.Clone() as FtpProfile;
                    }
                    // A new child view model is made for whichever profile object is now active.
                    Profile = new FTPProfileVM(m_active.Profile);
                    OnPropertyChanged("UsingProfile");
                    OnPropertyChanged("NotUsingProfile");
                    OnPropertyChanged("AllowSelectProfile");
                }
            }
        }

        public bool NotUsingProfile
        {
            get
            {
                return !UsingProfile;
            }

            // Setting this goes through UsingProfile, whose setter raises notifications for both
            // properties.
            set
            {
                UsingProfile = !value;
            }
        }

        public bool CanUseProfile
        {
            get
            {
                return CurrentProfile != null;
            }
        }

        public ICollectionView ProfilesView
        {
            get
            {
                // The view is created on first use, and its CurrentChanged handler keeps the
                // CurrentProfile and CanUseProfile notifications in step with the selection.
                if (_profilesView == null)
                {
                    _profilesView = new CollectionView(m_config.FTPProfiles);
                    _profilesView.CurrentChanged += (sender, args) =>
                    {
                        OnPropertyChanged("CurrentProfile");
                        OnPropertyChanged("CanUseProfile");
                    };
                }

                return _profilesView;
            }
        }

        public FtpProfile CurrentProfile
        {
            get
            {
                return ProfilesView.CurrentItem as FtpProfile;
            }
            set
            {
                ProfilesView.MoveCurrentTo(value);
            }
        }

        public bool AllowSelectProfile
        {
            get
            {
                // Example: in manual mode with two saved profiles this is true; with profile mode
                // on, or with an empty list, it is false.
                return !UsingProfile && m_config.FTPProfiles.Any();
            }
        }

        public FTPProfileVM Profile
        {
            get
            {
                return m_profileVM;
            }

            private set
            {
                if (m_profileVM != value)
                {
                    m_profileVM = value;
                    OnPropertyChanged("Profile");
                }
            }
        }

        #region Validation
        private void ValidateConnection()
        {
            // An error in the profile stops validation before anything is sent and before Busy is
            // raised.
            string error = m_profileVM.Error;
            if (!string.IsNullOrEmpty(error))
            {
                NotifyBehavior.OnNotify(false, "Validation Failed", error);
                return;
            }

            if (Busy != null)
                Busy("Validating FTP Connection");

            // do a validate connection, and await response
            ValidateConnectionCommand cmd = new ValidateConnectionCommand(CreateEditedSettings());
            // The command carries a new settings object built from the unsaved working copy, and
            // ConnectionValidated is passed as the callback along with the dispatcher.
            m_comm.SendCommandAsync(cmd, null, ConnectionValidated, m_dispatcher);
        }

        public event Action<string> Busy;
        public event Action Finished;
        private void ConnectionValidated(CommandResponse resp, object contextObj)
        {
            // Finished is raised first, whatever the outcome, to match the Busy raised in
            // ValidateConnection.
            if (Finished != null)
                Finished();

            StringListResponse r = resp as StringListResponse;
            // Success needs a StringListResponse with at least one string, and its first entry
            // becomes the message; any other reply is reported as a failure with the response's
            // FailureReason appended.
            if (r != null && r.Strings != null && r.Strings.Count > 0)
                NotifyBehavior.OnNotify(true, "Validation Complete", r.Strings[0]);
            else
                NotifyBehavior.OnNotify(false, "Validation Failed", "FTP connection could not be established.\n" + resp.FailureReason);
        }
        #endregion

        #region Data Persistence
        private void OnApplyChanges(object sender)
        {
            // commit our changes to the source properties
            EditBehavior.EndEdit();

            // The constructor set OnEndEdit as the edit behavior's end hook; the view is closed
            // after the commit.
            ClosableBehavior.Close();
        }

        private void OnCancelChanges(object sender)
        {
            // This only closes the view; reverting the working copy is done in OnCancelEdit.
            ClosableBehavior.Close();
        }

        /// <summary>
        /// An edit is started on the child profile view model too, so its changes are cancelled or
        /// committed together with this one.
        /// </summary>
        private bool OnBeginEdit()
        {
            (Profile.EditBehavior as DataEditBehavior).BeginEdit();
            return true;
        }

        private bool OnCancelEdit()
        {
            // revert our changes back to that of the source properties
            (Profile.EditBehavior as DataEditBehavior).CancelEdit();
            // The working copy and child view model are rebuilt from m_settings after the child's
            // own edit is cancelled.
            RestoreSettings();

            return true;
        }

        private bool OnEndEdit()
        {
            // commit our changes to the source properties
            (Profile.EditBehavior as DataEditBehavior).EndEdit();
            // The child commits first, so its edits are in m_active.Profile before they are
            // written to m_settings.
            SaveSettings();
            return true;
        }

        private void SaveSettings()
        {
            SaveSettings(m_settings);
        }

        private FtpSettings CreateEditedSettings()
        {
            // A separate object lets validation test the current edits without touching
            // m_settings.
            FtpSettings testSettings = new FtpSettings();
            SaveSettings(testSettings);
            return testSettings;
        }

        private void SaveSettings(FtpSettings settings)
        {
            settings.ProfileName = m_active.ProfileName;
            // With no profile name, the target gets its own clone of the private profile. With a
            // name, for example a profile chosen in profile mode, it keeps a reference to the same
            // object the working copy uses.
            if (string.IsNullOrEmpty(settings.ProfileName))
                settings.Profile = m_active.Profile.Clone() as FtpProfile;
            else
                settings.Profile = m_active.Profile;
        }

        private void RestoreSettings()
        {
            m_active = m_settings.Clone() as FtpSettings;
            // Each restore makes a new child view model. Its DirtyChanged is hooked so that a
            // dirty profile marks this view model dirty, but a profile becoming clean never clears
            // it.
            m_profileVM = new FTPProfileVM(m_active.Profile);
            (m_profileVM.EditBehavior as DataEditBehavior).DirtyChanged += (source, dirty) =>
            {
                // if the profile is dirty, then this property is too
                if (dirty) EditBehavior.Dirty = true;
            };

            // Profile mode is inferred from a non-empty ProfileName and written straight to the
            // field, so the UsingProfile setter's clone-or-share step does not run.
            m_usingProfile = !string.IsNullOrEmpty(m_active.ProfileName);
            // In profile mode the picker moves to the active profile; otherwise it moves to the
            // first saved profile, which updates CanUseProfile.
            if (UsingProfile)
                ProfilesView.MoveCurrentTo(m_active.Profile);
            else
                ProfilesView.MoveCurrentToFirst();
        }
        #endregion
    }
}
