/*
 * Holds the edit state for the triggers linked to one message path and turns it into configuration
 * commands. TriggerEditHelper snapshots the linked triggers into an original and a current set of
 * short paths, plus a map of links per trigger. AddTrigger, RemoveTrigger and the link dialog
 * change the current state. AddTriggerEdits then diffs the current state against the snapshot and
 * builds one composite edit command. TriggerViewModel wraps a single trigger for a list, routing
 * select, delete, duplicate, export and link actions through TriggerManager and the edit command
 * handler, with results handled in completion callbacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.Dialogs;
using SELLELIN.valreNo.ConfigTool.UICommands;
using SELLELIN.Controls.ViewPaneLibrary;
using System.Windows;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.ViewModels
{

    /// <summary>
    /// The constructor fills every dictionary, so it must run before any other member is used;
    /// AddTriggerEdits reads the accumulated state without clearing it.
    /// </summary>
    public class TriggerEditHelper : Dialogs.IMessagePathLinkEdit
    {
        /// <summary>
        /// One link per trigger: keyed by the configuration's trigger key when loaded, and by full
        /// path when AddMessagePathLink adds one. Read by the link dialog and by the diff helpers.
        /// </summary>
        Dictionary<string, CMessagePathLink> messagePathLinks;
        /// <summary>
        /// Dialog and pane of the link edit in progress; both are set by EditMessagePathLink and
        /// released when the edit completes.
        /// </summary>
        Dialogs.MessagePathLink mplEdit;
        ViewPane mplEditPane;
        /// <summary>
        /// Working copy edited by the dialog, so the stored link changes only in
        /// CompleteMessagePathLinkEdit.
        /// </summary>
        CMessagePathLink m_editMessagePathLink;
        /// <summary>
        /// Trigger string given to EditMessagePathLink, kept so the stored link can be found again
        /// when the edit completes.
        /// </summary>
        string mplTrigger;
        Content.TriggerManager m_parent;

        /// <summary>
        /// Captured at construction: the path finds triggers still linked under the pre-edit path,
        /// and the name detects a rename in AddTriggerEdits.
        /// </summary>
        string m_originalMessagePathPath;
        string m_originalMessagePathName;
        MessagePath m_messagePath;
        bool m_bNewPath;

        /// <summary>
        /// Triggers linked at construction; used only to seed the two short-path dictionaries.
        /// </summary>
        private Dictionary<string, Trigger> triggers = null;

        /// <summary>
        /// Baseline for the diff: keys equal values, and nothing outside the constructor changes
        /// it.
        /// </summary>
        Dictionary<string, string> originalTriggerDict = null;

        /// <summary>
        /// Current short-path set; AddTrigger and RemoveTrigger keep it in step with the link map.
        /// </summary>
        public Dictionary<string, string> CurrentTriggerDict = null;

        private bool m_triggerLinksChanged;
        /// <summary>
        /// Set by AddTriggerEdits when an existing path's links changed and never reset here, so it
        /// keeps the last true.
        /// </summary>
        public bool TriggerLinksChanged
        {
            get { return m_triggerLinksChanged; }
            set { m_triggerLinksChanged = value; }
        }

        /// <summary>
        /// Example: a path linked to triggers with short paths A and B starts with both
        /// dictionaries holding {A, B}, so with no edits the diff adds and removes nothing. Two
        /// triggers sharing a ShortPath would make Add throw.
        /// </summary>
        public TriggerEditHelper(MessagePath messagePath, bool bNewPath)
        {
            m_messagePath = messagePath;
            m_originalMessagePathName = messagePath.Name;
            m_originalMessagePathPath = messagePath.Path;
            m_bNewPath = bNewPath;

            // Queried by project name and the current path of the message path.
            triggers = AppContainer.Config.GetMessagePathTriggers(new UIConfigObjectFactory(), messagePath.Project.Name, messagePath.Path, messagePath);

            // get a dictionary of relative trigger path's as we compute it
            originalTriggerDict = new Dictionary<string, string>();
            CurrentTriggerDict = new Dictionary<string, string>();
            foreach (var val in triggers)
            {
                var relativeTriggerPath = val.Value.ShortPath;
                originalTriggerDict.Add(relativeTriggerPath, relativeTriggerPath);
                CurrentTriggerDict.Add(relativeTriggerPath, relativeTriggerPath);
            }

            GetMessagePathLinks();
        }


        #region IMessagePathLinkEdit members
        /// <summary>
        /// Called on accepting the dialog: the working link's MessagePath is resolved again from
        /// its path string, then path, handshake mode and status tag are copied into the stored
        /// link found under the trigger's full path. If none is stored, the edit is dropped; the
        /// dialog and pane references are released either way.
        /// </summary>
        public void CompleteMessagePathLinkEdit()
        {
            string fullPath = AppContainer.GetFullPath(mplTrigger);
            CMessagePathLink link;
            if (messagePathLinks.TryGetValue(fullPath, out link))
            {
                m_editMessagePathLink.MessagePath = AppContainer.Config.ResolveMessagePath(m_editMessagePathLink.MessagePathPath);
                link.MessagePath = m_editMessagePathLink.MessagePath;
                link.MessagePathPath = m_editMessagePathLink.MessagePathPath;
                link.HandshakeMode = m_editMessagePathLink.HandshakeMode;
                link.StatusTagName = m_editMessagePathLink.StatusTagName;
            }
            mplEdit = null;
            mplEditPane = null;
            return;
        }

        /// <summary>
        /// Only the pane reference is dropped; the stored link is untouched because the dialog
        /// edited a copy.
        /// </summary>
        public void CancelMessagePathLinkEdit()
        {
            mplEditPane = null;
        }

        /// <summary>
        /// Accepts every name and reports no error.
        /// </summary>
        public bool ValidateMessagePathName(string name, out string errorMessage)
        {
            errorMessage = "";
            return true;
        }
        #endregion
        /// <summary>
        /// Get a dictionary of triggers and associated message path link info for the current adapter containing message path with
        /// m_messagePath
        /// </summary>
        private void GetMessagePathLinks()
        {
            // Rebuilt from scratch, so any earlier entries are discarded.
            messagePathLinks = new System.Collections.Generic.Dictionary<string, CMessagePathLink>();

            foreach (KeyValuePair<string, Trigger> val in AppContainer.Config.GetMessagePathTriggers(new UIConfigObjectFactory(), m_messagePath.Project.Name, m_messagePath.Path, m_messagePath))
            {
                // get the messagepath link for the configured message path
                CMessagePathLink messagePathLink = val.Value.GetMessagePathLink(m_messagePath.Path);
                messagePathLinks.Add(val.Key, messagePathLink);
            }
        }

        /// <summary>
        /// A trigger already in the current set is ignored; otherwise it is recorded and gets a
        /// default link, so a later dialog edit or AddNewLinks finds one.
        /// </summary>
        public void AddTrigger(string strTrigger)
        {
            if (!CurrentTriggerDict.ContainsKey(strTrigger))
            {
                CurrentTriggerDict.Add(strTrigger, strTrigger);
                AddMessagePathLink(strTrigger);
            }
        }
        
        /// <summary>
        /// An unknown trigger does nothing; the link entry is removed only when it is keyed by the
        /// same string that was passed in.
        /// </summary>
        public void RemoveTrigger(string strTrigger)
        {
            if (CurrentTriggerDict.ContainsKey(strTrigger))
            {
                CurrentTriggerDict.Remove(strTrigger);
                if (messagePathLinks.ContainsKey(strTrigger))
                    messagePathLinks.Remove(strTrigger);
            }
        }

        /// <summary>
        /// Always stores a fresh link: handshake disabled, empty status tag, pointing at this
        /// message path. Example: a trigger removed and added again in one session loses its
        /// earlier mode and tag.
        /// </summary>
        private void AddMessagePathLink(string strTrigger)
        {
            string fullPath = AppContainer.GetFullPath(strTrigger);

            EHandshakeMode defaultHandshakeMode = EHandshakeMode.disabled;

            CMessagePathLink defaultMessagePathLink = new CMessagePathLink(m_messagePath.Path, defaultHandshakeMode, "");

            if (!messagePathLinks.ContainsKey(fullPath))
                messagePathLinks.Add(fullPath, defaultMessagePathLink);
            else
                messagePathLinks[fullPath] = defaultMessagePathLink;
                
        }

        /// <summary>
        /// Opens the link dialog for one trigger; nothing opens unless the trigger resolves and a
        /// link is stored under its full path. The dialog gets a copy of the stored link, and the
        /// PLC flag depends on the trigger's runtime type.
        /// </summary>
        public void EditMessagePathLink(string strTrigger, FrameworkElement target, Content.TriggerManager parent)
        {
            m_parent = parent;

            // the cbo that we chose from shows only the trigger name...(not the path)
            string triggerName = strTrigger;
            mplTrigger = strTrigger;

            string fullPath = AppContainer.GetFullPath(strTrigger);

            var trigger = AppContainer.Config.ResolveTrigger(fullPath);

            CMessagePathLink mpLink;
            if ((trigger!=null) && messagePathLinks.TryGetValue(fullPath, out mpLink))
            {
                m_editMessagePathLink = new CMessagePathLink(mpLink.MessagePathPath, mpLink.HandshakeMode,
                                                   mpLink.StatusTagName);
                
                m_editMessagePathLink.MessagePath = mpLink.MessagePath;
                m_editMessagePathLink.ProjectName = AppContainer.Project.Name;
                mplEdit = new Dialogs.MessagePathLink(this);
                mplEdit.projectName = m_messagePath.Project.Name;
                mplEdit.originalPath = mpLink.MessagePathPath;
                mplEdit.InitializeContent(m_editMessagePathLink, false, trigger is PLCTrigger);
                string title = "Edit link to " + triggerName;

                // The pane opens beside target inside the manager's host, then receives the dialog
                // as content, and the dialog is told its host pane.
                mplEditPane = AppContainer.layout.OpenMessagePathLinkPane(mplEdit, title, target, m_parent.Host);
                mplEditPane.Content = mplEdit;
                mplEdit.Host = mplEditPane;
            }
        }

        /// <summary>
        /// Does nothing when no pane is open; otherwise it closes the pane and forgets it.
        /// </summary>
        public void CloseTriggerLinkEdit()
        {
            if (mplEditPane != null)
            {
                mplEditPane.Close();
                mplEditPane = null;
            }
        }

        /// <summary>
        /// Builds one composite command for all changes to the message path. First the where-map's
        /// tag instances and struct defs are generated, then trigger links are diffed and schemas
        /// rebuilt. Delete/create pairs for struct defs and tags are queued next, then renames are
        /// applied, and finally one edit command is added per trigger.
        /// </summary>
        public EditCommand AddTriggerEdits()
        {
            CompositeEditCommand cmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
            Dictionary<String, TagInst> tagsToBeEdited = new Dictionary<String, TagInst>();
            Dictionary<String, StructDef> structDefsToBeEdited = new Dictionary<String, StructDef>();

            if (m_messagePath.WhereMap != null)
            {
                // Fills the two dictionaries with the struct definitions and tag instances that
                // the where-map requires.
                m_messagePath.WhereMap.CreateTagInsts(AppContainer.Config, structDefsToBeEdited, tagsToBeEdited, false, false);
            }

            // either triggers need to change if name changed, or links need to change if only name didn't change
            Dictionary<string, Trigger> triggersToModify = AppContainer.Config.GetMessagePathTriggers(new UIConfigObjectFactory(), m_messagePath.Project.Name, m_originalMessagePathPath, m_messagePath);

            if (!m_bNewPath)
            {
                Dictionary<string, Trigger> modifiedTriggers = new Dictionary<string, Trigger>();
                // CheckForModifiedLinks adds entries with plain Add, so it runs first on the empty
                // dictionary; AddNewLinks then also appends new triggers to triggersToModify.
                CheckForModifiedLinks(triggersToModify, modifiedTriggers);
                AddNewLinks(triggersToModify, modifiedTriggers);
                RemoveDeletedLinks(triggersToModify, modifiedTriggers);
                // Any changed mode or tag, any added link, or any removed link sets
                // TriggerLinksChanged.
                if (modifiedTriggers.Count > 0)
                    m_triggerLinksChanged = true;

                // For an existing path, every trigger in triggersToModify gets its schema rebuilt,
                // not only the changed ones.
                foreach (var triggerPair in triggersToModify)
                {
                    try
                    {
                        triggerPair.Value.CreateSchema(AppContainer.Config);
                    }
                    catch (ValidationException ex)
                    {
                        // A validation failure is rethrown with context, so no command is
                        // returned.
                        throw new ValidationException("Validation Error while editing message path:\n" + ex.Message);
                    }
                }
            }
            else
            {
                Dictionary<string, Trigger> modifiedTriggers = new Dictionary<string, Trigger>();
                CheckForModifiedLinks(triggersToModify, modifiedTriggers);
                AddNewLinks(triggersToModify, modifiedTriggers);
                RemoveDeletedLinks(triggersToModify, modifiedTriggers);

                // For a new path, only the triggers the diff changed get their schema rebuilt.
                foreach (var triggerPair in modifiedTriggers)
                {
                    try
                    {
                        triggerPair.Value.CreateSchema(AppContainer.Config);
                    }
                    catch (ValidationException ex)
                    {
                        throw new ValidationException("Validation Error while editing message path:\n" + ex.Message);
                    }
                }
                if (m_bNewPath == false && m_messagePath.Name == m_originalMessagePathName)
                    triggersToModify = modifiedTriggers;
            }

            // A struct def already present in its parent is deleted before it is recreated, so the
            // command replaces it instead of colliding; struct defs are queued before tag
            // instances.
            foreach (KeyValuePair<String, StructDef> structDefIter in structDefsToBeEdited)
            {
                if (structDefIter.Value.Parent.StructDefs.Contains(structDefIter.Value.Name))
                {
                    DeleteStructDefCommand deletestructDefCmd = new DeleteStructDefCommand(AppContainer.Config, structDefIter.Value.Parent.Name, structDefIter.Value.Name);
                    cmd.AddCommand(deletestructDefCmd);
                }
                CreateStructDefCommand createstructDefCmd = new CreateStructDefCommand(AppContainer.Config.ConfigVersion, structDefIter.Value.Parent.Name, structDefIter.Value);
                cmd.AddCommand(createstructDefCmd);
            }
            foreach (KeyValuePair<String, TagInst> tagInstIter in tagsToBeEdited)
            {
                // Same replace pattern as struct defs: delete when the parent already holds the
                // name, then create.
                if (tagInstIter.Value.Parent.TagInsts.Contains(tagInstIter.Value.Name))
                {
                    DeleteTagInstCommand deletetagInstCmd = new DeleteTagInstCommand(AppContainer.Config, tagInstIter.Value.Parent.Name, tagInstIter.Value);
                    cmd.AddCommand(deletetagInstCmd);
                }
                CreateTagInstCommand createtagInstCmd = new CreateTagInstCommand(AppContainer.Config.ConfigVersion, tagInstIter.Value.Parent.Name, tagInstIter.Value);
                cmd.AddCommand(createtagInstCmd);
            }

            // Only for a renamed existing path: the old message path name is rewritten inside each
            // trigger before its edit command is built.
            if (m_bNewPath == false && m_messagePath.Name != m_originalMessagePathName)
            {
                foreach (KeyValuePair<String, Trigger> triggerPair in triggersToModify)
                {
                    triggerPair.Value.ReplaceMessagePathName(m_originalMessagePathName, m_messagePath.Name);
                }
            }

            foreach (KeyValuePair<String, Trigger> triggerPair in triggersToModify)
            {
                // The stored trigger is resolved again by path as the old value, while
                // triggerPair.Value carries the edited object, so the command swaps one for the
                // other.
                Trigger oldTrigger = AppContainer.Config.ResolveTrigger(triggerPair.Value.Path);

                EditTriggerCommand editTriggerCmd = new EditTriggerCommand(AppContainer.Config.ConfigVersion,
                    triggerPair.Value.Adapter.Path, oldTrigger, triggerPair.Value);
                cmd.AddCommand(editTriggerCmd);
            }
            return cmd;
        }

        /// <summary>
        /// Handles each short path in the current set that is absent from the original set. A path
        /// starting with a backslash is taken as already full. The trigger is copied through the
        /// factory and CopySettings, and the stored link (or a default one) is attached, bound to
        /// this message path. The copy is then recorded in both dictionaries unless its path is
        /// already present. Triggers that no longer resolve are skipped.
        /// </summary>
        private void AddNewLinks(Dictionary<string, Trigger> triggers, Dictionary<string, Trigger> modifiedTriggers)
        {
            // if current trigger is not in triggers, we need to add the link to that trigger and add to modifedTriggers.
            foreach (var val in this.CurrentTriggerDict)
            {
                string currentTriggerPath = val.Key;
                bool bFoundCurPath = false;
                foreach (var origVal in this.originalTriggerDict)
                {
                    if (currentTriggerPath == origVal.Key)
                    {
                        bFoundCurPath = true;
                        break;
                    }
                }
                if (!bFoundCurPath)
                {
                    string fullPath;
                    if (currentTriggerPath[0] == '\\')
                        fullPath = currentTriggerPath;
                    else
                        fullPath = AppContainer.GetFullPath(currentTriggerPath);
                    Trigger curTrigger = AppContainer.Config.ResolveTrigger(fullPath);
                    if (curTrigger != null)
                    {
                        // Changes are made on this copy, and the live configuration object is
                        // replaced only when the edit command runs.
                        var oldTrigger = new UIConfigObjectFactory().CreateTrigger(curTrigger.Adapter, curTrigger.GetTriggerType());
                        oldTrigger.CopySettings(curTrigger);
                        CMessagePathLink messagePathLink;
                        if (!messagePathLinks.TryGetValue(fullPath, out messagePathLink))
                        {
                            // link was not found, add a default values link
                            EHandshakeMode defaultHandshakeMode = EHandshakeMode.disabled;
                            messagePathLink = new CMessagePathLink(m_messagePath.Path, defaultHandshakeMode, "");
                        }
                        messagePathLink.MessagePath = m_messagePath;
                        oldTrigger.MessagePathLinks.Add(messagePathLink);
                        // the link is added to this trigger
                        if (!triggers.ContainsKey(oldTrigger.Path))
                        {
                            triggers.Add(oldTrigger.Path, oldTrigger);
                        }
                        if (!modifiedTriggers.ContainsKey(oldTrigger.Path))
                        {
                            // the trigger path is added to list of to-be-modified triggers
                            modifiedTriggers.Add(oldTrigger.Path, oldTrigger);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each trigger, the stored link for this message path is compared with the edited one
        /// in messagePathLinks. Example: the stored mode is disabled and the dialog chose another
        /// mode; the trigger's own link takes the new mode and tag, and the trigger is recorded. A
        /// missing link on either side skips the trigger.
        /// </summary>
        private void CheckForModifiedLinks(Dictionary<string, Trigger> triggers, Dictionary<string, Trigger> modifiedTriggers)
        {
            foreach (var val in triggers)
            {
                var link = val.Value.GetMessagePathLink(m_messagePath.Path);
                CMessagePathLink newLink;
                if (messagePathLinks.TryGetValue(val.Key, out newLink) && link != null && newLink != null)
                {
                    if (link.HandshakeMode != newLink.HandshakeMode ||
                        link.StatusTagName != newLink.StatusTagName)
                    {
                        // link attributes have changed
                        link.HandshakeMode = newLink.HandshakeMode;
                        link.StatusTagName = newLink.StatusTagName;
                        modifiedTriggers.Add(val.Key, val.Value);
                    }
                }
            }
        }

        /// <summary>
        /// For each original short path that is no longer current, the trigger is looked up by full
        /// path and its reference to this message path is removed. The trigger is recorded under
        /// its short path only if a reference was actually removed.
        /// </summary>
        private void RemoveDeletedLinks(Dictionary<string, Trigger> triggers, Dictionary<string, Trigger> modifiedTriggers)
        {
            foreach (var val in this.originalTriggerDict)
            {
                bool bFoundCurPath = false;
                foreach (var curVal in this.CurrentTriggerDict)
                {
                    if (curVal.Key == val.Key)
                    {
                        bFoundCurPath = true;
                        break;
                    }
                }
                if (!bFoundCurPath)
                {
                    // we need to delete the coupling between this trigger and the messagepath; get relative path of the trigger
                    Trigger trigger;
                    string fullPath = AppContainer.GetFullPath(val.Value);
                    if (triggers.TryGetValue(fullPath, out trigger))
                    {
                        bool removedItem = trigger.RemoveMessagePathReference(m_messagePath.Path);
                        if (removedItem)
                        {
                            modifiedTriggers.Add(val.Key, trigger);
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Wraps one trigger as a list row; Name holds the trigger's short path, which is the key
    /// passed to TriggerManager.
    /// </summary>
    public class TriggerViewModel : ConfigObject, INotifyPropertyChanged
    {
        public Content.TriggerManager triggerManager;

        private bool selected;
        public bool Selected
        {
            get { return selected; }
            // Raises PropertyChanged on every set, even when the value is unchanged.
            set
            {
                selected = value;
                OnPropertyChanged("Selected");
            }
        }
        protected void OnPropertyChanged(string propName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propName));
            }
        }
        ObsConfigObjCollection<TriggerViewModel> triggerList = new ObsConfigObjCollection<TriggerViewModel>();

        public Trigger m_Trigger;

        public TriggerViewModel(Trigger trigger, Content.TriggerManager triggerManager)
        {
            this.Name=trigger.ShortPath;
            this.m_Trigger = trigger;
            this.triggerManager = triggerManager;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region SelectTriggerCommand
        ICommand _selectTriggerCommand;
        public ICommand SelectTriggerCommand
        {
            get
            {
                // Each command is created on first access and cached; the can-execute properties
                // return true.
                return _selectTriggerCommand ?? (_selectTriggerCommand = new CommandHandler(() => SelectTrigger(), () => CanSelectTriggerExecute));
            }
        }

        public bool CanSelectTriggerExecute
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Selects an item in the item list based on the item data presented.
        /// </summary>
        /// 
        public void SelectTrigger()
        {
            if (this.Selected)
            {
                triggerManager.SetSelectedTrigger(Name);
            }
            else
            {
                triggerManager.ClearSelectedTrigger(Name);
            }
        }
        #endregion // SelectTriggerCommand

        #region DeleteCommand
        ICommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                return _deleteCommand ?? (_deleteCommand = new CommandHandler(() => Delete(),
                                           () => CanDeleteExecute));
            }
        }

        public bool CanDeleteExecute
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Executes a command to delete the the selected trigger.
        /// </summary>
        /// 
        public void Delete()
        {
            var trigger = m_Trigger;
            UIDeleteTriggerCommand cmd = new UIDeleteTriggerCommand(AppContainer.Config.ConfigVersion, trigger.Adapter.Path, trigger);
            PerformDelete("trigger", trigger.Path, cmd, 1);
        }

        /// <summary>
        /// After a first yes, a second prompt lists dependents when the command would stop more
        /// than stopCountCheck objects and the warning list is non-empty; answering no cancels.
        /// Example: with threshold 1, two stops prompt again, while one stop goes straight to
        /// execution. Running stop entries collected in that case are passed as callback context;
        /// otherwise null is passed.
        /// </summary>
        private void PerformDelete(string delType, string delName, EditCommand cmd, int stopCountCheck)
        {
            if (AppContainer.ShowMessageBox("Are you sure you want to delete the " + delType + " named '" + delName + "'?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // if more than one stops will occur because of the delete, warn user which triggers
                // will stop
                bool deleteTrigger = true;
                List<StopEntry> runningStopEntries = null;
                if (cmd.StopList.Count > stopCountCheck)
                {
                    var warningList = cmd.GetStopTriggersWarningList(AppContainer.Config);
                    if (warningList != "")
                    {
                        runningStopEntries = cmd.GetRunningStopEntriesList(AppContainer.Config);
                        if (AppContainer.ShowMessageBox("The " + delType + " you are deleting has dependent objects.\nDo you wish to stop the following objects and delete the " + delType + "?\n" + warningList, "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                        {
                            deleteTrigger = false;
                        }
                    }
                }
                if (deleteTrigger)
                {
                    // The busy overlay stays until DeleteCompleteCallback, which stops it before
                    // looking at the status.
                    this.triggerManager.GetBusyControl().StartBlocking("Deleting " + delType + "...");
                    AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd, DeleteCompleteCallback, this.triggerManager.Dispatcher, runningStopEntries);
                }
            }
        }

        /// <summary>
        /// On success, a non-empty list of stopped entries in the context opens a restart pane,
        /// offset from the host by its minimum size, and fills it; the list is then refreshed. A
        /// lock failure shows the lock details, and any other status shows a generic error.
        /// </summary>
        private void DeleteCompleteCallback(EditModel.Comm.CommandResponse response, EditModel.Comm.Command cmd, object contextObj)
        {
            this.triggerManager.GetBusyControl().StopBlocking();
            switch (response.Status)
            {
                case EditModel.Comm.CommandResponse.CommandStatus.Success:
                    var editCmd = cmd as EditCommand;
                    List<StopEntry> restartList = contextObj as List<StopEntry>;
                    if ((editCmd != null) && (restartList != null) && restartList.Any())
                    {
                        string title = "Dependent Stopped Objects";
                        ViewPane pane = AppContainer.layout.OpenRestartPane(title, this.triggerManager.Host.XOffset + this.triggerManager.Host.MinWidth, this.triggerManager.Host.YOffset + this.triggerManager.Host.MinHeight,
                            this.triggerManager.Host.HorizontalAlignment, this.triggerManager.Host.VerticalAlignment);
                        if (pane.Content is Content.RestartPaneContent)
                        {
                            (pane.Content as Content.RestartPaneContent).FillRestartList(restartList);
                        }
                    }
                    this.triggerManager.UpdateTriggerList();
                    break;
                case EditModel.Comm.CommandResponse.CommandStatus.LockFailed:
                    EditModel.Comm.LockFailedResponse lfResponse = response as EditModel.Comm.LockFailedResponse;
                    AppContainer.ShowMessageBox("Failed to acquire locks!" + lfResponse.GetDetails(), "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
                default:
                    AppContainer.ShowMessageBox("Delete failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
            }
        }
        #endregion //DeleteCommand

        #region DuplicateCommand
        ICommand _duplicateCommand;
        public ICommand DuplicateCommand
        {
            get
            {
                return _duplicateCommand ?? (_duplicateCommand = new CommandHandler(() => Duplicate(),
                           () => CanDuplicateExecute));
            }
        }

        public bool CanDuplicateExecute
        {
            get
            {
                return true;
            }
        }

    /// <summary>
    /// Executes a command to duplicate the selected trigger.
    /// </summary>
    ///     

    private void Duplicate()
        {
            var trigger = m_Trigger;
            if (trigger != null)
            {
                // create copy of trigger
                XmlDocument newDoc = new XmlDocument();
                XmlElement copyElem = trigger.Export(newDoc);
                Trigger newTrigger = new UIConfigObjectFactory().CreateTrigger(trigger.Adapter, copyElem);
                var adapter = trigger.Adapter;
                if (newTrigger is Trigger)
                {
                    var triggerCountVisitor = new EditModel.Visitors.ConfigObjectCountVisitor();
                    AppContainer.Config.accept(triggerCountVisitor);
                    // Example: with a maximum of 50 and 50 triggers counted in the configuration,
                    // duplication stops here.
                    if (triggerCountVisitor.TriggerCount >= AppContainer.LicenseActivation.MaxTriggers)
                    {
                        AppContainer.ShowMessageBox("Maximum number of triggers has been reached for this appliance.\nYou cannot create a new trigger.", "Error");
                        return;
                    }
                    string name = StringUtility.GetUniqueName(trigger.Name, adapter.CheckForTriggerNameUsed);
                    newTrigger.Name = name;
                    if (!NavigationPaneContent.GetUniqueEventMsgId(newTrigger))
                    {
                        AppContainer.ShowMessageBox("Could not get a unique message instance for the pasted trigger.", "Error");
                        return;
                    }
                    this.triggerManager.GetBusyControl().StartBlocking("Duplicating trigger...");
                    CreateTriggerCommand createCmd = new CreateTriggerCommand(AppContainer.Config.ConfigVersion, adapter.Path, newTrigger as Trigger);
                    // No context is passed, so the callback only refreshes or reports.
                    AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(createCmd, DuplicateCompleteCallback, this.triggerManager.Dispatcher, null);
                }
            }
        }

        /// <summary>
        /// The busy overlay is stopped first; success refreshes the list, and an existing object or
        /// any other status shows a warning.
        /// </summary>
        private void DuplicateCompleteCallback(EditModel.Comm.CommandResponse response, EditModel.Comm.Command cmd, object contextObj)
        {
            this.triggerManager.GetBusyControl().StopBlocking();
            switch (response.Status)
            {
                case EditModel.Comm.CommandResponse.CommandStatus.Success:
                    this.triggerManager.UpdateTriggerList();
                    break;
                case EditModel.Comm.CommandResponse.CommandStatus.ObjectAlreadyExists:
                    AppContainer.ShowMessageBox("Trigger already exists! Try paste again.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
                default:
                    AppContainer.ShowMessageBox("Paste Trigger failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
            }
        }

        #endregion //DuplicateCommand

        #region ExportTriggerCommand
        ICommand _exportTriggerCommand;
        public ICommand ExportTriggerCommand
        {
            get
            {
                return _exportTriggerCommand ?? (_exportTriggerCommand = new CommandHandler(() => ExportTrigger(),
                                           () => CanExportTriggerExecute));
            }
        }

        public bool CanExportTriggerExecute
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Exports the selected trigger.
        /// </summary>
        ///     

        public void ExportTrigger()
        {
            var trigger = m_Trigger;
            if (trigger != null)
            {
                NavigationPaneContent.ExportTrigger(trigger, false);
            }
        }
        #endregion // ExportTriggerCommand
    

        #region LinkToMessagePathCommand
        ICommand _linkToMessagePathCommand;
        public ICommand LinkToMessagePathCommand
        {
            get
            {
                return _linkToMessagePathCommand ?? (_linkToMessagePathCommand = new CommandHandler(() => LinkToMessagePath(),
                           () => CanLinkToMessagePathCommandExecute));
            }
        }

        public bool CanLinkToMessagePathCommandExecute
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Executes a command to link to message path the selected trigger.
        /// </summary>
        /// 
        private void LinkToMessagePath()
        {
            this.triggerManager.EditTriggerLink(Name);
        }
        #endregion // LinkToMessagePathCommand

    }
}
