/*
 * View model for a dialog that edits an appliance's SMTP settings. Edits go to m_active, a clone
 * of the live m_settings, and stay local until the edit is ended. Cancelling re-clones from
 * m_settings, and ending copies m_active back. The profile is either a named profile shared with
 * the configuration's profile list or a private clone, and the edit lifecycle is forwarded to the
 * SMTPProfileVM wrapping it. A validate command sends a snapshot of the edits to the remote
 * appliance and reports the reply through NotifyBehavior, bracketed by Busy and Finished.
 * TextViewModel edits one string and can write its committed value into another object's property
 * by reflection.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.InterfaceControls.Services;

namespace SELLELIN.valreNo.InterfaceControls.ViewModels
{
    /// <summary>
    /// Busy and Finished are raised both around an edit in progress and around connection
    /// validation.
    /// </summary>
    public class SMTPSettingsVM : ViewModelBase, IBusySignaller
    {
        #region Constructors
        /// <summary>
        /// ViewModel for SMTPSettingsDialog.
        /// </summary>
        /// <param name="config">Configuration for this appliance.</param>
        /// <param name="settings">Settings to edit.</param>
        /// <param name="comm">Connection to remote appliance.</param>
        /// <param name="editHandler">Handler for writing edit details to host.</param>
        /// <param name="dispatcher">For dispatching remote commands.</param>
        public SMTPSettingsVM(Config config, SMTPSettings settings, ICommClient comm, 
                             IEditHandler editHandler, Dispatcher dispatcher)
        {
            DisplayName = "SMTP Settings";

            // Kept in locals so members of the concrete behavior types can be wired below.
            DataEditBehavior edit = new DataEditBehavior(this);
            ValidationBehavior val = new ValidationBehavior(this);

            NotifyBehavior = new NotifyBehavior(this);
            EditBehavior = edit;
            ClosableBehavior = new ClosableBehavior(this);
            DisplayBehavior = new DisplayBehavior(this);
            ValidationBehavior = val;

            edit.ExecuteApply += OnApplyChanges;
            edit.ExecuteCancel += OnCancelChanges;

            edit.OnBeginEdit = OnBeginEdit;
            edit.OnCancelEdit = OnCancelEdit;
            edit.OnEndEdit = OnEndEdit;

            edit.RegisterSignificantProperty("Profile");
            edit.RegisterSignificantProperty("SMTPMessagePrefix");
            edit.RegisterSignificantProperty("SMTPSubject");

            // The Profile rule reads the Error of whichever SMTPProfileVM is current when
            // validation runs.
            val.RegisterValidation("Profile", vm => Profile.Error);
            val.RegisterValidation("SMTPMessagePrefix", ValidateMessage);

            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            m_config = config;
            // The profile list is watched so that removing the profile in use switches the
            // settings to a local copy.
            m_config.SMTPProfiles.CollectionChanged += ProfilesCollectionChanged;

            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            m_settings = settings;
            // m_active is replaced by a clone in RestoreSettings below; until then it points at
            // the live settings.
            m_active = m_settings;

            m_comm = comm;
            m_editHandler = editHandler;
            m_dispatcher = dispatcher;

            // Validation needs a comm client and no current validation errors.
            ValidateCmd = new RelayCommand(param => ValidateConnection(),
                                           param => ((m_comm != null) && !ValidationBehavior.HasError));

            // Both child dialogs can be shown only when a display service is attached.
            ManageProfilesCmd = new RelayCommand(param => ManageProfiles(),
                                                 param => { return DisplayBehavior.DisplayService != null; },
                                                 false);

            EditMsgCmd = new RelayCommand(param => EditMessage(param),
                                          param => { return DisplayBehavior.DisplayService != null; },
                                          false);
                        

            edit.InProgressChanged += OnInProgressChanged;

            // RestoreSettings fills m_active and the profile view; Dirty is then cleared so this
            // setup is not counted as a change.
            RestoreSettings();
            edit.Dirty = false;
        }

        /// <summary>
        /// If the removed items include the profile in use, UsingProfile is cleared, so the active
        /// settings keep a private clone of it. AllowSelectProfile is refreshed because it depends
        /// on whether any profiles remain.
        /// </summary>
        private void ProfilesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if ((e.OldItems != null) && IEnumerableUtility.Any<SmtpProfile>(e.OldItems, profile => profile == Profile.Profile))
            {
                UsingProfile = false;
            }
            OnPropertyChanged("AllowSelectProfile");
        }

        /// <summary>
        /// Maps the edit behavior's in-progress flag onto Busy and Finished.
        /// </summary>
        private void OnInProgressChanged(object obj, bool inProgress)
        {
            if (inProgress)
            {
                if (Busy != null)
                {
                    Busy("Setting SMTP settings...");
                }
            }
            else
            {
                if (Finished != null)
                {
                    Finished();
                }
            }
        }

        /// <summary>
        /// Event for when lengthy operation is started.
        /// </summary>
        public event Action<string> Busy;

        /// <summary>
        /// Event for when lengthy operation is finished.
        /// </summary>
        public event Action Finished;

        /// <summary>
        /// Command to validate the connection.
        /// </summary>
        public ICommand ValidateCmd { get; private set; }

        /// <summary>
        /// Command to manage profiles.
        /// </summary>
        public ICommand ManageProfilesCmd { get; private set; }
        /// <summary>
        /// The manager is put into edit mode before it is shown, and it shares this dialog's
        /// config, edit handler and dispatcher.
        /// </summary>
        private void ManageProfiles()
        {
            SMTPProfileManagerVM manager = new SMTPProfileManagerVM(m_config, m_editHandler, m_dispatcher);
            manager.EditBehavior.BeginEdit();
            DisplayBehavior.DisplayChild(manager);
        }

        /// <summary>
        /// Command to edit the message.
        /// </summary>
        public ICommand EditMsgCmd { get; private set; }
        /// <summary>
        /// The child editor starts from the current prefix, checks the same reserved sequence, and
        /// is bound to this VM's SMTPMessagePrefix. When it commits it writes through that setter,
        /// which throws unless this VM is itself in edit mode.
        /// </summary>
        private void EditMessage(object param)
        {
            TextViewModel vm = new TextViewModel(SMTPMessagePrefix);
            vm.DisplayName = "Edit SMTP Message Prefix";
            vm.ValidationBehavior.RegisterValidation("Text", ValidateTextMessage);
            vm.SetTextProperty(this, this.GetType().GetProperty("SMTPMessagePrefix"));
            vm.EditBehavior.BeginEdit();
            DisplayBehavior.DisplayChild(vm, param as DisplayArgs);
        }
        #endregion

        #region Properties
        /// <summary>
        /// The settings being edited (the live copy, not the working copy).
        /// </summary>
        public SMTPSettings Settings
        {
            get
            {
                return m_settings;
            }
        }

        /// <summary>
        /// True when m_active names a shared profile; RestoreSettings writes this field directly to
        /// bypass the setter.
        /// </summary>
        private Boolean m_usingProfile;
        /// <summary>
        /// Whether conversion uses an existing profile or a
        /// local version.
        /// </summary>
        public Boolean UsingProfile
        {
            get
            {
                return m_usingProfile;
            }
            set
            {
                // Switching on links m_active to CurrentProfile by name and by reference, so
                // CurrentProfile must be non-null (see CanUseProfile). Switching off clears the
                // name and swaps in a clone, so later edits do not touch the shared profile.
                // Either way a new SMTPProfileVM wraps the result.
                if (m_usingProfile != value)
                {
                    m_usingProfile = value;
                    if (m_usingProfile)
                    {
                        SmtpProfile prof = CurrentProfile;
                        m_active.ProfileName = prof.Name;
                        m_active.Profile = prof;
                    }
                    else
                    {
                        m_active.ProfileName = null;
                        m_active.Profile = m_active.Profile.Clone() as SmtpProfile;
                    }

                    Profile = new SMTPProfileVM(m_active.Profile);
                    OnPropertyChanged("UsingProfile");
                    OnPropertyChanged("NotUsingProfile");
                    OnPropertyChanged("AllowSelectProfile");
                }
            }
        }

        /// <summary>
        /// Whether conversion uses local version.
        /// </summary>
        public Boolean NotUsingProfile
        {
            get
            {
                return !UsingProfile;
            }
            set
            {
                UsingProfile = !value;
            }
        }

        /// <summary>
        /// Whether CurrentProfile is non-null.
        /// </summary>
        public Boolean CanUseProfile
        {
            get
            {
                return CurrentProfile != null;
            }
        }

        private ICollectionView _profilesView;
        /// <summary>
        /// View for profiles.
        /// </summary>
        public ICollectionView ProfilesView
        {
            get
            {
                // Created on first use over the config's profile list; moving its current item
                // raises CurrentProfile and CanUseProfile.
                if (_profilesView == null)
                {
                    _profilesView = new CollectionView(m_config.SMTPProfiles);
                    _profilesView.CurrentChanged += (sender, args) =>
                    {
                        OnPropertyChanged("CurrentProfile");
                        OnPropertyChanged("CanUseProfile");
                    };
                }
                return _profilesView;
            }
        }

        /// <summary>
        /// The currently selected profile for conversion (null if there is no current
        /// profile and/or none are defined).
        /// </summary>
        public SmtpProfile CurrentProfile
        {
            get
            {
                return ProfilesView.CurrentItem as SmtpProfile;
            }
            set
            {
                ProfilesView.MoveCurrentTo(value);
            }
        }
        
        /// <summary>
        /// Whether the application is allowed to select another profile to use
        /// for conversion.
        /// </summary>
        public Boolean AllowSelectProfile
        {
            get
            {
                // Selection is allowed only while a local copy is in use and at least one profile
                // exists.
                return !UsingProfile && m_config.SMTPProfiles.Any();
            }
        }
        
        /// <summary>
        /// The selected profile.
        /// </summary>
        public SMTPProfileVM Profile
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

        /// <summary>
        /// Message to be added to the beginning of the attached data file.
        /// </summary>
        public String SMTPMessagePrefix
        {
            get
            {
                return m_active.SMTPMessagePrefix;
            }
            set
            {
                // Writes go to the working copy m_active only, and are refused outside edit mode.
                if (!EditBehavior.IsEditing)
                {
                    throw new InvalidOperationException("Can't change class when not in edit mode.");
                }

                if (m_active.SMTPMessagePrefix != value)
                {
                    m_active.SMTPMessagePrefix = value;
                    OnPropertyChanged("SMTPMessagePrefix");
                }
            }
        }

        /// <summary>
        /// Subject of conversion email.
        /// </summary>
        public String SMTPSubject
        {
            get
            {
                return m_active.SMTPSubject;
            }
            set
            {
                // Same rule as SMTPMessagePrefix: edit mode is required and only m_active changes.
                if (!EditBehavior.IsEditing)
                {
                    throw new InvalidOperationException("Can't change class when not in edit mode.");
                }

                if (m_active.SMTPSubject != value)
                {
                    m_active.SMTPSubject = value;
                    OnPropertyChanged("SMTPSubject");
                }
            }
        }
        #endregion

        #region Execution
        /// <summary>
        /// Rule for the prefix: any text containing "]]&gt;" is rejected, and null passes. The VM
        /// passed in is read as an SMTPSettingsVM.
        /// </summary>
        private string ValidateMessage(ViewModelBase vm)
        {
            SMTPSettingsVM svm = vm as SMTPSettingsVM;
            if ((svm.SMTPMessagePrefix != null) && svm.SMTPMessagePrefix.Contains("]]>"))
            {
                return "The character sequence \"]]>\" is reserved. Please eliminate this sequence from the message.";
            }
            return null;
        }

        /// <summary>
        /// Same rule for the child editor opened by EditMessage, applied to its Text.
        /// </summary>
        private string ValidateTextMessage(ViewModelBase vm)
        {
            TextViewModel tvm = vm as TextViewModel;
            if ((tvm.Text != null) && tvm.Text.Contains("]]>"))
            {
                return "The character sequence \"]]>\" is reserved. Please eliminate this sequence from the message.";
            }
            return null;
        }

        /// <summary>
        /// A profile error is reported at once and nothing is sent. Otherwise Busy is raised and a
        /// command carrying a snapshot of the current edits is sent; Finished is raised by
        /// ConnectionValidated, not here.
        /// </summary>
        private void ValidateConnection()
        {
            string error = m_profileVM.Error;
            if (!string.IsNullOrEmpty(error))
            {
                NotifyBehavior.OnNotify(false, "Validation Failed", error);
                return;
            }
            
            if (Busy != null)
            {
                Busy("Validating SMTP Connection");
            }

            ValidateConnectionCommand cmd = new ValidateConnectionCommand(CreateEditedSettings());
            m_comm.SendCommandAsync(cmd, null, ConnectionValidated, m_dispatcher);
        }

        /// <summary>
        /// Called when connection validation complete.
        /// </summary>
        /// <param name="resp">The response from validation.</param>
        /// <param name="contextObj">The notification handler.</param>
        private void ConnectionValidated(CommandResponse resp, Object contextObj)
        {
            if (Finished != null)
            {
                Finished();
            }

            // Success is judged by the response shape: a string list with at least one entry,
            // whose first string is shown. Anything else is reported as a failure with the
            // response's FailureReason appended.
            StringListResponse sresp = resp as StringListResponse;
            if ((sresp != null) && (sresp.Strings != null) && (sresp.Strings.Count > 0))
            {
                NotifyBehavior.OnNotify(true, "Validation Complete", sresp.Strings[0]);
            }
            else
            {
                NotifyBehavior.OnNotify(false, "Validation Failed", "SMTP connection could not be established.\n" + resp.FailureReason);
            }
        }

        /// <summary>
        /// Ending the edit commits m_active into the live settings before the dialog closes.
        /// </summary>
        private void OnApplyChanges(object sender)
        {
            EditBehavior.EndEdit();
            ClosableBehavior.Close();
        }

        private void OnCancelChanges(object sender)
        {
            // Only closes the dialog; no edit is ended or cancelled here.
            ClosableBehavior.Close();
        }

        private Boolean OnBeginEdit()
        {
            Profile.EditBehavior.BeginEdit();
            return true;
        }

        /// <summary>
        /// Discards the working copy by re-cloning the live settings, after the profile VM has
        /// cancelled its own edit.
        /// </summary>
        private Boolean OnCancelEdit()
        {
            Profile.EditBehavior.CancelEdit();
            RestoreSettings();
            return true;
        }

        /// <summary>
        /// The profile VM ends its edit first, so its changes are in the profile object before that
        /// is copied into the live settings.
        /// </summary>
        private Boolean OnEndEdit()
        {
            Profile.EditBehavior.EndEdit();
            SaveSettings();
            return true;
        }

        private void SaveSettings()
        {
            SaveSettings(m_settings);
        }

        /// <summary>
        /// Builds a fresh settings object from the working copy and leaves m_settings untouched;
        /// ValidateConnection sends this snapshot.
        /// </summary>
        private SMTPSettings CreateEditedSettings()
        {
            SMTPSettings settings = new SMTPSettings();
            SaveSettings(settings);
            return settings;
        }

        /// <summary>
        /// A named profile is shared by reference with the target. A local profile is cloned, so
        /// the target and the working copy never share one local profile object.
        /// </summary>
        private void SaveSettings(SMTPSettings settings)
        {
            settings.ProfileName = m_active.ProfileName;

            if (string.IsNullOrEmpty(settings.ProfileName))
            {
                settings.Profile = m_active.Profile.Clone() as SmtpProfile;
            }
            else
            {
                settings.Profile = m_active.Profile;
            }

            settings.SMTPMessagePrefix = m_active.SMTPMessagePrefix;
            settings.SMTPSubject = m_active.SMTPSubject;
        }

        private void RestoreSettings()
        {
            // The clone gives a working copy whose edits stay out of m_settings until
            // SaveSettings.
            m_active = m_settings.Clone() as SMTPSettings;
            m_profileVM = new SMTPProfileVM(m_active.Profile);
            // Dirtiness flows one way: a dirty profile marks this VM dirty, but a clean profile
            // never clears it.
            m_profileVM.EditBehavior.DirtyChanged += 
                new Action<object, bool>((source, dirty) =>
                {
                    if (dirty)
                    {
                        EditBehavior.Dirty = true;
                    }
                });

            // Assigned to the field rather than the property so the setter's relinking and cloning
            // do not run.
            m_usingProfile = !string.IsNullOrEmpty(m_active.ProfileName);
            // With a named profile the view selects that profile object; otherwise the first
            // profile, if any, becomes current, ready for UsingProfile to be turned on.
            if (UsingProfile)
            {
                ProfilesView.MoveCurrentTo(m_active.Profile);
            }
            else
            {
                ProfilesView.MoveCurrentToFirst();
            }
        }
        #endregion

        #region Fields
        public Config m_config;

        // Unedited original settings
        private SMTPSettings m_settings;

        // Local values
        private SMTPSettings m_active;
        
        // VM for selected profile
        private SMTPProfileVM m_profileVM;

        // Comm client for connecting and sending commands to remote host.
        private ICommClient m_comm;

        public IEditHandler m_editHandler;

        private Dispatcher m_dispatcher;
        #endregion
    }

    /// <summary>
    /// Edits one string, keeping an original and a current value; cancel restores the original and
    /// ending the edit commits the current one.
    /// </summary>
    public class TextViewModel : ViewModelBase
    {
        public TextViewModel(String str)
        {
            DataEditBehavior edit = new DataEditBehavior(this);
            EditBehavior = edit;
            NotifyBehavior = new NotifyBehavior(this);
            ClosableBehavior = new ClosableBehavior(this);

            edit.RegisterSignificantProperty("Text");
            edit.ExecuteApply += OnExecuteApply;
            edit.ExecuteCancel += OnExecuteCancel;
            edit.OnCancelEdit = OnCancelEdit;
            edit.OnEndEdit = OnEndEdit;

            ValidationBehavior = new ValidationBehavior(this);

            m_orig = str;
            m_cur = str;
        }

        private void OnExecuteApply(object sender)
        {
            EditBehavior.EndEdit();
            ClosableBehavior.Close();
        }

        private void OnExecuteCancel(object sender)
        {
            ClosableBehavior.Close();
        }

        private Boolean OnCancelEdit()
        {
            m_cur = m_orig;
            return true;
        }

        private Boolean OnEndEdit()
        {
            // Commits the value and, when SetTextProperty has bound a target, writes it into that
            // property by reflection.
            m_orig = m_cur;
            if (m_parent != null)
            {
                m_property.SetValue(m_parent, m_orig, null);
            }
            return true;
        }

        public String Text
        {
            get
            {
                return m_cur;
            }
            set
            {
                // Inside edit mode only the current value changes. Outside it, the value becomes
                // both original and current, so a later cancel returns to it.
                if (EditBehavior.IsEditing)
                {
                    m_cur = value;
                }
                else
                {
                    m_orig = value;
                    m_cur = value;
                }
                OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// Binds the object and property that OnEndEdit writes to; both must be non-null and the
        /// property writable.
        /// </summary>
        public void SetTextProperty(Object parent, PropertyInfo property)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            if (!property.CanWrite)
            {
                throw new ArgumentException("Property must be writable.");
            }

            m_parent = parent;
            m_property = property;
        }

        private String m_orig;
        private String m_cur;
        private Object m_parent;
        private PropertyInfo m_property;
    }
}
