/*
 * Edits a user-defined functoid inside the editor dialog, with a UserFunctoidVM as DataContext.
 * The dialog drives it in order. AcquireLocks locks an existing functoid by name, and setting
 * ReadOnly to false starts the view model's edit. ApplyChanges then turns the edits into an
 * EditUserFunctoidCommand that carries the lock. ApplyChangesComplete or CancelChanges ends or
 * cancels the edit and returns the locks. Closing the host pane disposes the view model, and
 * GetKeyContent identifies the functoid by name, scope and path.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Functoids;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;

namespace SELLELIN.valreNo.ConfigTool.Mapper.View
{
    /// <summary>
    /// Editor of a user-defined functoid (a named, optionally password-protected uni-directional
    /// map), hosted in an EditDialog like the map editor; its view model is a UserFunctoidVM.
    /// </summary>
    public partial class UserDefFuncMapView : ConfigToolContent, IEditableContent, IKeyContent
    {
        private List<Lock> m_locks;
        /// <summary>
        /// Starts read-only, so BeginEdit runs only when the dialog makes the view editable.
        /// </summary>
        private bool m_readonly = true;
        private ViewPane m_host;

        public UserDefFuncMapView()
        {
            // Shown in both offline and online project types.
            this.DisplayScope = Layout.ProjectType.BF_OFFLINE | Layout.ProjectType.BF_ONLINE;
            InitializeComponent();
        }

        public UserFunctoidVM ViewModel
        {
            get { return DataContext as UserFunctoidVM; }
        }

        #region IEditableContent Members

        public ViewPane Host
        {
            get { return m_host; }
            set
            {
                // Moves the Closed subscription from the old pane to the new one, so only the
                // current host disposes the view model.
                if (m_host != value)
                {
                    if (m_host != null)
                        m_host.Closed -= OnHostClosed;
                    m_host = value;
                    if (m_host != null)
                        m_host.Closed += OnHostClosed;
                }
            }
        }

        private void OnHostClosed(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.Dispose();
        }

        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                if (m_readonly != value)
                {
                    m_readonly = value;
                    // Only the change to editable starts an edit. Going back to read-only calls
                    // nothing; the edit is ended by ApplyChangesComplete or CancelChanges.
                    if (!m_readonly && ViewModel != null)
                        ViewModel.EditBehavior.BeginEdit();
                }
            }
        }

        public List<Lock> AcquireLocks()
        {
            m_locks = new List<Lock>();
            // A new functoid has no name lock yet, so the list stays empty and ApplyChanges moves
            // no lock.
            if (ViewModel != null && !ViewModel.New)
                m_locks.Add(new Lock(LockType.Functoid, ViewModel.Functoid.Name));
            return m_locks;
        }

        /// <summary>
        /// Validation errors throw before any command is built.
        /// </summary>
        public EditCommand ApplyChanges()
        {
            string validationError = ViewModel.ValidationBehavior.Error;
            if (validationError != null)
            {
                throw new ValidationException(validationError);
            }

            UserFunctoid edited = ViewModel.CreateEditFunctoid();
            // The command is stamped with the current config version.
            EditCommand cmd = new EditUserFunctoidCommand(AppContainer.Config.ConfigVersion, edited);
            // Only the first lock is handed to the command; the whole list is still returned by
            // ApplyChangesComplete and CancelChanges.
            if (m_locks != null && m_locks.Count > 0)
                cmd.MoveLockToUIManagedLocks(m_locks[0]);
            return cmd;
        }

        public List<Lock> ApplyChangesComplete()
        {
            ViewModel.EditBehavior.EndEdit();
            if (Host != null)
                Host.Title = ViewModel.DisplayName;
            return m_locks;
        }

        public List<Lock> CancelChanges()
        {
            ViewModel.EditBehavior.CancelEdit();
            return m_locks;
        }

        public XmlElement ExportEditableObject(XmlDocument doc)
        {
            // Exports the edited state built from the view model, not the stored functoid.
            return ViewModel.CreateEditFunctoid().Export(doc);
        }

        public void GetObjectFocus()
        {
            name.Focus();
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.User_Functoids;
        }

        #endregion

        #region IKeyContent Members

        public string[] GetKeyContent()
        {
            // The order is name, scope and functoid path; with no view model all three entries are
            // null.
            UserFunctoidVM vm = ViewModel;
            if (vm == null)
                return CreateKeyContent(null, null, null);
            return CreateKeyContent(vm.Functoid.Name, vm.Scope, vm.FunctoidPath);
        }

        public static string[] CreateKeyContent(string funcName, string mapPath, string functoidPath)
        {
            // Static, so the same three-part key can be built without an editor instance.
            return new string[] { funcName, mapPath, functoidPath };
        }

        #endregion
    }
}
