/*
 * Lets the user edit a working list of FTP profiles copied from a Config, then commits the
 * differences as one composite edit command. The constructor wraps each configured profile in a
 * cloned FTPProfileVM and exposes the list through a default collection view; the view's current
 * item drives the selection properties. The view model marks itself dirty when the list changes or
 * a profile reports itself dirty. New, Duplicate and Rename open a child name-entry view model,
 * and the matching completion handler finishes the work once that child's edit completes. Apply
 * compares the list with the Config by name and sends deletes, edits and creates to the edit
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SELLELIN;
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Threading;

namespace SELLELIN.valreNo.InterfaceControls.ViewModels
{
    public class FTPProfileManagerVM : ViewModelBase
    {
        /// <summary>
        /// Set while a name-entry child is shown and cleared by that child's display callback;
        /// every command's can-execute checks it, so a second child cannot be opened meanwhile.
        /// </summary>
        bool m_busy = false;

        public Config m_config = null;

        public IEditHandler m_editHandler = null;

        /// <summary>
        /// Holds clones of the configured profiles, so edits here leave m_config untouched until
        /// apply; it is looked up by profile name through Contains and the indexer.
        /// </summary>
        FTPProfileCollection m_profiles = new FTPProfileCollection();

        ICollectionView m_profilesView = null;

        Dispatcher m_dispatcher = null;

        public FTPProfileManagerVM(Config config, IEditHandler editHandler, Dispatcher dispatcher)
        {
            DisplayName = "FTP Profile Manager";

            DataEditBehavior editBehavior = new DataEditBehavior(this);
            ClosableBehavior closableBehavior = new ClosableBehavior(this);
            ValidationBehavior validationBehavior = new ValidationBehavior(this);

            NotifyBehavior = new NotifyBehavior(this);
            QueryBehavior = new QueryBehavior(this);
            ClosableBehavior = closableBehavior;
            DisplayBehavior = new DisplayBehavior(this);
            EditBehavior = editBehavior;
            ValidationBehavior = validationBehavior;

            closableBehavior.DisposeOnClose = true;
            editBehavior.ExecuteApply += new Action<object>(OnApplyChanges);
            editBehavior.ExecuteCancel += new Action<object>(OnCancelChanges);
            editBehavior.OnBeginEdit = new Func<bool>(OnBeginEdit);
            validationBehavior.RegisterValidation(new Func<ViewModelBase, string>(ValidateProfiles));

            // Every command needs edit mode and no open child; Delete, Duplicate and Rename also
            // need a selected profile.
            RegisterCommand(ApplicationCommands.New, (param) => { New(param); }, (param) => { return (EditBehavior.IsEditing && !m_busy); });
            RegisterCommand(ApplicationCommands.Delete, (param) => { Delete(); }, (param) => { return (EditBehavior.IsEditing && this.CanEditProfile && !m_busy); });
            RegisterCommand(SELLELINCommands.Duplicate, (param) => { Duplicate(param); }, (param) => { return (EditBehavior.IsEditing && this.CanEditProfile && !m_busy); });
            RegisterCommand(SELLELINCommands.Rename, (param) => { Rename(param); }, (param) => { return (EditBehavior.IsEditing && this.CanEditProfile && !m_busy); });

            // A null config throws here, before any profiles are loaded.
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            m_config = config;

            m_editHandler = editHandler;
            m_dispatcher = dispatcher;

            // The profiles are loaded before the CollectionChanged handler below is attached, so
            // the initial fill does not mark the editor dirty.
            InitProfiles();
            ProfilesView = CollectionViewSource.GetDefaultView(m_profiles);
            // The three selection-derived properties are recomputed from the view's current item,
            // so they are re-announced whenever it moves.
            ProfilesView.CurrentChanged += delegate(object sender, EventArgs args)
            {
                OnPropertyChanged("CurrentProfileName");
                OnPropertyChanged("CurrentProfile");
                OnPropertyChanged("CanEditProfile");
            };

            // any change to the profile collection makes the editBehavior dirty
            m_profiles.CollectionChanged += delegate(object sender, NotifyCollectionChangedEventArgs e)
            {
                EditBehavior.Dirty = true;
            };
        }

        /// <summary>
        /// Pairs working profiles with configured ones by Name. Example: config has A and B, and
        /// the list has A with a changed port plus C. A matches and its exports differ, so it
        /// becomes an edit; B is left over and is deleted; C is unmatched and is created. A renamed
        /// profile therefore becomes a delete of the old name plus a create of the new one.
        /// </summary>
        private void OnApplyChanges(object sender)
        {
            List<FtpProfile> profilesToAdd = new List<FtpProfile>(m_profiles.Select(profile => profile.Profile));
            List<FtpProfile> existingProfiles = new List<FtpProfile>(m_config.FTPProfiles);
            List<Pair<FtpProfile, FtpProfile>> profilesToEdit = new List<Pair<FtpProfile, FtpProfile>>();

            for (int i = 0; i < profilesToAdd.Count; ++i)
            {
                FtpProfile newProfile = profilesToAdd[i];
                FtpProfile existingProfile = existingProfiles.FirstOrDefault(s => s.Name == newProfile.Name);
                if (existingProfile != null)
                {
                    // Removing the matched entry shifts the later items down; decrementing i makes
                    // the loop revisit the same index, which now holds the next item.
                    profilesToAdd.RemoveAt(i);
                    --i;
                    existingProfiles.Remove(existingProfile);

                    // see if the settings are dirty
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    // Both profiles are serialized into the same document and their outer XML is
                    // compared, so any difference in exported settings counts as an edit.
                    System.Xml.XmlElement existingNode = newProfile.Export(doc);
                    System.Xml.XmlElement newNode = existingProfile.Export(doc);
                    if (existingNode.OuterXml != newNode.OuterXml)
                    {
                        profilesToEdit.Add(new Pair<FtpProfile, FtpProfile>(existingProfile, newProfile));
                    }
                }
            }

            // The commands are queued in this order: deletes, then edits, then creates.
            CompositeEditCommand editCmd = new CompositeEditCommand(m_config.ConfigVersion);

            // remove any remaining in existingProfiles
            foreach (FtpProfile profile in existingProfiles)
            {
                editCmd.AddCommand(new DeleteFTPProfileCommand(m_config, profile));
            }

            // update any remaining in profilesToEdit
            foreach (Pair<FtpProfile, FtpProfile> pair in profilesToEdit)
            {
                editCmd.AddCommand(new EditFTPProfileCommand(m_config, pair.First, pair.Second));
            }

            // add any remaining in profilesToAdd
            foreach (FtpProfile profile in profilesToAdd)
            {
                editCmd.AddCommand(new CreateFTPProfileCommand(m_config, profile));
            }

            // When nothing differs, or there is no edit handler, the edit simply ends and the view
            // stays open; otherwise the result arrives in OnEditFinished via the dispatcher.
            if (editCmd.Count > 0 && m_editHandler != null)
            {
                m_editHandler.ExecuteCommandWithResolveReferences(editCmd, OnEditFinished, m_dispatcher, null);
            }
            else
            {
                EditBehavior.EndEdit();
            }
        }

        /// <summary>
        /// On success the edit ends and the view closes. On failure IsInProgress is cleared so the
        /// user can retry, and the handler's reason, or a fallback text, is shown.
        /// </summary>
        public void OnEditFinished(CommandResponse resp, Command cmd, object contextObj)
        {
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                EditBehavior.EndEdit();
                ClosableBehavior.Close();
            }
            else
            {
                EditBehavior.IsInProgress = false;
                NotifyBehavior.OnNotify(false, "Edit Failed", (string.IsNullOrEmpty(resp.FailureReason) ? "Failed to complete profile edits." : resp.FailureReason));
            }
        }

        /// <summary>
        /// Cancelling only closes, because the working list holds clones and the Config was never
        /// changed.
        /// </summary>
        private void OnCancelChanges(object sender)
        {
            ClosableBehavior.Close();
        }

        protected override void OnDispose()
        {
        }

        /// <summary>
        /// Opens a child text editor seeded with a free name, already dirty and in edit mode. Its
        /// ObjectEdited event calls New_TextEditCompleted. The template is forced to NameTextCtrl,
        /// reusing the caller's DisplayArgs if one was passed.
        /// </summary>
        private void New(object param)
        {
            m_busy = true;
            TextViewModel newVM = new TextViewModel(GetUnique("FTPProfile"));
            newVM.EditBehavior.Dirty = true;
            newVM.DisplayName = "New FTP Profile";
            newVM.EditBehavior.BeginEdit();
            newVM.EditBehavior.ObjectEdited += new Action<object>(New_TextEditCompleted);
            DisplayArgs args = param as DisplayArgs;
            if (args != null)
            {
                args.Template = "NameTextCtrl";
                DisplayBehavior.DisplayChild(newVM, delegate(ViewModelBase vm, object obj) { m_busy = false; }, args);
            }
            else
            {
                DisplayBehavior.DisplayChild(newVM, delegate(ViewModelBase vm, object obj) { m_busy = false; }, new DisplayArgs() { Template = "NameTextCtrl" });
            }
        }

        /// <summary>
        /// Unsubscribes first, so the handler runs once per child. The new profile is created from
        /// the entered text, and adding it fires CollectionChanged, which marks the editor dirty.
        /// </summary>
        void New_TextEditCompleted(object obj)
        {
            (obj as IEditBehavior).ObjectEdited -= new Action<object>(New_TextEditCompleted);
            TextViewModel vm = (obj as IEditBehavior).Parent as TextViewModel;

            FtpProfile profile = new FtpProfile(vm.Text);

            FTPProfileVM prof = CreateProfile(profile);
            m_profiles.Add(prof);
        }

        /// <summary>
        /// Appends _1, _2 and so on until the name is free. Example: if FTPProfile and FTPProfile_1
        /// exist, the result is FTPProfile_2. The suffix goes onto the name as given, so a base of
        /// X_1 yields X_1_1.
        /// </summary>
        string GetUnique(string name)
        {
            if (!m_profiles.Contains(name))
            {
                return name;
            }

            int cnt = 1;
            while (true)
            {
                string next = string.Format(@"{0}_{1}", name, cnt);
                if (!m_profiles.Contains(next))
                {
                    return next;
                }
                ++cnt;
            }
        }

        /// <summary>
        /// A profile that the Config reports as in use is not deleted, and the user is told who
        /// uses it. Otherwise a yes/no query must confirm the delete; with no query service,
        /// nothing is removed.
        /// </summary>
        private void Delete()
        {
            List<string> usedBy = new List<string>();
            if (m_config.FTPProfileInUse(CurrentProfileName, usedBy))
            {
                NotifyBehavior.OnNotify(false, "Profile In Use", Util.CreateUsedByText(usedBy));
                return;
            }

            if (QueryBehavior.QueryService != null &&
                QueryBehavior.QueryService.Query(QueryType.YesNo, "Confirm Delete", "Are you sure you want to delete this profile?"))
            {
                m_profiles.Remove(CurrentProfile);
            }
        }

        /// <summary>
        /// Seeds the child with a free variant of the selected profile's name, so the default never
        /// collides.
        /// </summary>
        private void Duplicate(object param)
        {
            m_busy = true;
            TextViewModel newVM = new TextViewModel(GetUnique(CurrentProfileName));
            newVM.EditBehavior.Dirty = true;
            newVM.DisplayName = "Duplicate FTP Profile";
            newVM.EditBehavior.BeginEdit();
            newVM.EditBehavior.ObjectEdited += new Action<object>(Duplicate_TextEditCompleted);
            DisplayArgs args = param as DisplayArgs;
            if (args != null)
            {
                args.Template = "NameTextCtrl";
                DisplayBehavior.DisplayChild(newVM, delegate(ViewModelBase vm, object pane) { m_busy = false; }, args);
            }
            else
            {
                DisplayBehavior.DisplayChild(newVM, delegate(ViewModelBase vm, object pane) { m_busy = false; }, new DisplayArgs() { Template = "NameTextCtrl" });
            }
        }

        void Duplicate_TextEditCompleted(object obj)
        {
            (obj as IEditBehavior).ObjectEdited -= new Action<object>(Duplicate_TextEditCompleted);
            TextViewModel vm = (obj as IEditBehavior).Parent as TextViewModel;

            // The clone is taken from the working copy, so unapplied edits to the source carry
            // over; CreateProfile then clones it again.
            FtpProfile profile = (CurrentProfile.Profile.Clone() as FtpProfile);
            profile.Name = vm.Text;

            FTPProfileVM prof = CreateProfile(profile);
            m_profiles.Add(prof);
        }

        /// <summary>
        /// Runs the same in-use check as Delete before offering a new name; the default text is a
        /// free variant of the current name.
        /// </summary>
        private void Rename(object param)
        {
            List<string> usedBy = new List<string>();
            if (m_config.FTPProfileInUse(CurrentProfileName, usedBy))
            {
                NotifyBehavior.OnNotify(false, "Profile In Use", Util.CreateUsedByText(usedBy));
                return;
            }

            m_busy = true;
            TextViewModel newVM = new TextViewModel(GetUnique(CurrentProfileName));
            newVM.EditBehavior.Dirty = true;
            newVM.DisplayName = "Rename FTP Profile";
            newVM.EditBehavior.BeginEdit();
            newVM.EditBehavior.ObjectEdited += new Action<object>(Rename_TextEditCompleted);
            DisplayArgs args = param as DisplayArgs;
            if (args != null)
            {
                args.Template = "NameTextCtrl";
                DisplayBehavior.DisplayChild(newVM, delegate(ViewModelBase vm, object pane) { m_busy = false; }, args);
            }
            else
            {
                DisplayBehavior.DisplayChild(newVM, delegate(ViewModelBase vm, object pane) { m_busy = false; }, new DisplayArgs() { Template = "NameTextCtrl" });
            }
        }

        void Rename_TextEditCompleted(object obj)
        {
            (obj as IEditBehavior).ObjectEdited -= new Action<object>(Rename_TextEditCompleted);
            TextViewModel vm = (obj as IEditBehavior).Parent as TextViewModel;

            // Renames the working copy in place, so the collection raises no change event. Name is
            // registered as significant in FTPProfileVM, and the DirtyChanged hook in
            // CreateProfile carries its dirty state up to this editor.
            CurrentProfile.Name = vm.Text;
            OnPropertyChanged("CurrentProfileName");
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
        /// Returns a placeholder text when nothing is selected, so bindings always get a string.
        /// </summary>
        public string CurrentProfileName
        {
            get
            {
                FTPProfileVM current = this.CurrentProfile;
                if (current != null)
                {
                    return current.Name;
                }
                return "(No Profile Selected)";
            }
        }

        /// <summary>
        /// The setter selects the list's item with the same name, not necessarily the instance
        /// passed in; unknown names are ignored, and value is read without a null check.
        /// </summary>
        public FTPProfileVM CurrentProfile
        {
            get { return (ProfilesView.CurrentItem as FTPProfileVM); }
            set
            {
                if (m_profiles.Contains(value.Name))
                {
                    ProfilesView.MoveCurrentTo(m_profiles[value.Name]);
                }
            }
        }

        public bool CanEditProfile
        {
            get
            {
                return (this.CurrentProfile != null);
            }
        }

        /// <summary>
        /// Always allows editing to begin.
        /// </summary>
        private bool OnBeginEdit()
        {
            return true;
        }

        /// <summary>
        /// Clears the list and refills it with wrapped clones of the Config's profiles, in the
        /// Config's order.
        /// </summary>
        private void InitProfiles()
        {
            m_profiles.Clear();
            foreach (FtpProfile profile in m_config.FTPProfiles)
            {
                m_profiles.Add(CreateProfile(profile));
            }
        }

        /// <summary>
        /// Wraps a clone so edits never touch the passed profile. Only a change to dirty is
        /// forwarded, so a profile returning to clean never clears the editor's dirty flag.
        /// </summary>
        private FTPProfileVM CreateProfile(FtpProfile p)
        {
            FTPProfileVM retVal = new FTPProfileVM(p.Clone() as FtpProfile);
            retVal.EditBehavior.DirtyChanged += new Action<object, bool>(delegate(object sender, bool dirty)
            {
                if (dirty)
                {
                    EditBehavior.Dirty = true;
                }
            });
            return retVal;
        }

        /// <summary>
        /// Reports only the first profile with a validation error; null means every profile is
        /// valid.
        /// </summary>
        private string ValidateProfiles(ViewModelBase vm)
        {
            FTPProfileVM error = m_profiles.FirstOrDefault(profile => profile.ValidationBehavior.HasError);
            if (error != null)
            {
                return string.Format("Profile \"{0}\" contains an error: {1}", error.Name, error.Error);
            }
            return null;
        }

    }
}
