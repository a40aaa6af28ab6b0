namespace SELLELIN.valreNo.ConfigTool.Content {

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Xml;

    using SELLELIN.Tools;
    using SELLELIN.Tools.Services;
    using SELLELIN.Tools.ValidationRules;
    using SELLELIN.valreNo.ConfigTool.Content.AdapterControls;
    using SELLELIN.valreNo.ConfigTool.Dialogs;
    using SELLELIN.valreNo.ConfigTool.Layout;
    using SELLELIN.valreNo.EditModel;
    using SELLELIN.valreNo.EditModel.EditCommands;
    using SELLELIN.valreNo.EditModel.Exceptions;
    using SELLELIN.valreNo.EditModel.Adapters;
    using SELLELIN.valreNo.EditModel.Visitors;
    using SELLELIN.valreNo.EditModel.UISchemas;
    using SELLELIN.valreNo.InterfaceControls;
    using SELLELIN.Controls.ViewPaneLibrary;
    using Trigger = SELLELIN.valreNo.EditModel.Trigger;

    /// <summary>
    ///  The trigger content.
    /// </summary>
    public partial class PLCTriggerEditContent : ConfigToolContent, IEditableContent, IConfigToolCommand, IPaneContent, IKeyContent, IXMLConvertable, IXMLExportable, IMessagePathLinkEdit {

        /// <summary>
        /// The trigger Path.
        /// </summary>
        private string m_triggerPath;

        /// <summary>
        /// The trigger name.
        /// </summary>
        private string m_triggerName;

        /// <summary>
        /// The Trigger.
        /// </summary>
        private PLCTrigger m_editTrigger;

        /// <summary>
        /// The Adapter to which the Trigger belongs.
        /// </summary>
        private Adapter m_adapter;

        /// <summary>
        /// List of locks this content holds.
        /// </summary>
        private List<Lock> m_locks;

        /// <summary>
        /// Message path link content
        /// </summary>
        private MessagePathLink mplEdit;

        /// <summary>
        /// Pane for message instance data
        /// </summary>
        private ViewPane mplEditPane;

        /// <summary>
        /// Temporary space to hold message path link edit copy
        /// </summary>
        private CMessagePathLink m_editMessagePathLink;

        /// <summary>
        /// Flag if message instance was new or an edited copy
        /// </summary>
        private bool m_bNewMessagePathLink;

        /// <summary>
        /// Handler for a config tool command.
        /// </summary>
        public delegate void ConfigToolCommandHandler();

        /// <summary>
        /// Handler for the new command.
        /// </summary>
        private ConfigToolCommandHandler m_newHander;

        /// <summary>
        /// Handler for the delete command.
        /// </summary>
        private ConfigToolCommandHandler m_deleteHandler;

        /// <summary>
        /// Advanced settings dialog for the plctrigger.
        /// </summary>
        private PLCAdvTrigControl m_advControl;

        /// <summary>
        /// The host for the presentation.
        /// </summary>
        private ViewPane m_host;

        /// <summary>
        /// Is the content read only?
        /// </summary>
        private bool m_readonly;
        
        /// <summary>
        /// The path to the Trigger.
        /// </summary>
        public string TriggerPath {
            get { return m_triggerPath; }
        }

        /// <summary>
        /// Construct a trigger content presentation.
        /// </summary>
        public PLCTriggerEditContent() {
            DisplayScope =  ProjectType.BF_OFFLINE | ProjectType.BF_ONLINE;

            InitializeComponent();

            m_newHander = NewMessagePathLink;
            m_deleteHandler = DeleteMessagePathLink;
        }

        /// <summary>
        /// The UserControl_Loaded event handler.
        /// </summary>
        /// <param name="sender">An object.</param>
        /// <param name="e">An event args reference.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // The guard stops the drop handlers being subscribed twice when the control loads
            // again. Unloaded removes all five subscriptions.
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(value1, typeof(SchemaDragObj))) {
                AppContainer.dragDropManager.SubscribeDrop(value1, typeof(SchemaDragObj), OnTagDrop, OnAllowDrop);
                AppContainer.dragDropManager.SubscribeDrop(value2, typeof(SchemaDragObj), OnTagDrop, OnAllowDrop);
                AppContainer.dragDropManager.SubscribeDrop(advStatusTag, typeof(SchemaDragObj), OnAdvStatusTagDrop, OnAllowDrop);
                AppContainer.dragDropManager.SubscribeDrop(resetStatsTag, typeof(SchemaDragObj), OnResetStatsTagDrop, OnAllowDrop);
                AppContainer.dragDropManager.SubscribeDrop(messagePathLinks, typeof(MessagePath), InsertPath, OnAllowDrop);
            }

            BindingExpression streamTimerExpression = scanPeriod.GetBindingExpression(TextBox.TextProperty);
            // The rule instance sits on the binding itself. Raising its lower bound here makes
            // scan periods below the system minimum fail validation.
            for (int i = 0; i < streamTimerExpression.ParentBinding.ValidationRules.Count; ++i) {
                if (streamTimerExpression.ParentBinding.ValidationRules[i] is IntValidation) {
                    IntValidation validation
                        = streamTimerExpression.ParentBinding.ValidationRules[i] as IntValidation;
                    validation.LowBound = SystemLimits.Instance.MinTriggerScanPeriod;
                }
            }
        }

        void ctrlName_DropDownOpened(object sender, EventArgs e) {
            GetGlobalDevs();
        }

        void GetGlobalDevs() {
            // The query is deferred. Any() runs it once, and the ComboBox runs it again, so the
            // list reflects the devices at that moment.
            IEnumerable<string> globalDevs =
                    from ctrl in AppContainer.Config.GlobalDevs.Values
                        where ctrl.SupportsEvents()
                        orderby ctrl.GlobalDevName
                        select ctrl.GlobalDevName;

            if (globalDevs.Any()) {
                ctrlName.ItemsSource = globalDevs;
                if (m_editTrigger != null)
                    ctrlName.SelectedItem = m_editTrigger.SrcDev;
                else
                    ctrlName.SelectedIndex = 0;

                // A read-only pane keeps the list filled but disabled. With no event-capable
                // device at all, the list is cleared and disabled.
                ctrlName.IsEnabled = !m_readonly;
            } else {
                ctrlName.ItemsSource = null;
                ctrlName.IsEnabled = false;
            }
        }

        /// <summary>
        /// The UserControl_Unloaded event handler.
        /// </summary>
        /// <param name="sender">The sender of this event.</param>
        /// <param name="e">The event args reference.</param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
            AppContainer.dragDropManager.UnsubscribeDrop(value1);
            AppContainer.dragDropManager.UnsubscribeDrop(value2);
            AppContainer.dragDropManager.UnsubscribeDrop(advStatusTag);
            AppContainer.dragDropManager.UnsubscribeDrop(resetStatsTag);
            AppContainer.dragDropManager.UnsubscribeDrop(messagePathLinks);

            // A message path link pane still open when this control unloads is closed with it.
            if (mplEditPane != null)
                PaneManager.ClosePane(mplEditPane);
        }

        /// <summary>
        /// Initialize controls with system configuration.
        /// </summary>
        /// <param name="adapter">The parent Adapter</param>
        public void InitializeNewContent(Adapter adapter) {
            // For appliances before 1.0.19, the log settings control gets no command handler or
            // comm client.
            if (AppContainer.CurAppliance.VersionLessThan(1, 0, 19))
                logSettings.InitCommClient(null, null);
            else 
                logSettings.InitCommClient(AppContainer.editCommandHandler, AppContainer.commClient);
                
            m_triggerName = null;
            m_editTrigger = null;
            DataContext = null;
            m_adapter = adapter;
            // The pane follows adapter renames so the path and title stay current. See
            // adapter_PropertyChanged.
            m_adapter.PropertyChanged += adapter_PropertyChanged;
        }

        /// <summary>
        /// Initialize controls with system and test status.
        /// </summary>
        /// <param name="strTriggerPath">The path to the trigger</param>
        public void InitializeContent(string strTriggerPath) {
            if (AppContainer.CurAppliance.VersionLessThan(1, 0, 19))
                logSettings.InitCommClient(null, null);
            else
                logSettings.InitCommClient(AppContainer.editCommandHandler, AppContainer.commClient);

            m_triggerPath = strTriggerPath;

            m_editTrigger = AppContainer.Config.ResolveTrigger(strTriggerPath) as PLCTrigger;

            GetGlobalDevs();

            if (m_editTrigger != null) {
                m_triggerName = m_editTrigger.Name;
                m_adapter = m_editTrigger.Adapter;
                m_adapter.PropertyChanged += adapter_PropertyChanged;
            } else {
                m_triggerName = null;
                m_adapter = null;
            }

            DataContext = m_editTrigger;

            if (m_editTrigger != null)
                m_editTrigger.MessagePathLinks.Writeable = !m_readonly;

            logSettings.InitializeContents(m_editTrigger.LogSettings, LogType.TX_TRIGGER);
        }

        /// <summary>
        /// Whenever the adapter is renamed, the trigger path must be updated.
        /// </summary>
        private void adapter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == "Name") {
                Adapter adapter = sender as Adapter;
                if (m_editTrigger != null) {
                    m_triggerPath = m_editTrigger.Path;
                } else if (adapter != null) {
                    // With no trigger object, the path is rebuilt from the adapter path and the
                    // stored name. For example, "Plant\\Line1" and "Trigger1" give
                    // "Plant\\Line1\\Trigger1".
                    m_triggerPath = adapter.Path + "\\" + m_triggerName;
                }

                // The pane title shows the path, so it is refreshed when the path changes.
                if (Host != null)
                    Host.Title = "Trigger: " + m_triggerPath;
            }
        }

        /// <summary>
        /// Handles the DragEnter event.
        /// </summary>
        /// <param name="args">DragEnterArgs object for the drag action.</param>
        private DragDropEffects OnAllowDrop(DragDropUtility.DropArgs args) {
            // Drops are refused while the pane is read-only. Otherwise they are accepted as a
            // copy.
            if (m_readonly) {
                return DragDropEffects.None;
            } else {
                return DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Handles the Drop event.
        /// </summary>
        /// <param name="args">DropEventArgs for the drop action.</param>
        public void OnTagDrop(DragDropUtility.DropArgs args) {
            TextBox tb = args.SubscribedElement as TextBox;
            SchemaDragObj dObj = args.Data as SchemaDragObj;
            if (tb != null && dObj != null && dObj.Entries.Any()) {
                // Only the first dragged entry is used. Its string form becomes the field text.
                tb.Text = dObj.Entries[0].ToString();
                tb.Focus();
            }
        }

        /// <summary>
        /// Handles the Drop event.
        /// </summary>
        /// <param name="args">DropEventArgs for the drop action.</param>
        public void OnAdvStatusTagDrop(DragDropUtility.DropArgs args) {
            TextBox tb = args.SubscribedElement as TextBox;
            SchemaDragObj dObj = args.Data as SchemaDragObj;
            if (tb != null
                && dObj != null && dObj.ParentSchema is UIAutomationSchema
                && dObj.Entries.Any()) {

                // Only tags from the automation schema are accepted. The path is resolved to its
                // TagInst and checked before it is put in the field.
                string path = dObj.Entries[0].Name;
                DevInst refDev;
                var scheme = AppContainer.Config.validateTag(path, out refDev);
                var mbrTag = scheme.Data as MbrTag;
                string errorMsg;
                if (!(Trigger.ValidateAdvStatusTag(mbrTag.TagInst, out errorMsg))) {
                    AppContainer.ShowMessageBox(errorMsg, "Invalid Advanced Status Tag");
                    return;
                }
                tb.Text = path;
                tb.Focus();
            }
        }
            
        /// <summary>
        /// Handles the Drop event.
        /// </summary>
        /// <param name="args">DropEventArgs for the drop action.</param>
        public void OnResetStatsTagDrop(DragDropUtility.DropArgs args) {
            TextBox tb = args.SubscribedElement as TextBox;
            SchemaDragObj dObj = args.Data as SchemaDragObj;
            if (tb != null
                && dObj != null && dObj.ParentSchema is UIAutomationSchema
                && dObj.Entries.Any()) {

                string path = dObj.Entries[0].Name;
                DevInst refDev;
                var scheme = AppContainer.Config.validateTag(path, out refDev);
                var mbrTag = scheme.Data as MbrTag;
                string errorMsg;
                if (!(Trigger.ValidateResetStatsTag(mbrTag.TagInst, out errorMsg))) {
                    AppContainer.ShowMessageBox(errorMsg, "Invalid Reset Stats Tag");
                    return;
                }
                tb.Text = path;
                tb.Focus();
            }
        }
           
        /// <summary>
        /// Handles the Drop event for Message Path, one way to add to Message Path Links.
        /// </summary>
        /// <param name="args">DropEventArgs for the drop action.</param>
        public void InsertPath(DragDropUtility.DropArgs args) {
            ListView la = args.SubscribedElement as ListView;
            MessagePath mp = args.Data as MessagePath;
            if (la != null && mp != null) {
                string sErrMsg;
                if (ValidateMessagePathName(mp.Path, out sErrMsg) == false) {
                    AppContainer.ShowMessageBox(sErrMsg, "Error");
                    return;
                }

                // A dropped path becomes a link with no handshake and an empty status tag. The
                // path has already been checked for existence and for duplicates.
                CMessagePathLink mplEdit = new CMessagePathLink(mp.Path, EHandshakeMode.disabled, "");
                mplEdit.MessagePath = mp;
                m_editTrigger.MessagePathLinks.Add(mplEdit);
                messagePathLinks.Focus();
            }
        }

        /// <summary>
        /// Host pane where this is embedded.
        /// </summary>
        public ViewPane Host {
            set {
                m_host = value;
                logSettings.Host = value;
            }
            get { return m_host; }
        }

        /// <summary>
        /// Get/sets the read-only flag.
        /// </summary>
        public bool ReadOnly {
            get { return m_readonly; }
            set {
                m_readonly = value;
                logSettings.ReadOnly = m_readonly;
                name.IsReadOnly             = m_readonly;
                type.IsEnabled              = !m_readonly;
                value1.IsReadOnly           = m_readonly;
                condition.IsEnabled         = !m_readonly;
                value2.IsReadOnly           = m_readonly;
                advStatusTag.IsEnabled      = !m_readonly;
                tolerance.IsReadOnly        = m_readonly;
                resetStatsTag.IsReadOnly    = m_readonly;
                scanPeriod.IsReadOnly       = m_readonly;
                ctrlName.IsEnabled          = !m_readonly;
                msgInst.IsEnabled           = !m_readonly;
                ScheduleContainer.IsEnabled = !m_readonly;
                AddSchedule.IsEnabled       = !m_readonly;

                // Leaving read-only mode swaps in a working copy, so the bound controls never
                // touch the trigger held by the adapter. CancelChanges and ApplyChangesComplete
                // fetch the adapter's trigger again by name.
                if (!m_readonly) {
                    if (m_editTrigger != null) {
                        PLCTrigger origTrigger = m_editTrigger;
                        // The existing trigger is copied into a fresh factory object. Edits then
                        // stay local until an EditTriggerCommand carries them over.
                        m_editTrigger = AppContainer.Config.UIObjectFactory.CreateTrigger(origTrigger.Adapter, "PLCTrigger") as PLCTrigger;
                        m_editTrigger.CopySettings(origTrigger);
                    } else {
                        // With no trigger yet, a new one is built under the adapter passed to
                        // InitializeNewContent. It gets a unique "Trigger..." name and starts as
                        // PERIODIC.
                        m_editTrigger = AppContainer.Config.UIObjectFactory.CreateTrigger(m_adapter, "PLCTrigger") as PLCTrigger;
                        m_editTrigger.Name = StringUtility.GetUniqueName("Trigger", m_editTrigger.Adapter.CheckForTriggerNameUsed);
                        m_editTrigger.Type = TriggerType.Periodic;
                    }

                    DataContext = m_editTrigger;

                    logSettings.InitializeContents(m_editTrigger.LogSettings, LogType.TX_TRIGGER);
                    logSettings.AssignOpenPaneOperation(AppContainer.layout.AddPaneWithoutPositioning);
                    logSettings.DisplayService = AppContainer.layout;
                    logSettings.SetConfig(AppContainer.Config);
                }

                // The link list is writeable only while the pane is editable. This also runs after
                // the copy above, so it applies to the working copy.
                if (m_editTrigger != null)
                    m_editTrigger.MessagePathLinks.Writeable = !m_readonly;
            }
        }


        private void MessagePathLinksContextMenu_Opened(object sender, RoutedEventArgs e) {
            ContextMenu menu = sender as ContextMenu;
            if (menu != null) {
                for (int i = 0; i < menu.Items.Count; i++) {
                    MenuItem menuItem = menu.Items[i] as MenuItem;
                    if (menuItem != null) {
                        if (menuItem.Name == "NewMessagePathLinkMenuItem" ||
                            menuItem.Name == "EditMessagePathLinkMenuItem" ||
                            menuItem.Name == "DeleteMessagePathLinkMenuItem") {
                            if (m_readonly) {
                                menuItem.IsEnabled = false;
                            } else {
                                menuItem.IsEnabled = true;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Acquire any locks necessary to edit the selected Trigger.
        /// </summary>
        /// <returns>A List of the Locks for all objects that need to be locked.</returns>
        public List<Lock> AcquireLocks() {
            // Each call replaces the lock list. Only the trigger's own path is locked.
            m_locks = new List<Lock>();
            m_locks.Add(new Lock(LockType.Trigger, m_triggerPath));
            return m_locks;
        }

        /// <summary>
        /// Attempt to apply the user's interface edits and generate a command.
        /// </summary>
        /// <returns>An EditCommand containing the changes, null if no changes were made.</returns>
        /// <exception cref="SchemaValidationException">Thrown if the xml associated with an object does not contain all the required information.</exception>
        /// <exception cref="ValidationException">Thrown if a problem is found with validation.</exception>
        /// <exception cref="MissingNameException">Thrown if a name has not been selected or entered.</exception>
        /// <exception cref="ItemExistsException">Thrown if the Trigger is named with a name that already is being used.</exception>
        public EditCommand ApplyChanges() {
            string statusStr;

            // Make sure all fields are valid values
            if (IsInvalidFields(out statusStr)) {
                throw new ValidationException(statusStr);
            }

            // Make sure a trigger name has been selected
            if (String.IsNullOrEmpty(m_editTrigger.Name)) {
                throw new MissingNameException("No trigger name specified.");
            }

            // Check to see if there is already an trigger with the same name.
            if (m_editTrigger.Name != m_triggerName
                && m_adapter.Triggers.Contains(m_editTrigger.Name)) {
                throw new ItemExistsException("A trigger with the specified name already exists.");
            }

            // Trigger name cannot be the same as an endpoint name.
            Endpoint triggerSibling = AppContainer.Config.ResolveEndpoint(m_editTrigger.Path);
            if (triggerSibling != null) {
                throw new ItemExistsException("An endpoint with the specified name already exists." +
                    "\nTriggers and endpoints under the same adapter cannot have the same name.");
            }

            double temp;
            switch (m_editTrigger.Condition) {
                case TriggerCondition.NEQ:
                case TriggerCondition.EQ:
                case TriggerCondition.GT:
                case TriggerCondition.GTE:
                case TriggerCondition.LT:
                case TriggerCondition.LTE:
                case TriggerCondition.ENEQ:
                case TriggerCondition.EEQ:
                case TriggerCondition.EGT:
                case TriggerCondition.EGTE:
                case TriggerCondition.ELT:
                case TriggerCondition.ELTE: {
                    if (string.IsNullOrEmpty(m_editTrigger.Variable)) {
                        throw new ValidationException("For the selected condition type, Variable must contain a value. Please correct this field before proceeding.");
                    }
                    if (string.IsNullOrEmpty(m_editTrigger.Reference)) {
                        throw new ValidationException("For the selected condition type, Reference must contain a value. Please correct this field before proceeding.");
                    }
                    // Tolerance is optional. When it is given, it must parse as a double, for
                    // example "0.5". Text such as "abc" fails.
                    if (!string.IsNullOrEmpty(m_editTrigger.Tolerance) && !double.TryParse(m_editTrigger.Tolerance, out temp)) {
                        throw new ValidationException("Tolerance must be a numeric value. Please correct this field before proceeding.");
                    }
                }
                    break;
                case TriggerCondition.BAND:
                case TriggerCondition.EBAND: {
                    if (string.IsNullOrEmpty(m_editTrigger.Variable)) {
                        throw new ValidationException("For the selected condition type, Variable must contain a value. Please correct this field before proceeding.");
                    }
                    if (string.IsNullOrEmpty(m_editTrigger.Reference)) {
                        throw new ValidationException("For the selected condition type, Reference must contain a value. Please correct this field before proceeding.");
                    }
                    if (!IsTagOkForBAND(m_editTrigger.Variable)) {
                        throw new ValidationException("For the BAND or EBAND, the Variable type must be INT or UINT. Please correct this field before proceeding.");
                    }
                    if (!IsTagOkForBAND(m_editTrigger.Reference)) {
                        throw new ValidationException("For the BAND or EBAND, the Reference type must be INT or UINT. Please correct this field before proceeding.");
                    }
                }
                    break;
                // CHANGE needs only a Variable. A reference value is not required.
                case TriggerCondition.CHANGE: {
                    if (string.IsNullOrEmpty(m_editTrigger.Variable)) {
                        throw new ValidationException("For the selected condition type, Variable must contain a value. Please correct this field before proceeding.");
                    }
                    if (!string.IsNullOrEmpty(m_editTrigger.Tolerance) && !double.TryParse(m_editTrigger.Tolerance, out temp)) {
                        throw new ValidationException("Tolerance must be a numeric value. Please correct this field before proceeding.");
                    }
                }
                    break;
            }

            // Validate that the configured message paths are in the project and that
            // the linked triggers have the capabilities needed to do the configured tasks
            foreach (CMessagePathLink mpl in m_editTrigger.MessagePathLinks) {
                MessagePath triggerMp = AppContainer.Config.ResolveMessagePath(mpl.MessagePathPath);
                if (triggerMp == null) {
                    throw new ItemExistsException("The linked Message Path: " + mpl.MessagePathPath + " does not exist.");
                }
                
                // Validate the license
                triggerMp.ValidateTriggerToEndpointTransactionLicense(AppContainer.LicenseActivation, m_editTrigger);
            }

            // Validate the log settings are valid
            if (logSettings.IsInvalidFields(out statusStr)) {
                throw new ValidationException(statusStr);
            }

            // Set this new settings on the trigger
            m_editTrigger.LogSettings = logSettings.Settings;

            // Create command
            CompositeEditCommand composite = new CompositeEditCommand(AppContainer.Config.ConfigVersion);

            // An empty original name means the pane was opened through InitializeNewContent, so a
            // create command is built instead of an edit command.
            if (!String.IsNullOrEmpty(m_triggerName)) {
                // Editing an existing trigger.
                Trigger refTrigger = m_adapter.Triggers[m_triggerName];

                ValidateMsgId(refTrigger);

                { // Create commands for any local structDefs/tagInsts that need to be created.
                    // The struct and tag creation commands are added to the composite before the
                    // trigger command. That way they are in place when the trigger that refers to
                    // them is created or edited.
                    CreateCompositeCommand(composite);
                }

                { // Create command for any newly dropped global tags.
                    AddResetStatsTagInstCmdIfNeeded(composite);
                }

                // The edited copy is marked valid before it goes into the edit command.
                m_editTrigger.IsValid = true;

                EditTriggerCommand cmd = new EditTriggerCommand(AppContainer.Config.ConfigVersion, m_adapter.Path, refTrigger, m_editTrigger);

                // m_locks[0] is the TRIGGER lock added in AcquireLocks. The edit command takes it
                // over so the lock stays held while the command applies.
                if (m_locks != null) {
                    cmd.MoveLockToUIManagedLocks(m_locks[0]);
                }

                composite.AddCommand(cmd);
                return composite;

            } else {
                // Creating a new trigger

                ValidateMsgId(null);

                { // Create commands for any local structDefs/tagInsts that need to be created.
                    CreateCompositeCommand(composite);
                }

                { // Create command for any newly dropped global tags.
                    AddResetStatsTagInstCmdIfNeeded(composite);
                }

                CreateTriggerCommand createCmd = new CreateTriggerCommand(AppContainer.Config.ConfigVersion, m_adapter.Path, m_editTrigger);

                composite.AddCommand(createCmd);
                return composite;
            }
        }

        /// <summary>
        /// Create global TagInst if dropped.
        /// </summary>
        /// <param name="compCmd">Composite EditCommand</param>
        private void AddResetStatsTagInstCmdIfNeeded(CompositeEditCommand compCmd) {
            // A reset-stats tag path that already resolves to a TagInst needs nothing. Otherwise
            // the dropped global tag is created under its parent.
            if (!string.IsNullOrEmpty(m_editTrigger.ResetStatsTagPath)
                && !(AppContainer.Config.ResolvePath(m_editTrigger.ResetStatsTagPath) is TagInst)) {
                DevInst refDev;
                var scheme = AppContainer.Config.validateTag(m_editTrigger.ResetStatsTagPath, out refDev);
                var mbrTag = scheme.Data as MbrTag;
                TagInst tagInst = mbrTag.TagInst;

                compCmd.AddCommand(new CreateTagInstCommand(AppContainer.Config.ConfigVersion,
                    tagInst.Parent.Path, tagInst));
            }
        }
           
        /// <summary>
        /// Determine whether the Variable has a data type of INT or UINT.
        /// </summary>
        /// <param name="tagPath">The tag path.</param>
        /// <returns>Whether the Variable has a data type of INT or UINT.</returns>
        private bool IsTagOkForBAND(string tagPath) {
            UITagSchema uiSch = AppContainer.Config.ResolveUISchema(tagPath, SchemaType.Automation) as UITagSchema;
            if (uiSch != null && uiSch.TagInst != null) {
                Config.BaseType baseType = uiSch.TagInst.Type.BaseType;
                // The BAND and EBAND conditions accept only signed or unsigned integer types, 8 to
                // 64 bits wide.
                if (baseType == Config.BaseType.UINT8 ||
                    baseType == Config.BaseType.UINT16 ||
                    baseType == Config.BaseType.UINT32 ||
                    baseType == Config.BaseType.UINT64 ||
                    baseType == Config.BaseType.INT8 ||
                    baseType == Config.BaseType.INT16 ||
                    baseType == Config.BaseType.INT32 ||
                    baseType == Config.BaseType.INT64) {
                    return true;
                } else {
                    return false;
                }
            } else {
                // A path that does not resolve to a tag schema with a TagInst passes this check.
                // Only a resolved tag of a non-integer base type is rejected.
                return true;
            }
        }

        /// <summary>
        /// Validation that message instance is unique.
        /// </summary>
        /// <param name="refTrigger">The existing trigger being edited, or null for a new trigger.</param>
        private void ValidateMsgId(Trigger refTrigger) {
            // The message instance ID is checked for uniqueness across the whole configuration
            // only for MESSAGE triggers. The trigger being edited is passed in so it does not
            // count against itself.
            if (m_editTrigger.Type == TriggerType.Event) {
                ValidateEventMsgInstIdVisitor msgInstVisitor = new ValidateEventMsgInstIdVisitor(refTrigger, m_editTrigger.MsgInstID);
                AppContainer.Config.accept(msgInstVisitor);
                if (!msgInstVisitor.IdIsUnique) {
                    throw new ValidationException("The message instance is not unique on this appliance.");
                }
            }
        }

        /// <summary>
        /// Establish composite command (used by the PLC adapter)
        /// </summary>
        /// <param name="compositeCmd"></param>
        /// <returns>EditCommand</returns>
        private EditCommand CreateCompositeCommand(CompositeEditCommand compositeCmd) {
            Dictionary<string, TagInst> tagInsts = new Dictionary<string, TagInst>();
            Dictionary<string, StructDef> structDefs = new Dictionary<string, StructDef>();

            try {
                // Collects into the two dictionaries the local struct definitions and tag
                // instances the trigger's tag references need but that do not exist yet.
                m_editTrigger.CreateTagGroupAndResolveTagReferences(AppContainer.Config, tagInsts, structDefs);
            } catch (ValidationException e) {
                // The inner validation message is kept, with a prefix that names the trigger edit
                // as its context.
                throw new ValidationException("Validation Error while editing trigger:\n" + e.Message);
            }

            // Every struct definition gathered here must be new to its parent. One that already
            // exists there aborts the whole apply with InvalidObjectException.
            foreach (KeyValuePair<string, StructDef> pair in structDefs) {
                if (pair.Value.Parent.StructDefs.Contains(pair.Value.Name)) {
                    throw new InvalidObjectException();
                }

                CreateStructDefCommand createStructCmd
                    = new CreateStructDefCommand(AppContainer.Config.ConfigVersion, pair.Value.Parent.Name, pair.Value);
                compositeCmd.AddCommand(createStructCmd);
            }

            foreach (KeyValuePair<string, TagInst> pair in tagInsts) {
                if (pair.Value.Parent.TagInsts.Contains(pair.Value.Name)) {
                    throw new InvalidObjectException();
                }

                CreateTagInstCommand createTagInstCmd
                    = new CreateTagInstCommand(AppContainer.Config.ConfigVersion, pair.Value.Parent.Name, pair.Value);
                compositeCmd.AddCommand(createTagInstCmd);
            }
            return compositeCmd;
        }
        
        /// <summary>
        /// After the Edit command has been applied successfully, perform any necessary
        /// actions.  This is only called if ApplyChanges returns a non-null reference.
        /// <returns>A List of the Locks for all objects whose locks need to be released.</returns>
        /// </summary>
        public List<Lock> ApplyChangesComplete() {
            // The name and path are read from the working copy first, because the next line
            // replaces the working copy with the trigger now stored in the adapter under that
            // name.
            m_triggerName = m_editTrigger.Name;
            m_triggerPath = m_editTrigger.Path;
            m_editTrigger = (PLCTrigger)m_adapter.Triggers[m_triggerName];
            DataContext = m_editTrigger;

            logSettings.InitializeContents(m_editTrigger.LogSettings, LogType.TX_TRIGGER);

            // Need to check for and close log content in case log off -> log on changed
            if (m_editTrigger.LogSettings == null) {
                List<ViewPane> paneList
                    = AppContainer.layout.FindPanes(typeof(LogContent),
                        LogContent.CreateKeyContent(LogType.TX_TRIGGER, m_editTrigger.Path))
                        as List<ViewPane>;

                if (paneList != null)
                    foreach (ViewPane p in paneList)
                        p.Close(true);
            }
                
            if (m_host != null)
                m_host.Title = "Trigger: " + m_triggerPath;

            return m_locks;
        }

        /// <summary>
        /// Cancel any changes the user has made and reset the content.
        /// <returns>A List of the Locks for all objects whose locks need to be released.</returns>
        /// </summary>
        public List<Lock> CancelChanges() {
            // Drops the working copy and goes back to the adapter's stored trigger, found by the
            // name recorded when the pane was loaded.
            m_editTrigger = (PLCTrigger)m_adapter.Triggers[m_triggerName];
            DataContext = m_editTrigger;

            logSettings.InitializeContents(m_editTrigger.LogSettings, LogType.TX_TRIGGER);

            return m_locks;
        }

        /// <summary>
        /// Set the focus on the first GUI element to edit.
        /// </summary>
        public void GetObjectFocus() {
            name.Focus();
            name.SelectAll();
        }
        /// <summary>
        /// Returns help id, in this situation for Trigger content 
        /// </summary>
        /// <returns></returns>
        public int GetContextHelpID() {
            return SELLELIN.HelpInterface.ContextIDs.Automation_Trigger;
        }

        /// <summary>
        /// Export the configuration element in serialized form.
        /// </summary>
        /// <param name="xmlDoc">The XmlDocument object to be used for element creation.</param>
        /// <returns>An XML element.</returns>
        public XmlElement ExportEditableObject(XmlDocument xmlDoc) {
            return m_editTrigger.Export(xmlDoc);
        }

        /// <summary>
        /// Check that the fields are valid.
        /// </summary>
        /// <param name="msg">A string to log exceptions within.</param>
        /// <returns>Whether the fields are valid.</returns>
        private bool IsInvalidFields(out string msg) {
            BindingExpression name_be = name.GetBindingExpression(TextBox.TextProperty);
            // The name is checked first. On an error the field is focused and its error text is
            // returned.
            if (name_be.HasError) {
                name.SelectAll();
                name.Focus();
                msg = name_be.ValidationError.ErrorContent.ToString();
                return true;
            }

            // Only the fields of the current trigger type are checked. For example, a bad scan
            // period does not block a scheduled trigger.
            switch(m_editTrigger.Type) {
            case TriggerType.Periodic:
                BindingExpression streamTimer_be = scanPeriod.GetBindingExpression(TextBox.TextProperty);
                if (streamTimer_be.HasError) {
                    scanPeriod.SelectAll();
                    scanPeriod.Focus();
                    msg = "Scan period field contains an invalid value\n" + 
                        streamTimer_be.ValidationError.ErrorContent.ToString();
                    return true;
                }
                break;
            case TriggerType.Scheduled:
                foreach (object item in ScheduleContainer.Items) {
                    // The items are the trigger's ScheduledPeriods; each one's control is its container's child.
                    DependencyObject container = ScheduleContainer.ItemContainerGenerator.ContainerFromItem(item);
                    ScheduledPeriodControl scheduledPeriod = (container != null && System.Windows.Media.VisualTreeHelper.GetChildrenCount(container) > 0)
                        ? System.Windows.Media.VisualTreeHelper.GetChild(container, 0) as ScheduledPeriodControl : null;
                    if ((scheduledPeriod != null) && !scheduledPeriod.IsValid(out msg)) {
                        return true;
                    }
                }
                break;
            case TriggerType.Event:
                // An event trigger needs a controller chosen as its source.
                if (string.IsNullOrEmpty(ctrlName.Text)) { 
                    msg = "You must configure and select a controller as the source of this event.";
                    return true;
                }
                BindingExpression msgInst_be = msgInst.GetBindingExpression(TextBox.TextProperty);
                if (msgInst_be.HasError) {
                    msgInst.SelectAll();
                    msgInst.Focus();
                    msg = "Message instance field contains an invalid value.\n" + msgInst_be.ValidationError.ErrorContent.ToString();
                    return true;
                }
                break;
            }

            if (logSettings.IsInvalidFields(out msg)) {
                return true;
            }

            // The message is set on success too, because the out parameter must always be
            // assigned.
            msg = "Validation successful.";
            return false;
        }

        /// <summary>
        /// Retrieve the key content for this presentation. This is Trigger path at the moment.
        /// </summary>
        /// <returns>An array of strings to be compared by IEditContent.Equals</returns>
        public string[] GetKeyContent() {
            // The key is the trigger path alone. Two panes with the same path count as the same
            // content.
            return new string[] { m_triggerPath };
        }

        /// <summary>
        /// Create key content for PLC Trigger content
        /// </summary>
        /// <param name="triggerPath">path to the Trigger</param>
        /// <returns>key content in a string array</returns>
        public static string[] CreateKeyContent(string triggerPath) {
            return new string[] { triggerPath };
        }

        /// <summary>
        /// Export the configuration element in serialized form.
        /// </summary>
        /// <param name="doc">The XmlDocument object to be used for element creation.</param>
        /// <returns>An XML element.</returns>
        public override XmlElement Export(XmlDocument doc) {
            XmlElement elem = doc.CreateElement("PLCTriggerEditContent");
            // Only the trigger path is saved. Import rebuilds the pane from it through
            // InitializeContent.
            elem.SetAttribute("Trigger", m_triggerPath);
            return elem;
        }

        /// <summary>
        /// Import an XML element containing the serialized data of the configuration element associated with this
        /// content.
        /// </summary>
        /// <param name="elem">An XML element containing serialized data.</param>
        public void Import(XmlElement elem) {
            try {
                InitializeContent(elem.GetAttribute("Trigger"));
            } catch (Exception e) {
                // Any failure while restoring is reported as an XML format error, with the cause
                // kept as the inner exception.
                throw new XmlException("Unexpected XML format at PLCTriggerEditContent.Import(XmlElement)", e);
            }
        }

        #region MessagePathLink events

        private void Cmd_CanExecuteNewLink(object sender, CanExecuteRoutedEventArgs e) {
            if (ReadOnly) {
                e.CanExecute = false;
                // The result is marked handled and routing stops here, so no outer binding can
                // enable these commands.
                e.ContinueRouting = false;
                e.Handled = true;
            } else {
                e.CanExecute = true;
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }

        private void Cmd_CanExecuteEditLink(object sender, CanExecuteRoutedEventArgs e) {
            if (ReadOnly) {
                e.CanExecute = false;
                e.ContinueRouting = false;
                e.Handled = true;
            } else {
                // Edit needs exactly one selected link. Delete accepts one or more.
                if (messagePathLinks != null && messagePathLinks.SelectedItems.Count == 1) {
                    e.CanExecute = true;
                    e.ContinueRouting = false;
                    e.Handled = true;
                } else {
                    e.CanExecute = false;
                    e.ContinueRouting = false;
                    e.Handled = true;
                }
            }
        }

        private void Cmd_CanExecuteDeleteLink(object sender, CanExecuteRoutedEventArgs e) {
            if (ReadOnly) {
                e.CanExecute = false;
                e.ContinueRouting = false;
                e.Handled = true;
            } else {
                if (messagePathLinks != null && messagePathLinks.SelectedItems.Count > 0) {
                    e.CanExecute = true;
                    e.ContinueRouting = false;
                    e.Handled = true;
                } else {
                    e.CanExecute = false;
                    e.ContinueRouting = false;
                    e.Handled = true;
                }
            }
        }

        private void OnNewMessagePathLink(object sender, RoutedEventArgs e) {
            NewMessagePathLink();
        }

        private void NewMessagePathLink() {
            if (m_readonly) {
                return;
            }
            // This flag decides how CompleteMessagePathLinkEdit and ValidateMessagePathName treat
            // the link being edited.
            m_bNewMessagePathLink = true;
            m_editMessagePathLink = new CMessagePathLink("", EHandshakeMode.disabled, "");

            // Get all Message Paths in this project
            ArrayList messagePathList = new ArrayList();
            // The names of all message paths in the trigger's project are offered as choices.
            foreach (MessagePath messagePath in m_editTrigger.Adapter.Project.MessagePaths) {
                messagePathList.Add(messagePath.Name);
            }
            m_editMessagePathLink.ProjectName = AppContainer.Project.Name;

            // Create a new Message Path Link dialog
            mplEdit = new MessagePathLink(this);
            mplEdit.projectName = m_editTrigger.Adapter.Project.Name;
            mplEdit.trigger = m_editTrigger;
            mplEditPane = new ViewPane();
            mplEditPane.Title = "New Message Path Link";
            mplEditPane.Content = mplEdit;
            mplEdit.Host = mplEditPane;
            mplEdit.originalPath = "";

            // Initialize the dialog
            mplEdit.messagePathPath.ItemsSource = messagePathList;
            mplEdit.InitializeContent(m_editMessagePathLink, true, true);
            Vector v = VisualUtility.GetOffset(m_host, messagePathLinks);
            mplEditPane.XOffset = (m_host.XOffset + v.X);
            // A new-link pane is placed one list height below the host's top, not centred on the
            // list.
            mplEditPane.YOffset = (m_host.YOffset + messagePathLinks.ActualHeight);
            AppContainer.layout.AddPaneWithoutPositioning(mplEditPane);
            m_host.OpenModalChild(mplEditPane);
            mplEdit.messagePathPath.Focus();
        }

        private void OnEditMessagePathLink(object sender, RoutedEventArgs e) {
            EditMessagePathLink();
        }

        private void messagePath_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            // Only a double-click on a cell's text opens the editor. Clicks on empty space or
            // headers do nothing.
            if (e.OriginalSource is TextBlock) {
                EditMessagePathLink();
            }
        }

        private void EditMessagePathLink() {
            if (m_readonly) {
                return;
            }
            if (messagePathLinks.SelectedItems.Count == 0) {
                AppContainer.ShowMessageBox("There are no Message Path Links selected to edit.", "Informational");
                return;
            } else if (messagePathLinks.SelectedItems.Count > 1) {
                AppContainer.ShowMessageBox("Multiple Message Path Links are selected.\nYou must select a single Message Path Link to edit.", "Error");
                return;
            }

            m_bNewMessagePathLink = false;
            CMessagePathLink mplOrig = messagePathLinks.SelectedItems[0] as CMessagePathLink;
            // The dialog edits a copy. The selected link is changed only when
            // CompleteMessagePathLinkEdit runs.
            m_editMessagePathLink = new CMessagePathLink(mplOrig.MessagePathPath, mplOrig.HandshakeMode, mplOrig.StatusTagName);
            m_editMessagePathLink.MessagePath = mplOrig.MessagePath;

            // Get all Message Paths in this project
            ArrayList messagePathList = new ArrayList();
            foreach (MessagePath messagePath in m_editTrigger.Adapter.Project.MessagePaths) {
                messagePathList.Add(messagePath.Name);
            }
            m_editMessagePathLink.ProjectName = AppContainer.Project.Name;

            // Create a new Message Path Link dialog
            mplEdit = new MessagePathLink(this);
            mplEdit.projectName = m_editTrigger.Adapter.Project.Name;
            mplEdit.trigger = m_editTrigger;
            mplEditPane = new ViewPane();
            mplEditPane.Title = "Edit Message Path Link";
            mplEditPane.Content = mplEdit;
            mplEdit.Host = mplEditPane;
            mplEdit.originalPath = mplOrig.MessagePathPath;

            // Initialize the dialog
            mplEdit.messagePathPath.ItemsSource = messagePathList;
            mplEdit.InitializeContent(m_editMessagePathLink, true, true);
            // The pane is measured first so DesiredSize.Height holds a real value for the centring
            // below.
            mplEditPane.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Vector v = VisualUtility.GetOffset(m_host, messagePathLinks);
            mplEditPane.XOffset = m_host.XOffset + v.X;
            // Centres the edit pane on the link list. Example: host YOffset 100, list offset 200,
            // pane height 80 and list height 120 give 100 + 200 - 40 + 60 = 320.
            mplEditPane.YOffset = m_host.YOffset + v.Y - mplEditPane.DesiredSize.Height / 2 + messagePathLinks.ActualHeight / 2;
            AppContainer.layout.AddPaneWithoutPositioning(mplEditPane);
            m_host.OpenModalChild(mplEditPane);
            mplEdit.messagePathPath.Focus();
        }

        public void CompleteMessagePathLinkEdit() {
            if (m_bNewMessagePathLink) {
                // Resolve the selected message path
                int selectedIndex = messagePathLinks.SelectedIndex;
                // The chosen path is resolved to its MessagePath object before the link is stored.
                m_editMessagePathLink.MessagePath = AppContainer.Config.ResolveMessagePath(m_editMessagePathLink.MessagePathPath);

                // add the link to the list of Message Path Links for this Trigger
                if (selectedIndex == -1) {
                    m_editTrigger.MessagePathLinks.Add(m_editMessagePathLink);
                } else {
                    // With a row selected, the new link goes in at that index, ahead of the
                    // selected link. With no selection (-1) it is added at the end.
                    m_editTrigger.MessagePathLinks.Insert(selectedIndex, m_editMessagePathLink);
                }
                m_editMessagePathLink = null;
            } else {
                // An edited link is updated in place rather than replaced, so it keeps its
                // position in the list.
                CMessagePathLink persistent = messagePathLinks.SelectedItems[0] as CMessagePathLink;

                m_editMessagePathLink.MessagePath = AppContainer.Config.ResolveMessagePath(m_editMessagePathLink.MessagePathPath);
                persistent.MessagePath = m_editMessagePathLink.MessagePath;
                persistent.MessagePathPath = m_editMessagePathLink.MessagePathPath;
                persistent.HandshakeMode = m_editMessagePathLink.HandshakeMode;
                persistent.StatusTagName = m_editMessagePathLink.StatusTagName;
            }
            // Clearing the pane references tells Unloaded there is no open link pane left to
            // close.
            mplEdit = null;
            mplEditPane = null;
        }

        public void CancelMessagePathLinkEdit() {
            mplEdit = null;
            mplEditPane = null;
        }

        public bool ValidateMessagePathName(string path, out string errorMessage) {
            // semantic check; message path valid in the configuration
            MessagePath mp = AppContainer.Config.ResolveMessagePath(path);
            if (mp == null) {
                errorMessage = "The selected Message Path does not exist in the configuration.";
                return false;
            }

            // semantic check; one link per message path
            // if this is a new link, make sure the path is not already linked
            // otherwise, exclude the currently selected link from the check

            for (int i = 0; i < m_editTrigger.MessagePathLinks.Count; i++) {
                // A new link is checked against every existing link. When editing, the selected
                // row is skipped so the link being edited does not clash with its own current
                // path.
                if ((m_bNewMessagePathLink || (messagePathLinks.SelectedIndex != i))) {
                    if (path == m_editTrigger.MessagePathLinks[i].MessagePathPath) {
                        errorMessage = "The selected Message Path is already linked to this trigger.";
                        return false;
                    }
                }
            }

            errorMessage = "";
            return true;
        }

        private void OnDeleteMessagePathLink(object sender, RoutedEventArgs e) {
            DeleteMessagePathLink();
        }

        private void DeleteMessagePathLink() {
            if (m_readonly) {
                return;
            }
            if (messagePathLinks.SelectedItems.Count == 0) {
                AppContainer.ShowMessageBox("There are no Message Path Links selected to delete.",
                                                    "Informational");
                return;
            } else if (messagePathLinks.SelectedItems.Count > 1) { // multiple Message Paths selected
                if (AppContainer.ShowMessageBox("Are you sure you want to delete the selected Message Path Links?",
                                                    "Warning", MessageBoxButton.OKCancel) == MessageBoxResult.OK) {
                    // Each removal from the trigger's link collection also drops that item from
                    // SelectedItems, so this loop drains the selection one item at a time. A
                    // foreach over SelectedItems would be iterating a collection that changes
                    // under it.
                    while (messagePathLinks.SelectedItems.Count > 0) {
                        CMessagePathLink mpl = messagePathLinks.SelectedItems[0] as CMessagePathLink;
                        m_editTrigger.MessagePathLinks.Remove(mpl);
                    }
                }
            } else {    // single Message Path selected
                CMessagePathLink mpl = messagePathLinks.SelectedItems[0] as CMessagePathLink;
                if (AppContainer.ShowMessageBox("Are you sure you want to delete the link to " +
                    mpl.MessagePathPath + "?", "Warning", MessageBoxButton.OKCancel) == MessageBoxResult.OK) {
                    m_editTrigger.MessagePathLinks.Remove(mpl);
                }
            }
        }
    
        private void OnOpenMessagePathPane(object sender, RoutedEventArgs e) {
            if (messagePathLinks.SelectedItems.Count == 0) {
                AppContainer.ShowMessageBox("There are no Message Paths selected to open.", "Informational");
                return;
            } else if (messagePathLinks.SelectedItems.Count > 1) {
                AppContainer.ShowMessageBox("Multiple Message Paths are selected.\nYou must select a single Message Path to open.", "Informational");
                return;
            }

            CMessagePathLink mpl = messagePathLinks.SelectedItems[0] as CMessagePathLink;
            AppContainer.layout.OpenMessagePathPane(mpl.MessagePathPath, true);
        }
        #endregion

        /// <summary>
        /// Actions for "task-new" button on top
        /// </summary>
        public override void PerformNewCmd() {
            // The toolbar's new and delete buttons act on message path links, through the handlers
            // set in the constructor.
            if (m_newHander != null)
                m_newHander();
        }

        /// <summary>
        /// Actions for "task-delete" button on top
        /// </summary>
        public override void PerformDeleteCmd() {
            if (m_deleteHandler != null)
                m_deleteHandler();
        }

        /// <summary>
        /// Open the automation tag list.
        /// </summary>
        private void OpenTagList(object sender, RoutedEventArgs e) {
            AppContainer.layout.OpenAutomationSchema(OpenTagListButton);
        }

        private void AddSchedule_Click(object sender, RoutedEventArgs e) {
            // A new schedule starts with ScheduledPeriod defaults and shows up through the
            // Schedules binding.
            m_editTrigger.Schedules.Add(new ScheduledPeriod());
        }

        private void ScheduledPeriodControl_Remove(object sender, RoutedEventArgs e) {
            // Each schedule control's DataContext is its ScheduledPeriod, so removing that object
            // from the trigger removes the row.
            ScheduledPeriod sp = (sender as ScheduledPeriodControl).DataContext as ScheduledPeriod;
            if (sp != null) {
                m_editTrigger.Schedules.Remove(sp);
            }
        }

        private void OpenPLC_Click(object sender, RoutedEventArgs e) {
            AppContainer.layout.OpenPLCAdapterPane();
        }

        private void condition_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.AddedItems.Count == 0) {
                return;
            }
            // The item's display text is parsed as the enum name, ignoring case. The ComboBox
            // entries must therefore keep matching TriggerCondition names.
            string content = (e.AddedItems[0] as ComboBoxItem).Content as string;
            TriggerCondition condition = (TriggerCondition)Enum.Parse(typeof(TriggerCondition), content, true);
            switch (condition) {
            case TriggerCondition.NEQ:
            case TriggerCondition.EQ:
            case TriggerCondition.GT:
            case TriggerCondition.GTE:
            case TriggerCondition.LT:
            case TriggerCondition.LTE:
            case TriggerCondition.ENEQ:
            case TriggerCondition.EEQ:
            case TriggerCondition.EGT:
            case TriggerCondition.EGTE:
            case TriggerCondition.ELT:
            case TriggerCondition.ELTE:
                ToleranceInfo.Visibility = Visibility.Visible;
                break;
            case TriggerCondition.NEVER:
            case TriggerCondition.BAND:
            case TriggerCondition.EBAND:
                ToleranceInfo.Visibility = Visibility.Collapsed;
                break;
            case TriggerCondition.CHANGE:
                // For CHANGE, whether tolerance is shown depends on the type of the variable tag,
                // so it is worked out from the current Variable.
                SetChangeToleranceVisibility(m_editTrigger.Variable);
                break;
            }
        }

        private void SetChangeToleranceVisibility(string variable) {
            // Tolerance starts hidden. It is shown only for a scalar tag (no array dimensions) of
            // BOOL or an integer type.
            ToleranceInfo.Visibility = Visibility.Collapsed;
            if (!String.IsNullOrEmpty(variable)) {
                UITagSchema uiSch = AppContainer.Config.ResolveUISchema(variable, SchemaType.Automation) as UITagSchema;
                if (uiSch != null && uiSch.TagInst != null &&
                    (uiSch.TagInst.Type.ArrayDims == null || uiSch.TagInst.Type.ArrayDims.Length == 0)) {
                    Config.BaseType baseType = uiSch.TagInst.Type.BaseType;
                    if (baseType == Config.BaseType.BOOL || baseType == Config.BaseType.UINT8 ||
                        baseType == Config.BaseType.UINT16 || baseType == Config.BaseType.UINT32 || baseType == Config.BaseType.UINT64 ||
                        baseType == Config.BaseType.INT8 || baseType == Config.BaseType.INT16 || baseType == Config.BaseType.INT32 || baseType == Config.BaseType.INT64) {
                        ToleranceInfo.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        private void variable_SelectionChanged(object sender, RoutedEventArgs e) {
            // While the condition is CHANGE, the tolerance row is re-evaluated as the variable
            // text changes.
            if (m_editTrigger.Condition == TriggerCondition.CHANGE) {
                TextBox tb = sender as TextBox;
                SetChangeToleranceVisibility(tb.Text);
            }
        }

        /// <summary>
        /// Keep the trigger condition consistent with the trigger type. An event trigger always uses
        /// the event condition; a scheduled trigger cannot use edge conditions, so those are switched
        /// to their level counterparts.
        /// </summary>
        private void type_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Nothing is changed while read-only. Loading a trigger into a read-only pane must not
            // alter its condition.
            if (!m_readonly) {
                ComboBox cb = sender as ComboBox;
                // The check goes by the item's display text, so renaming "Event" or "Scheduled" in
                // the XAML changes this behaviour.
                string selectedType = (cb.SelectedValue as ComboBoxItem).Content.ToString();
                if (selectedType == "Event") {
                    m_editTrigger.Condition = TriggerCondition.CHANGE;
                } else if (selectedType == "Scheduled") {
                    // Only the edge conditions are mapped to their level forms. Level, EVENT,
                    // ALWAYS and CHANGE conditions are left as they are.
                    switch (m_editTrigger.Condition) {
                    case TriggerCondition.ENEQ:
                        m_editTrigger.Condition = TriggerCondition.NEQ;
                        break;
                    case TriggerCondition.EEQ:
                        m_editTrigger.Condition = TriggerCondition.EQ;
                        break;
                    case TriggerCondition.EGT:
                        m_editTrigger.Condition = TriggerCondition.GT;
                        break;
                    case TriggerCondition.EGTE:
                        m_editTrigger.Condition = TriggerCondition.GTE;
                        break;
                    case TriggerCondition.ELT:
                        m_editTrigger.Condition = TriggerCondition.LT;
                        break;
                    case TriggerCondition.ELTE:
                        m_editTrigger.Condition = TriggerCondition.LTE;
                        break;
                    case TriggerCondition.EBAND:
                        m_editTrigger.Condition = TriggerCondition.BAND;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handle the Click event for the Advanced button for Trigger settings:
        /// Display the dialog.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event args reference.</param>
        private void Advanced_Click(object sender, RoutedEventArgs e) {
            ViewPane host = new ViewPane();
            host.Title = "Advanced Trigger Settings";
            host.HorizontalAlignment = HorizontalAlignment.Left;
            host.VerticalAlignment = VerticalAlignment.Center;

            host.Serialize = false;
                host.Width = 345;

            m_advControl = new PLCAdvTrigControl();
            m_advControl.Host = host;
            m_advControl.Host.Closed += AdvancedDialog_Closed;
            host.Content = m_advControl;

            // The advanced dialog works on a clone. Values reach the working trigger only through
            // AdvancedDialog_Closed, and only when changes were accepted.
            m_advControl.Settings = (PLCTrigger)m_editTrigger.Clone();
            m_advControl.ReadOnly = ReadOnly;

            AppContainer.layout.AddPaneWithoutPositioning(m_advControl.Host);
            if (Host != null) {
                Vector v = VisualUtility.GetOffset(Host, Advanced);
                m_advControl.Host.HorizontalAlignment = HorizontalAlignment.Left;
                m_advControl.Host.VerticalAlignment = VerticalAlignment.Top;
                // The dialog starts shifted left by half its desired width. If that puts it off
                // screen, it falls back to the left edge, centred vertically.
                m_advControl.Host.XOffset = -0.5 * m_advControl.DesiredSize.Width;
                m_advControl.Host.YOffset = Host.YOffset + v.Y + m_advControl.DesiredSize.Height;
                m_advControl.UpdateLayout();
                if (m_advControl.Host.IsOnScreen == false) {
                    m_advControl.Host.XOffset = 0;
                    m_advControl.Host.YOffset = 0;
                    m_advControl.Host.HorizontalAlignment = HorizontalAlignment.Left;
                    m_advControl.Host.VerticalAlignment = VerticalAlignment.Center;
                }
                this.Host.OpenModalChild(m_advControl.Host);
            }
        }

        private void AdvancedDialog_Closed(object sender, RoutedEventArgs e) {
            if (m_advControl.ChangesAccepted == true) {
                if (m_editTrigger.Type == TriggerType.Periodic) {
                    // The UI scan timer is not editable in scheduled triggers, so it's not loaded
                    // there and should not be updated. Everywhere within the schedule, the run timer
                    // (ExeTimer) is used instead, which we do update here.
                    m_editTrigger.ScanTimer = m_advControl.Settings.ScanTimer;
                }
                // ExeTimer is copied for every trigger type. ScanTimer is copied only for periodic
                // triggers.
                m_editTrigger.ExeTimer = m_advControl.Settings.ExeTimer;
            }
        }
    }
}
