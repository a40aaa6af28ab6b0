/*
 * Keeps an editable working copy of the config's SMTP profiles and lets the user add, delete,
 * duplicate and rename them. On apply, it turns the differences from the config into one composite
 * edit command. The constructor wires the behaviors and commands, loads a clone of every config
 * profile, and only then starts marking the editor dirty on collection changes. New, Duplicate and
 * Rename each show a child TextViewModel prompt for a name, and the matching completion handler
 * changes the working collection. Apply compares the working copy with the config by profile name
 * and sends the result through the edit handler. OnEditFinished then closes the window on success
 * or reports the failure.
 */
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;

namespace SELLELIN.valreNo.InterfaceControls.ViewModels
{
    public class SMTPProfileManagerVM : ViewModelBase
    {
        /// <summary>
        /// Working collection, looked up by profile name through Contains(string) and the string
        /// indexer. Every entry wraps a clone, so editing here never touches the config's own
        /// profile objects until apply.
        /// </summary>
        private SMTPProfileCollection m_profiles = new SMTPProfileCollection();
        /// <summary>
        /// Set while a name prompt is being opened and cleared by the callback given to
        /// DisplayChild. While it is set, New, Duplicate and Rename cannot execute.
        /// </summary>
        private bool m_busy = false;
        /// <summary>
        /// The profile that was current when a Duplicate or Rename prompt opened, so the completion
        /// handler acts on it even if the selection has since moved.
        /// </summary>
        private SMTPProfileVM m_promptProfile;
        private Dispatcher m_dispatcher;
        private ICollectionView m_profilesView;
        public Config m_config;
        public SELLELIN.valreNo.EditModel.Services.IEditHandler m_editHandler;

        public SMTPProfileManagerVM(Config config, SELLELIN.valreNo.EditModel.Services.IEditHandler editHandler, Dispatcher dispatcher)
            : base()
        {
            this.DisplayName = "SMTP Profile Manager";
            DataEditBehavior edit = new DataEditBehavior(this);
            ClosableBehavior closable = new ClosableBehavior(this);
            ValidationBehavior validation = new ValidationBehavior(this);

            this.NotifyBehavior = new NotifyBehavior(this);
            this.QueryBehavior = new QueryBehavior(this);
            this.ClosableBehavior = closable;
            this.DisplayBehavior = new DisplayBehavior(this);
            this.EditBehavior = edit;
            this.ValidationBehavior = validation;

            closable.DisposeOnClose = true;
            edit.ExecuteApply += OnApplyChanges;
            edit.ExecuteCancel += OnCancelChanges;
            edit.OnBeginEdit = OnBeginEdit;
            validation.RegisterValidation(ValidateProfiles);

            // Every command needs edit mode. Delete, Duplicate and Rename also need a selected
            // profile. Delete is the only one not blocked by m_busy.
            this.RegisterCommand(ApplicationCommands.New, (object param) => { New(param); }, (object param) => { return this.EditBehavior.IsEditing && !m_busy; });
            this.RegisterCommand(ApplicationCommands.Delete, (object param) => { Delete(); }, (object param) => { return this.EditBehavior.IsEditing && this.CanEditProfile; });
            this.RegisterCommand(SELLELINCommands.Duplicate, (object param) => { Duplicate(param); }, (object param) => { return this.EditBehavior.IsEditing && this.CanEditProfile && !m_busy; });
            this.RegisterCommand(SELLELINCommands.Rename, (object param) => { Rename(param); }, (object param) => { return this.EditBehavior.IsEditing && this.CanEditProfile && !m_busy; });

            // The null check runs after the behaviors and commands are set up but before anything
            // reads the config.
            if (config == null) { throw new ArgumentNullException("config"); }
            m_config = config;

            m_editHandler = editHandler;
            m_dispatcher = dispatcher;

            // Profiles are loaded before the CollectionChanged handler below is attached, so the
            // initial fill does not mark the editor dirty.
            InitProfiles();

            // The default view supplies the current selection. A change of current item re-raises
            // the three properties derived from it.
            this.ProfilesView = CollectionViewSource.GetDefaultView(m_profiles);
            this.ProfilesView.CurrentChanged += (object sender, EventArgs args) =>
                {
                    OnPropertyChanged("CurrentProfileName");
                    OnPropertyChanged("CurrentProfile");
                    OnPropertyChanged("CanEditProfile");
                };

            // Any add or remove in the working collection marks the whole editor dirty.
            m_profiles.CollectionChanged += (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => { this.EditBehavior.Dirty = true; };
        }

        /// <summary>
        /// Apply handler. It computes deletions, edits and creations, and either dispatches them as
        /// one command or just ends the edit when nothing changed.
        /// </summary>
        private void OnApplyChanges(object sender)
        {
            // `added` starts as every working profile and `deleted` as every config profile. Each
            // pair matched by name is removed from both lists, so what remains in `added` is new
            // names and what remains in `deleted` is names that are gone. Example: config {A, B}
            // and working {A, C} leave deleted {B} and added {C}, with A compared for edits.
            // Because matching is by name, a renamed profile becomes one delete plus one create.
            List<SmtpProfile> added = new List<SmtpProfile>(m_profiles.Select((SMTPProfileVM profile) => { return profile.Profile; }));
            List<SmtpProfile> deleted = new List<SmtpProfile>(m_config.SMTPProfiles);
            List<Pair<SmtpProfile, SmtpProfile>> edited = new List<Pair<SmtpProfile, SmtpProfile>>();

            for (int i = 0; i < added.Count; i++)
            {
                SmtpProfile settings = added[i];
                SmtpProfile existing = deleted.FirstOrDefault((SmtpProfile s) => { return s.Name == settings.Name; });

                if (existing != null)
                {
                    // Decrementing i after RemoveAt keeps the loop on the element that shifted
                    // into slot i.
                    added.RemoveAt(i--);
                    deleted.Remove(existing);

                    // Both profiles are exported into the same XmlDocument and compared as XML
                    // text. A pair becomes an edit only when the text differs.
                    XmlDocument doc = new XmlDocument();
                    var settingsXml = settings.Export(doc);
                    var existingXml = existing.Export(doc);

                    if (settingsXml.OuterXml != existingXml.OuterXml)
                    {
                        edited.Add(new Pair<SmtpProfile, SmtpProfile>(existing, settings));
                    }
                }
            }

            // Commands are queued in a fixed order: all deletions first, then edits, then
            // creations.
            CompositeEditCommand command = new CompositeEditCommand(m_config.ConfigVersion);
            foreach (var profile in deleted)
            {
                command.AddCommand(new DeleteSmtpProfileCommand(m_config, profile));
            }

            foreach (var settings in edited)
            {
                command.AddCommand(new EditSMTPProfileCommand(m_config, settings.First, settings.Second));
            }

            foreach (var profile in added)
            {
                command.AddCommand(new CreateSMTPProfileCommand(m_config, profile));
            }

            // When there is no change or no edit handler, the edit simply ends and the window
            // stays open. Otherwise the window closes only after the edit succeeds in
            // OnEditFinished.
            if (command.Count > 0 && m_editHandler != null)
            {
                m_editHandler.ExecuteCommandWithResolveReferences(command, OnEditFinished, m_dispatcher, null);
            }
            else
            {
                EditBehavior.EndEdit();
            }
        }

        /// <summary>
        /// Completion callback for the composite command. Success ends the edit and closes the
        /// window.
        /// </summary>
        public void OnEditFinished(SELLELIN.valreNo.EditModel.Comm.CommandResponse resp, SELLELIN.valreNo.EditModel.Comm.Command cmd, object contextObj)
        {
            if (resp.Status == SELLELIN.valreNo.EditModel.Comm.CommandResponse.CommandStatus.Success)
            {
                this.EditBehavior.EndEdit();
                this.ClosableBehavior.Close();
            }
            else
            {
                // On failure, clearing IsInProgress leaves the editor in edit mode so the user can
                // retry. The server's reason is shown, or a generic text when it is empty.
                this.EditBehavior.IsInProgress = false;
                this.NotifyBehavior.OnNotify(false, "Edit Failed", string.IsNullOrEmpty(resp.FailureReason) ? "Failed to complete profile edits." : resp.FailureReason);
            }
        }

        /// <summary>
        /// Cancel just closes the window. No command is sent, so the config keeps its values.
        /// </summary>
        private void OnCancelChanges(object sender)
        {
            this.ClosableBehavior.Close();
        }

        protected override void OnDispose()
        {
        }

        /// <summary>
        /// Opens a name prompt seeded with a free default name. The profile itself is created only
        /// when the prompt's edit completes.
        /// </summary>
        private void New(object param)
        {
            m_busy = true;
            var tvm = new TextViewModel(GetUnique("SmtpProfile"));
            tvm.EditBehavior.Dirty = true;
            tvm.DisplayName = "New SMTP Profile";

            tvm.EditBehavior.BeginEdit();
            tvm.EditBehavior.ObjectEdited += New_TextEditCompleted;

            // A DisplayArgs passed by the caller is reused with its Template overwritten.
            // Otherwise a new one is built with the same template.
            DisplayArgs args = param as DisplayArgs;
            if (args != null)
            {
                args.Template = "NameTextCtrl";
                this.DisplayBehavior.DisplayChild(tvm, (ViewModelBase vm, object pane) => { m_busy = false; }, args);
            }
            else
            {
                this.DisplayBehavior.DisplayChild(tvm, (ViewModelBase vm, object pane) => { m_busy = false; }, new DisplayArgs() { Template = "NameTextCtrl" });
            }
        }

        /// <summary>
        /// Unsubscribing first makes the handler run once per prompt. Adding to the collection
        /// marks the editor dirty through CollectionChanged.
        /// </summary>
        private void New_TextEditCompleted(object obj)
        {
            (obj as IEditBehavior).ObjectEdited -= this.New_TextEditCompleted;
            TextViewModel tvm = (obj as IEditBehavior).Parent as TextViewModel;
            var profile = CreateProfile(new SmtpProfile(tvm.Text));
            m_profiles.Add(profile);
        }

        /// <summary>
        /// Returns the name itself if unused, otherwise the first free "name_N" counting from 1.
        /// Example: with "SmtpProfile" and "SmtpProfile_1" taken, it returns "SmtpProfile_2".
        /// </summary>
        private string GetUnique(string name)
        {
            if (m_profiles.Contains(name) == false)
            {
                return name;
            }

            int i = 1;
            while (true)
            {
                string genName = string.Format("{0}_{1}", name, i);
                if (m_profiles.Contains(genName) == false)
                {
                    return genName;
                }

                i++;
            }
        }

        /// <summary>
        /// A profile the config reports as in use cannot be deleted; the notice lists its users.
        /// Otherwise it is removed only after a Yes answer. With no query service, nothing is
        /// removed.
        /// </summary>
        private void Delete()
        {
            List<string> usedBy = new List<string>();
            if (m_config.SMTPProfileInUse(this.CurrentProfileName, usedBy))
            {
                this.NotifyBehavior.OnNotify(false, "Profile In Use", Util.CreateUsedByText(usedBy));
                return;
            }

            if (this.QueryBehavior.QueryService != null)
            {
                if (this.QueryBehavior.QueryService.Query(QueryType.YesNo, "Confirm Delete", "Are you sure you want to delete this profile?"))
                {
                    m_profiles.Remove(this.CurrentProfile);
                }
            }
        }

        /// <summary>
        /// The default name is derived from the current profile's name, for example "Mail" becomes
        /// "Mail_1" when "Mail" exists.
        /// </summary>
        private void Duplicate(object param)
        {
            m_busy = true;
            var tvm = new TextViewModel(this.GetUnique(this.CurrentProfileName));
            tvm.EditBehavior.Dirty = true;
            tvm.DisplayName = "Duplicate SMTP Profile";
            m_promptProfile = this.CurrentProfile;

            tvm.EditBehavior.BeginEdit();
            tvm.EditBehavior.ObjectEdited += Duplicate_TextEditCompleted;

            DisplayArgs args = param as DisplayArgs;
            if (args != null)
            {
                args.Template = "NameTextCtrl";
                this.DisplayBehavior.DisplayChild(tvm, (ViewModelBase vm, object pane) => { m_busy = false; }, args);
            }
            else
            {
                this.DisplayBehavior.DisplayChild(tvm, (ViewModelBase vm, object pane) => { m_busy = false; }, new DisplayArgs() { Template = "NameTextCtrl" });
            }
        }

        private void Duplicate_TextEditCompleted(object obj)
        {
            (obj as IEditBehavior).ObjectEdited -= this.Duplicate_TextEditCompleted;
            TextViewModel tvm = (obj as IEditBehavior).Parent as TextViewModel;
            // The profile selected when the prompt opened is cloned here, and CreateProfile clones
            // it again, so the copy shares no state with the original.
            SmtpProfile settings = m_promptProfile.Profile.Clone() as SmtpProfile;
            settings.Name = tvm.Text;
            SMTPProfileVM profile = CreateProfile(settings);
            m_profiles.Add(profile);
        }

        /// <summary>
        /// Rename uses the same in-use check as Delete before any prompt opens. The default text is
        /// passed through GetUnique, so it starts as a suffixed form of the current name.
        /// </summary>
        private void Rename(object param)
        {
            List<string> usedBy = new List<string>();
            if (m_config.SMTPProfileInUse(this.CurrentProfileName, usedBy))
            {
                this.NotifyBehavior.OnNotify(false, "Profile In Use", Util.CreateUsedByText(usedBy));
                return;
            }
            m_busy = true;

            var tvm = new TextViewModel(this.GetUnique(this.CurrentProfileName));
            tvm.EditBehavior.Dirty = true;
            tvm.DisplayName = "Rename SMTP Profile";
            m_promptProfile = this.CurrentProfile;

            tvm.EditBehavior.BeginEdit();
            tvm.EditBehavior.ObjectEdited += Rename_TextEditCompleted;

            DisplayArgs args = param as DisplayArgs;
            if (args != null)
            {
                args.Template = "NameTextCtrl";
                this.DisplayBehavior.DisplayChild(tvm, (ViewModelBase vm, object pane) => { m_busy = false; }, args);
            }
            else
            {
                this.DisplayBehavior.DisplayChild(tvm, (ViewModelBase vm, object pane) => { m_busy = false; }, new DisplayArgs() { Template = "NameTextCtrl" });
            }
        }

        private void Rename_TextEditCompleted(object obj)
        {
            (obj as IEditBehavior).ObjectEdited -= this.Rename_TextEditCompleted;
            TextViewModel tvm = (obj as IEditBehavior).Parent as TextViewModel;
            // The wrapped profile is renamed in place. On apply, the old name is no longer found,
            // so this produces a delete of the old name and a create under the new one.
            m_promptProfile.Name = tvm.Text;
            // The current item itself did not change, so its displayed name must be re-raised by
            // hand.
            this.OnPropertyChanged("CurrentProfileName");
        }

        public ICollectionView ProfilesView
        {
            get { return m_profilesView; }
            set
            {
                if (m_profilesView != value)
                {
                    m_profilesView = value;
                    OnPropertyChanged("ProfilesView");
                }
            }
        }

        /// <summary>
        /// Falls back to a placeholder text when nothing is selected.
        /// </summary>
        public string CurrentProfileName
        {
            get { return (this.CurrentProfile != null) ? this.CurrentProfile.Name : "(No Profile Selected)"; }
        }

        public SMTPProfileVM CurrentProfile
        {
            get { return this.ProfilesView.CurrentItem as SMTPProfileVM; }
            // Selects the collection's entry that has the same name as value, which may be a
            // different instance. A name not in the collection leaves the selection unchanged.
            set
            {
                if (m_profiles.Contains(value.Name))
                {
                    this.ProfilesView.MoveCurrentTo(m_profiles[value.Name]);
                }
            }
        }

        public bool CanEditProfile
        {
            get { return (this.CurrentProfile != null); }
        }

        private bool OnBeginEdit()
        {
            return true;
        }

        private void InitProfiles()
        {
            m_profiles.Clear();

            foreach (var profile in m_config.SMTPProfiles)
            {
                m_profiles.Add(CreateProfile(profile));
            }
        }

        /// <summary>
        /// Wraps a clone of p. The view model's dirty flag is forwarded only when it turns true; a
        /// profile becoming clean never clears the manager's dirty state.
        /// </summary>
        private SMTPProfileVM CreateProfile(SmtpProfile p)
        {
            SMTPProfileVM vm = new SMTPProfileVM(p.Clone() as SmtpProfile);
            vm.EditBehavior.DirtyChanged += (object sender, bool dirty) =>
                {
                    if (dirty)
                    {
                        this.EditBehavior.Dirty = true;
                    }
                };
            return vm;
        }

        /// <summary>
        /// Reports only the first profile with a validation error. Null means every profile is
        /// valid.
        /// </summary>
        private string ValidateProfiles(ViewModelBase vm)
        {
            var first = m_profiles.FirstOrDefault((SMTPProfileVM profile) => { return profile.ValidationBehavior.HasError; });
            if (first != null)
            {
                return string.Format("Profile \"{0}\" contains an error: {1}", first.Name, first.Error);
            }

            return null;
        }
    }
}
