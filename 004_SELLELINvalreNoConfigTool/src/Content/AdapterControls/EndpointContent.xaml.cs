/*
 * Edits a single adapter endpoint: it creates a new one under an adapter or changes an existing
 * one, and turns the edits into one undoable edit command. InitializeNewContent or
 * InitializeContent picks the endpoint type and its adapter-specific custom control, after a
 * license check. Setting ReadOnly to false then builds the object being edited: a clone of the
 * live endpoint, or a fresh one from the factory. ApplyChanges validates every section and returns
 * a composite command that creates any needed struct defs and tag insts before the endpoint
 * command. ApplyChangesComplete and CancelChanges then rebind to the endpoint held in the
 * configuration. Drop targets on the three tag boxes accept a tag path dragged from the automation
 * schema.
 */
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using static SELLELIN.Tools.DragDropUtility;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.InterfaceControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class EndpointContent : ConfigToolContent, IEditableContent
    {

        /// <summary>
        /// Path of the endpoint in the configuration. It stays null while a new endpoint is being
        /// created, and ApplyChanges uses that null or empty value to choose a create command over
        /// an edit command.
        /// </summary>
        private string m_endpointPath = null;
        /// <summary>
        /// Name the endpoint had when it was loaded or last applied; ApplyChanges compares it with
        /// the edited name to detect a rename that must be carried into dependents.
        /// </summary>
        private string m_endpointName = null;
        /// <summary>
        /// Type string chosen by InitType from the adapter class; it is passed to the factory when
        /// a new endpoint is built and selects the help topic.
        /// </summary>
        private string m_endpointType = null;
        /// <summary>
        /// Object bound as DataContext. While editing it is a clone or a new factory object; after
        /// apply or cancel it is the endpoint resolved from the configuration again.
        /// </summary>
        private Endpoint m_editEndpoint = null;
        private Adapter m_parent = null;
        private EditDialog m_editDlg;
        /// <summary>
        /// Filled by AcquireLocks with one endpoint lock; its first entry is moved to UI-managed
        /// locks by the edit command, and apply and cancel hand the list back.
        /// </summary>
        private List<Lock> m_locks;
        /// <summary>
        /// Adapter-specific control placed in customContentHolder by InitType; it is null for
        /// database adapters that have no extra control.
        /// </summary>
        private ICustomContent m_customContent = null;
        /// <summary>
        /// Control shown in the Advanced pane; it is kept here so that AdvancedDialog_Closed can
        /// read back its settings.
        /// </summary>
        private AdvEndpointControl m_advControl;

        public EditDialog EditDlg
        {
            get { return m_editDlg; }
            set { m_editDlg = value; }
        }

        public string EndpointPath
        {
            get { return m_endpointPath; }
        }

        public EndpointContent()
        {
            // The content is available in both offline and online projects because the two flags
            // are combined.
            DisplayScope = Layout.ProjectType.BF_OFFLINE | Layout.ProjectType.BF_ONLINE;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Each subscription is checked first, so the handlers are not registered twice if the
            // control is loaded again.
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(statusTag, typeof(SchemaDragObj)))
            {
                AppContainer.dragDropManager.SubscribeDrop(statusTag, typeof(SchemaDragObj), OnTagDrop);
            }
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(advStatusTag, typeof(SchemaDragObj)))
            {
                AppContainer.dragDropManager.SubscribeDrop(advStatusTag, typeof(SchemaDragObj), OnAdvStatusTagDrop);
            }
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(resetStatsTag, typeof(SchemaDragObj)))
            {
                AppContainer.dragDropManager.SubscribeDrop(resetStatsTag, typeof(SchemaDragObj), OnResetStatsTagDrop);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The drop handlers are removed on unload, so the manager holds no references to a
            // control that is no longer shown.
            AppContainer.dragDropManager.UnsubscribeDrop(statusTag);
            AppContainer.dragDropManager.UnsubscribeDrop(advStatusTag);
            AppContainer.dragDropManager.UnsubscribeDrop(resetStatsTag);
        }

        public void OnTagDrop(DropArgs args)
        {
            // The drop target is the TextBox that was subscribed in UserControl_Loaded, and the
            // dragged data must be a schema selection.
            TextBox box = ((DragArgs)args).SubscribedElement as TextBox;
            SchemaDragObj obj = args.Data as SchemaDragObj;
            // The drop takes only one tag
            if (box != null && obj != null && obj.ParentSchema is UIAutomationSchema && obj.Entries.Any())
            {
                // Only the first entry is used, even when several tags are dragged; the rest are
                // ignored.
                string fullPath = obj.Entries[0].Name;
                // Validate tag path
                string msg;
                if (!ProjectEditorUtil.ValidateStatusTag(fullPath, out msg))
                {
                    AppContainer.ShowMessageBox(msg, "Invalid Basic Status Tag");
                    return;
                }

                // The box is filled only after validation succeeds; a failed check shows a message
                // and leaves the existing text unchanged.
                box.Text = fullPath;
                box.Focus();
            }
        }

        public void OnAdvStatusTagDrop(DropArgs args)
        {
            TextBox box = ((DragArgs)args).SubscribedElement as TextBox;
            SchemaDragObj obj = args.Data as SchemaDragObj;
            // The drop takes only one tag
            if (box != null && obj != null && obj.ParentSchema is UIAutomationSchema && obj.Entries.Any())
            {
                string fullPath = obj.Entries[0].Name;
                // Validate tag path
                string msg;
                DevInst inst;
                // The path is resolved through the configuration to its tag inst, and then checked
                // against the rules for an advanced status tag. The resolved DevInst output is not
                // used here.
                if (!Endpoint.ValidateAdvStatusTag(((AppContainer.Config.validateTag(fullPath, out inst)).Data as MbrTag).TagInst, out msg))
                {
                    AppContainer.ShowMessageBox(msg, "Invalid Advanced Status Tag");
                    return;
                }

                box.Text = fullPath;
                box.Focus();
            }
        }

        public void OnResetStatsTagDrop(DropArgs args)
        {
            TextBox box = ((DragArgs)args).SubscribedElement as TextBox;
            SchemaDragObj obj = args.Data as SchemaDragObj;
            // The drop takes only one tag
            if (box != null && obj != null && obj.ParentSchema is UIAutomationSchema && obj.Entries.Any())
            {
                string fullPath = obj.Entries[0].Name;
                // Validate tag path
                string msg;
                DevInst inst;
                // Uses the same resolution as the advanced status drop, but checks the tag against
                // the reset-stats rules.
                if (!Endpoint.ValidateResetStatsTag(((AppContainer.Config.validateTag(fullPath, out inst)).Data as MbrTag).TagInst, out msg))
                {
                    AppContainer.ShowMessageBox(msg, "Invalid Reset Stats Tag");
                    return;
                }

                box.Text = fullPath;
                box.Focus();
            }
        }

        /// <summary>
        /// Prepares the control to create a new endpoint under the given adapter. It returns false
        /// when the adapter's endpoint type is not licensed, and the caller should then not show
        /// the content.
        /// </summary>
        public bool InitializeNewContent(Adapter parent)
        {
            // Appliances older than 1.0.19 get a log settings control with no command handler or
            // comm client.
            if (AppContainer.CurAppliance.VersionLessThan(1, 0, 19))
            {
                logSettings.InitCommClient(null, null);
            }
            else
            {
                logSettings.InitCommClient(AppContainer.editCommandHandler, AppContainer.commClient);
            }
            m_parent = parent;

            // A license failure stops here, before any endpoint state is cleared.
            if (!InitType(parent))
                return false;

            // Clearing the path, name and object marks the content as new. The edit object itself
            // is built later, when ReadOnly is set to false.
            m_endpointPath = null;
            m_endpointName = null;
            m_editEndpoint = null;
            this.DataContext = null;
            return true;
        }

        public bool InitializeContent(string path)
        {
            // An unknown path resolves to null, which makes the overload below throw
            // ArgumentNullException.
            return InitializeContent(AppContainer.Config.ResolveEndpoint(path));
        }

        /// <summary>
        /// Loads an existing endpoint for viewing. It returns false on a license failure and throws
        /// ArgumentNullException when the endpoint is null.
        /// </summary>
        public bool InitializeContent(Endpoint endpoint)
        {
            if (AppContainer.CurAppliance.VersionLessThan(1, 0, 19))
            {
                logSettings.InitCommClient(null, null);
            }
            else
            {
                logSettings.InitCommClient(AppContainer.editCommandHandler, AppContainer.commClient);
            }
            if (endpoint != null)
            {
                m_parent = endpoint.Adapter;

                if (!InitType(endpoint.Adapter))
                    return false;

                m_endpointPath = endpoint.Path;
                m_endpointName = endpoint.Name;
                m_editEndpoint = endpoint;
                // Binding the live endpoint is fine here because the content starts read-only;
                // editing switches the binding to a clone.
                this.DataContext = endpoint;

                // Setup the log settings
                logSettings.InitializeContents(m_editEndpoint.LogSettings, LogType.TX_ENDPOINT);
                failoverSettings.InitializeContents(endpoint, m_editEndpoint.FailoverSettings);
                failoverSettings.MyEndpoint = endpoint;
                sfqSettings.InitializeContents(m_editEndpoint.SFQSettings);

                // The custom control is loaded last, so that it sees the endpoint after the shared
                // sections are set up.
                UpdateCustomContent();
                return true;
            }
            else
                throw new ArgumentNullException("endpoint");
        }

        /// <summary>
        /// Maps the adapter's class to an endpoint type string, checks the matching license and,
        /// for most adapter kinds, adds the type-specific control to customContentHolder. It
        /// returns false only when a license check fails. An adapter that matches no branch leaves
        /// the type unchanged and still returns true.
        /// </summary>
        private bool InitType(Adapter parent)
        {
            // Add the content
            if (parent is MsSqlAdapter)
            {
                // The database adapter branches set only the type string and add no custom
                // control.
                if (!AppContainer.LicenseActivation.IsMSSQLLicensed(true))
                    return false;

                m_endpointType = "MsSqlEndpoint";
            }
            else if (parent is OracleAdapter)
            {
                if (!AppContainer.LicenseActivation.IsOracleLicensed(true))
                    return false;

                m_endpointType = "OracleEndpoint";
            }
            else if (parent is MySqlAdapter)
            {
                if (!AppContainer.LicenseActivation.IsMySQLLicensed(true))
                    return false;

                m_endpointType = "MySqlEndpoint";
            }
            else if (parent is PostgreSqlAdapter)
            {
                if (!AppContainer.LicenseActivation.IsPostgreSqlLicensed(true))
                    return false;

                m_endpointType = "PostgreSqlEndpoint";
            }
            else if (parent is AccessAdapter)
            {
                if (!AppContainer.LicenseActivation.IsAccessLicensed(true))
                    return false;

                m_endpointType = "AccessEndpoint";
            }
            else if (parent is JmsAdapter)
            {
                m_endpointType = "JmsEndpoint";
                // In these branches the type string is set before the license check, so it stays
                // set even when false is returned.
                if (!AppContainer.LicenseActivation.IsJMSLicensed(true))
                    return false;

                // The custom control receives the same host pane as this content, so that it can
                // open dialogs from it.
                JMSEndpointControl control = new JMSEndpointControl();
                control.Host = this.Host;
                customContentHolder.Children.Add(control);
                m_customContent = control;
                customContentHolder.Visibility = Visibility.Visible;
            }
            else if (parent is JmsOWLAdapter)
            {
                m_endpointType = "JmsOWLEndpoint";
                if (!AppContainer.LicenseActivation.IsJMSOWLLicensed(true))
                    return false;

                JMSOWLEndpointControl control = new JMSOWLEndpointControl();
                control.Host = this.Host;
                customContentHolder.Children.Add(control);
                m_customContent = control;
                customContentHolder.Visibility = Visibility.Visible;
            }
            else if (parent is JmsAMQAdapter)
            {
                m_endpointType = "JmsAMQEndpoint";
                if (!AppContainer.LicenseActivation.IsJMSAMQLicensed(true))
                    return false;

                JMSAMQEndpointControl control = new JMSAMQEndpointControl();
                control.Host = this.Host;
                customContentHolder.Children.Add(control);
                m_customContent = control;
                customContentHolder.Visibility = Visibility.Visible;
            }
            else if (parent is JmsXMSAdapter)
            {
                m_endpointType = "JmsXMSEndpoint";
                if (!AppContainer.LicenseActivation.IsJMSXMSLicensed(true))
                    return false;

                JMSXMSEndpointControl control = new JMSXMSEndpointControl();
                control.Host = this.Host;
                customContentHolder.Children.Add(control);
                m_customContent = control;
                customContentHolder.Visibility = Visibility.Visible;
            }
            else if (parent is WmqAdapter)
            {
                m_endpointType = "WmqEndpoint";
                if (!AppContainer.LicenseActivation.IsWMQLicensed(true))
                    return false;

                WMQEndpointControl control = new WMQEndpointControl();
                control.Host = this.Host;
                customContentHolder.Children.Add(control);
                m_customContent = control;
                customContentHolder.Visibility = Visibility.Visible;
                // For WMQ and MQTT endpoints the Advanced button is hidden.
                Advanced.Visibility = Visibility.Collapsed;
            }
            else if (parent is MqttAdapter)
            {
                m_endpointType = "MqttEndpoint";
                if (!AppContainer.LicenseActivation.IsMqttLicensed(true))
                    return false;

                MqttEndpointControl control = new MqttEndpointControl();
                control.Host = this.Host;
                customContentHolder.Children.Add(control);
                m_customContent = control;
                customContentHolder.Visibility = Visibility.Visible;
                Advanced.Visibility = Visibility.Collapsed;
            }
            else if (parent is MsMqAdapter)
            {
                m_endpointType = "MsMqEndpoint";
                if (!AppContainer.LicenseActivation.IsMSMQLicensed(true))
                    return false;

                MSMQEndpointControl control = new MSMQEndpointControl();
                control.Host = this.Host;
                customContentHolder.Children.Add(control);
                m_customContent = control;
                customContentHolder.Visibility = Visibility.Visible;
            }
            else if (parent is TCPAdapter)
            {
                m_endpointType = "TCPEndpoint";
                if (!AppContainer.LicenseActivation.IsTCPLicensed(true))
                    return false;

                TCPEndpointControl control = new TCPEndpointControl();
                control.Host = this.Host;
                customContentHolder.Children.Add(control);
                m_customContent = control;
                customContentHolder.Visibility = Visibility.Visible;
            }
            else if (parent is WSClientAdapter)
            {
                m_endpointType = "WSClientEndpoint";
                if (!AppContainer.LicenseActivation.IsWSClientLicensed(true))
                    return false;

                WSClientEndpointControl control = new WSClientEndpointControl();
                control.Host = this.Host;
                customContentHolder.Children.Add(control);
                m_customContent = control;
                customContentHolder.Visibility = Visibility.Visible;
            }
            else if (parent is RESTWSClientAdapter)
            {
                m_endpointType = "RESTWSClientEndpoint";
                if (!AppContainer.LicenseActivation.IsRESTWSClientLicensed(true))
                    return false;

                RESTWSClientEndpointControl control = new RESTWSClientEndpointControl();
                control.Host = this.Host;
                customContentHolder.Children.Add(control);
                m_customContent = control;
                customContentHolder.Visibility = Visibility.Visible;
            }
            else if (parent is RESTClientAdapter)
            {
                m_endpointType = "RESTClientEndpoint";
                if (!AppContainer.LicenseActivation.IsRESTClientLicensed(true))
                    return false;

                RESTClientEndpointControl control = new RESTClientEndpointControl();
                control.Host = this.Host;
                customContentHolder.Children.Add(control);
                m_customContent = control;
                customContentHolder.Visibility = Visibility.Visible;
            }
            else if (parent is SmtpAdapter)
            {
                // A notification-only SMTP adapter gets its own endpoint type and skips the SMTP
                // license check; both variants share the same control.
                if ((parent as SmtpAdapter).NotificationOnly)
                {
                    m_endpointType = "SmtpNotificationEndpoint";
                }
                else
                {
                    if (!AppContainer.LicenseActivation.IsSmtpLicensed(true))
                        return false;

                    m_endpointType = "SmtpEndpoint";
                }

                SmtpEndpointControl control = new SmtpEndpointControl();
                control.Host = this.Host;
                customContentHolder.Children.Add(control);
                m_customContent = control;
                customContentHolder.Visibility = Visibility.Visible;
            }
            else if (parent is FtpAdapter)
            {
                m_endpointType = "FtpEndpoint";
                if (!AppContainer.LicenseActivation.IsFtpLicensed(true))
                    return false;

                FtpEndpointControl control = new FtpEndpointControl();
                control.Host = this.Host;
                customContentHolder.Children.Add(control);
                m_customContent = control;
                customContentHolder.Visibility = Visibility.Visible;
            }
            else if (parent is AutomationAdapter)
            {
                // The automation branch performs no license check, does not set the control's
                // host, and hides the failover tab.
                m_endpointType = "PLCEndpoint";

                PLCEndpointControl control = new PLCEndpointControl();
                customContentHolder.Children.Add(control);
                m_customContent = control;
                customContentHolder.Visibility = Visibility.Visible;
                failoverTab.Visibility = Visibility.Collapsed;
            }
            else if (parent is CouchDBAdapter)
            {
                m_endpointType = "CouchDBEndpoint";
                if (!AppContainer.LicenseActivation.IsCouchDBLicensed(true))
                    return false;

                CouchDBEndpointControl control = new CouchDBEndpointControl();
                control.Host = this.Host;
                customContentHolder.Children.Add(control);
                m_customContent = control;
                customContentHolder.Visibility = Visibility.Visible;
            }
            else if (parent is MongoDBAdapter)
            {
                m_endpointType = "MongoDBEndpoint";
                if (!AppContainer.LicenseActivation.IsMongoDBLicensed(true))
                {
                    return false;
                }

                MongoDBEndpointControl control = new MongoDBEndpointControl();
                control.Host = Host;
                customContentHolder.Children.Add(control);
                m_customContent = control;
                customContentHolder.Visibility = Visibility.Visible;
            }

            // Reached on success, and also when the adapter type matched no branch.
            return true;
        }

        /// <summary>
        /// Pushes the current edit object into the custom control; database endpoints have no
        /// custom control, so nothing happens for them.
        /// </summary>
        private void UpdateCustomContent()
        {
            if (m_customContent != null)
                m_customContent.Load(m_editEndpoint);
        }

        /// <summary>
        /// Gets or sets the ViewPane which hosts this content
        /// </summary>
        private ViewPane m_host = null;
        /// <summary>
        /// Setting the host passes it on to the log and SFQ sections and to the custom control when
        /// that control is pane content. The edit dialog is taken from the host's content.
        /// </summary>
        public ViewPane Host
        {
            get { return m_host; }
            set
            {
                m_host = value;
                logSettings.Host = value;
                sfqSettings.Host = value;
                // The edit dialog is whatever the host pane holds, cast to EditDialog; it becomes
                // null if the pane holds something else.
                m_editDlg = m_host.Content as EditDialog;

                // Only custom controls that implement IPaneContent take a host.
                if (m_customContent is IPaneContent)
                    ((IPaneContent)m_customContent).Host = value;
            }
        }

        private bool m_readonly = false;
        /// <summary>
        /// Switches every input between view and edit. Turning read-only off also creates the
        /// object to be edited, so the live configuration object is never changed directly.
        /// </summary>
        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;

                name.IsEnabled = !m_readonly;
                // The adapter name box stays read-only in both modes.
                AdapterName.IsReadOnly = true;
                statusTag.IsEnabled = !m_readonly;
                advStatusTag.IsEnabled = !m_readonly;
                resetStatsTag.IsEnabled = !m_readonly;

                logSettings.ReadOnly = m_readonly;
                failoverSettings.ReadOnly = m_readonly;
                sfqSettings.ReadOnly = m_readonly;

                if (m_customContent != null)
                    m_customContent.ReadOnly = value;

                // Only the switch into edit mode rebuilds the edit object; switching back to
                // read-only keeps the current binding.
                if (!m_readonly)
                {
                    if (m_editEndpoint != null)
                    {
                        // Editing works on a clone; CancelChanges discards it by resolving the
                        // live endpoint again.
                        m_editEndpoint = m_editEndpoint.Clone() as Endpoint;
                    }
                    else
                    {
                        // With no endpoint loaded, a new one of the type chosen by InitType is
                        // created under the parent adapter.
                        m_editEndpoint = AppContainer.Config.UIObjectFactory.CreateEndpoint(m_parent, m_endpointType);
                        // The default name is made unique through the adapter's own name-in-use
                        // check.
                        m_editEndpoint.Name = StringUtility.GetUniqueName("Endpoint", m_editEndpoint.Adapter.CheckForEndpointNameUsed);
                    }

                    // Every section is re-initialised from the new edit object, so that the form
                    // and the sections all refer to the same instance.
                    this.DataContext = m_editEndpoint;
                    logSettings.InitializeContents(m_editEndpoint.LogSettings, LogType.TX_ENDPOINT);
                    logSettings.SetConfig(AppContainer.Config);
                    logSettings.AssignOpenPaneOperation(AppContainer.layout.AddPaneWithoutPositioning);
                    logSettings.DisplayService = AppContainer.layout;
                    failoverSettings.InitializeContents(m_editEndpoint, m_editEndpoint.FailoverSettings);
                    sfqSettings.InitializeContents(m_editEndpoint.SFQSettings);
                    UpdateCustomContent();
                }
            }
        }

        /// <summary>
        /// Locks the endpoint path for the edit. For a new endpoint the path is still null at this
        /// point.
        /// </summary>
        public List<Lock> AcquireLocks()
        {
            m_locks = new List<Lock>();
            m_locks.Add(new Lock(LockType.Endpoint, m_endpointPath));
            return m_locks;
        }

        /// <summary>
        /// Checks the form and builds the command that commits the edit. Fields are validated
        /// first, then the custom control writes its values, then name and path clashes are
        /// checked. Any failure throws before a command is created. The result is always a
        /// composite that creates new struct defs and tag insts before the endpoint command.
        /// </summary>
        public EditCommand ApplyChanges()
        {
            string msg;
            // Field errors are raised as ValidationException, carrying the message of the first
            // failing check.
            if (IsInvalidFields(out msg))
                throw new ValidationException(msg);

            // The custom control must write into the edit object before the name and path checks,
            // because those checks read that object.
            if (m_customContent != null)
                m_customContent.ApplyChanges();

            // An empty name is rejected here even when the binding reported no error.
            if (String.IsNullOrEmpty(m_editEndpoint.Name))
                throw new MissingNameException("No name was specified for your end point.");

            // Resolve the endpoint path again in case the name has been changed.
            // If the endpoint with the same name already exists, throw an ItemExistsException.
            if (m_editEndpoint.Path != m_endpointPath && AppContainer.Config.ResolveEndpoint(m_editEndpoint.Path) != null)
                throw new ItemExistsException("An endpoint with the specified name already exists.");

            //Triggers can not have the same name as endpoint
            if (AppContainer.Config.ResolveTrigger(m_editEndpoint.Path) != null)
                throw new ItemExistsException("A trigger with the specified name already exists.\nTriggers and endpoints under the same adapter cannot have the same name.");

            // The log and failover settings are taken from their sections and replace the edit
            // object's own values.
            m_editEndpoint.LogSettings = this.logSettings.Settings;
            m_editEndpoint.FailoverSettings = this.failoverSettings.Settings;

            // Generate any tag insts for endpoints if needed
            Dictionary<string, StructDef> newStructs = new Dictionary<string, StructDef>();
            // GenerateTagInsts fills these two maps with the tag insts and struct defs the
            // endpoint needs that do not yet exist; CreateEditCommand turns them into create
            // commands.
            Dictionary<string, TagInst> newTags = new Dictionary<string, TagInst>();
            m_editEndpoint.GenerateTagInsts(AppContainer.Config, newTags, newStructs, false);

            EditCommand cmd;
            // An existing path means an edit; a null or empty one means a new endpoint.
            if (!String.IsNullOrEmpty(m_endpointPath))
            {
                // The unchanged live endpoint is passed as the old state, so the edit command can
                // replace it.
                Endpoint oldEndpoint = AppContainer.Config.ResolveEndpoint(m_endpointPath);
                m_editEndpoint.SFQSettings = this.sfqSettings.Settings;
                // An edited endpoint is marked valid before it is committed.
                m_editEndpoint.IsValid = true;
                cmd = new EditEndpointCommand(AppContainer.Config, m_parent.Path, oldEndpoint, m_editEndpoint);
                // The lock taken in AcquireLocks is moved into the command, so it is released
                // together with the command.
                if (m_locks != null)
                    cmd.MoveLockToUIManagedLocks(m_locks[0]);

                // Update the message paths and upstream endpoints (a.k.a. misalignments) referring to this endpoint
                if (m_editEndpoint.Name != m_endpointName)
                {
                    // On a rename, message paths and other endpoints that refer to the old path
                    // are collected, keyed by their paths.
                    var dependents = new Dictionary<string, MessagePath>();
                    var referring = new Dictionary<string, Endpoint>();
                    AppContainer.Config.CheckForEndpointChangeInMessagePaths(m_editEndpoint.Adapter.Project.Name, m_endpointPath, m_editEndpoint.Path, dependents);
                    AppContainer.Config.CheckForEndpointChangeInEndpoints(m_editEndpoint.Adapter.Project.Name, m_endpointPath, m_editEndpoint.Path, referring);
                    if (dependents.Count > 0 || referring.Count > 0)
                    {
                        // When dependents exist, the endpoint command is wrapped with commands
                        // that update them to the new path.
                        cmd = AppContainer.Config.CreateDependenciesEditCommands(cmd, null, null, null, null, dependents, referring);
                    }
                }

                // For example, renaming A to B with one new struct def and one tag inst gives:
                // create struct def, create tag inst, then the reset-stats tag creation if it is
                // needed, then the dependency-wrapped edit.
                cmd = AddResetStatsTagInstCmdIfNeeded(cmd);
                return CreateEditCommand(cmd, newTags, newStructs);
            }

            m_editEndpoint.SFQSettings = this.sfqSettings.Settings;
            // A new endpoint is created under the parent adapter's path; the rename and lock steps
            // do not apply.
            cmd = new CreateEndpointCommand(AppContainer.Config.ConfigVersion, m_parent.Path, m_editEndpoint);
            cmd = AddResetStatsTagInstCmdIfNeeded(cmd);
            return CreateEditCommand(cmd, newTags, newStructs);
        }

        /// <summary>
        /// Prepends creation of the reset-stats tag inst when a path is set but does not yet
        /// resolve to a TagInst, so the tag exists before the endpoint refers to it. Otherwise the
        /// command is returned unchanged.
        /// </summary>
        private EditCommand AddResetStatsTagInstCmdIfNeeded(EditCommand cmd)
        {
            // if there's a reset stats tag specified but it hasn't been created yet, create it
            if (!String.IsNullOrEmpty(m_editEndpoint.ResetStatsTagPath) &&
                !(AppContainer.Config.ResolvePath(m_editEndpoint.ResetStatsTagPath) is TagInst))
            {
                // NOTE: Don't have to do anything with the 'DevInst' here because tag is not mapped
                DevInst rstInst;
                // The tag inst is obtained by validating the path through the configuration, the
                // same lookup that the drop handler and the field check use.
                TagInst rstTag = ((AppContainer.Config.validateTag(m_editEndpoint.ResetStatsTagPath, out rstInst)).Data as MbrTag).TagInst;
                // Order matters: the tag inst command is added before the endpoint command.
                var compCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                compCmd.AddCommand(new CreateTagInstCommand(AppContainer.Config.ConfigVersion, rstTag.Parent.Path, rstTag));
                compCmd.AddCommand(cmd);
                cmd = compCmd;
            }

            return cmd;
        }

        /// <summary>
        /// Wraps the endpoint command so that every generated struct def and tag inst is created
        /// first. It throws InvalidObjectException if any of them already exists under its parent.
        /// </summary>
        private static EditCommand CreateEditCommand(EditCommand cmd, Dictionary<string, TagInst> newTags,
            Dictionary<string, StructDef> newStructs)
        {
            // Now create the edit command to add the endpoint
            var masterCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);

            // Add in the struct defs
            foreach (var entry in newStructs)
            {
                // A struct def whose name already exists under its parent stops the whole command
                // before anything is added.
                if (entry.Value.Parent.StructDefs.Contains(entry.Value.Name))
                    throw new EditModel.Exceptions.InvalidObjectException();

                CreateStructDefCommand structCmd = new CreateStructDefCommand(AppContainer.Config.ConfigVersion,
                    entry.Value.Parent.Name, entry.Value);
                masterCmd.AddCommand(structCmd);
            }

            // Add in the tag insts
            foreach (var entry in newTags)
            {
                // The same duplicate check applies to tag insts.
                if (entry.Value.Parent.TagInsts.Contains(entry.Value.Name))
                    throw new EditModel.Exceptions.InvalidObjectException();

                CreateTagInstCommand tagInstCmd = new CreateTagInstCommand(AppContainer.Config.ConfigVersion,
                    entry.Value.Parent.Name, entry.Value);
                masterCmd.AddCommand(tagInstCmd);
            }

            // Add in the actual endpoint command
            masterCmd.AddCommand(cmd);
            // With empty maps the result is a composite that holds only the endpoint command.
            return masterCmd;
        }

        /// <summary>
        /// Called after the command has been applied. It records the new path and name and rebinds
        /// every section to the endpoint now stored in the configuration, replacing the edited
        /// copy.
        /// </summary>
        public List<Lock> ApplyChangesComplete()
        {
            m_endpointPath = m_editEndpoint.Path;
            m_endpointName = m_editEndpoint.Name;
            // Resolving again after the apply replaces the clone with the committed object; this
            // assumes the command has already added the endpoint at its new path.
            m_editEndpoint = AppContainer.Config.ResolveEndpoint(m_endpointPath);
            this.DataContext = m_editEndpoint;
            logSettings.InitializeContents(m_editEndpoint.LogSettings, LogType.TX_ENDPOINT);
            failoverSettings.InitializeContents(m_editEndpoint, m_editEndpoint.FailoverSettings);
            sfqSettings.InitializeContents(m_editEndpoint.SFQSettings);
            UpdateCustomContent();

            // Close any log panes that have been turned off
            if (m_editEndpoint.LogSettings == null)
            {
                // When logging has been switched off, any open log pane for this endpoint is
                // closed, found by the log content key built from the endpoint path.
                var logPanes = AppContainer.layout.FindPanes(typeof(LogContent), LogContent.CreateKeyContent(LogType.TX_ENDPOINT, m_editEndpoint.Path)) as List<ViewPane>;
                if (logPanes != null)
                    foreach (ViewPane pane in logPanes)
                        pane.Close(true);
            }

            // The pane title follows the path, so a rename shows up after apply.
            if (m_host != null)
                m_host.Title = "Endpoint: " + m_endpointPath;

            // The same list filled by AcquireLocks is returned; after an edit command, its first
            // lock was moved into that command.
            return m_locks;
        }

        public List<Lock> CancelChanges()
        {
            // Refetch
            m_editEndpoint = AppContainer.Config.ResolveEndpoint(m_endpointPath);
            // For a new endpoint the path is null, so this presumably binds null and the sections
            // are left untouched.
            this.DataContext = m_editEndpoint;
            if (m_editEndpoint != null)
            {
                logSettings.InitializeContents(m_editEndpoint.LogSettings, LogType.TX_ENDPOINT);
                failoverSettings.InitializeContents(m_editEndpoint, m_editEndpoint.FailoverSettings);
                sfqSettings.InitializeContents(m_editEndpoint.SFQSettings);
                UpdateCustomContent();
            }

            // Returns the locks from AcquireLocks, or null if none were acquired.
            return m_locks;
        }

        /// <summary>
        /// Moves focus to the name box and selects its text, so that typing replaces the name.
        /// </summary>
        public void GetObjectFocus()
        {
            name.Focus();
            name.SelectAll();
        }

        /// <summary>
        /// Picks the help topic from the type string set by InitType; unknown types fall back to
        /// the general endpoints topic.
        /// </summary>
        public int GetContextHelpID()
        {
            switch (m_endpointType)
            {
                case "MsSqlEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.MSSQL_Endpoint;
                case "MySqlEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.MySQL_Endpoint;
                case "PostgreSqlEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.PostgreSql_Endpoint;
                case "iDB2Endpoint": // fallthrough
                case "zDB2Endpoint": // fallthrough
                case "DB2Endpoint":
                    return SELLELIN.HelpInterface.ContextIDs.DB2_Endpoint;
                case "AccessEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.Access_Excel_Endpoint;
                case "OracleEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.Oracle_Endpoint;
                case "JmsEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.JMS_Endpoint;
                case "WmqEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.WMQ_Endpoint;
                case "MqttEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.MQTT_Endpoint;
                case "MsMqEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.MSMQ_Endpoint;
                case "TCPEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.TCP_IP_Endpoint;
                case "SmtpNotificationEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.Email_Notification_Endpoint;
                case "SmtpEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.Email_Endpoint;
                case "FtpEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.FTP_Endpoint;
                case "PLCEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.Automation_Endpoint;
                case "WSClientEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.Web_Service_Client_Endpoint;
                case "RESTClientEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.REST_Client_Endpoint;
                case "RESTWSClientEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.REST_Web_Service_Client_Endpoint;
                case "CouchDBEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.CouchDB_Endpoint;
                case "MongoDBEndpoint":
                    return SELLELIN.HelpInterface.ContextIDs.Adapter_Endpoints;
                default:
                    return SELLELIN.HelpInterface.ContextIDs.Adapter_Endpoints;
            }
        }

        /// <summary>
        /// Exports whatever object is currently bound for editing, which is the clone while in edit
        /// mode.
        /// </summary>
        public System.Xml.XmlElement ExportEditableObject(System.Xml.XmlDocument xmlDoc)
        {
            return m_editEndpoint.Export(xmlDoc);
        }

        /// <summary>
        /// Returns true at the first failing check, and msg holds that check's message. The order
        /// is: name binding, custom control, log, failover and SFQ sections, then the three tag
        /// boxes.
        /// </summary>
        private bool IsInvalidFields(out string msg)
        {
            // Check to see if the name is valid
            var binding = name.GetBindingExpression(TextBox.TextProperty);
            // Binding errors come from the validation on the name's Text binding, and the error
            // content is used as the message.
            if (binding.HasError)
            {
                name.SelectAll();
                name.Focus();
                msg = binding.ValidationError.ErrorContent.ToString();
                return true;
            }

            // Only the custom control's result is used here; the sections below each report their
            // own message.
            if (m_customContent != null && !m_customContent.Valid(out msg))
                return true;

            if (logSettings.IsInvalidFields(out msg))
                return true;

            if (failoverSettings.IsInvalidFields(out msg))
                return true;

            if (sfqSettings.IsInvalidFields(out msg))
                return true;

            // Empty tag boxes are allowed and are skipped.
            if (!String.IsNullOrEmpty(statusTag.Text))
                if (!ProjectEditorUtil.ValidateStatusTag(statusTag.Text, out msg))
                    return true;

            DevInst inst;
            // Resolves the typed path to a tag inst in the same way as OnAdvStatusTagDrop, so
            // typed and dropped paths pass the same checks.
            if (!String.IsNullOrEmpty(advStatusTag.Text))
                if (!Endpoint.ValidateAdvStatusTag(((AppContainer.Config.validateTag(advStatusTag.Text, out inst)).Data as MbrTag).TagInst, out msg))
                    return true;

            if (!String.IsNullOrEmpty(resetStatsTag.Text))
                if (!Endpoint.ValidateResetStatsTag(((AppContainer.Config.validateTag(resetStatsTag.Text, out inst)).Data as MbrTag).TagInst, out msg))
                    return true;

            return false;
        }

        #region IKeyContent Members

        /// <summary>
        /// The key is the endpoint path alone, which matches the form built by CreateKeyContent.
        /// </summary>
        public string[] GetKeyContent()
        {
            return new string[] { m_endpointPath };
        }

        /// <summary>
        /// Builds the same single-element key from a path, so that panes can be found without an
        /// instance.
        /// </summary>
        public static string[] CreateKeyContent(string path)
        {
            return new string[] { path };
        }

        #endregion

        #region IXml Stuff

        /// <summary>
        /// Only the endpoint path is saved; Import reopens the endpoint from that path.
        /// </summary>
        public override System.Xml.XmlElement Export(System.Xml.XmlDocument doc)
        {
            var elem = doc.CreateElement("EndpointContent");
            elem.SetAttribute("Endpoint", m_endpointPath);
            return elem;
        }

        public void Import(System.Xml.XmlElement elem)
        {
            try
            {
                // A missing attribute, an unknown path or a failed lookup ends in the general
                // catch; false from InitializeContent means a license failure.
                if (!InitializeContent(elem.Attributes.GetNamedItem("Endpoint").Value))
                    throw new LicenseException("License exception.");
            }
            catch (LicenseException)
            {
                // License failures pass through unchanged so that callers can tell them apart from
                // format errors.
                throw;
            }
            catch (Exception ex)
            {
                // Every other failure is wrapped as an XmlException, with the original exception
                // kept as the inner exception.
                throw new System.Xml.XmlException("Unexpected XML format at EndpointContent.Import(XmlElement)", ex);
            }
        }

        #endregion

        /// <summary>
        /// Opens the pane of the adapter that owns this endpoint.
        /// </summary>
        private void LinkToAdapter_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenAdapterPane(m_parent, true);
        }

        /// <summary>
        /// Opens the automation schema next to the button, which is where tags are dragged from for
        /// the tag boxes.
        /// </summary>
        private void OpenTagList(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenAutomationSchema(OpenTagListButton);
        }

        /// <summary>
        /// Opens the advanced settings as a modal child pane, on a clone of the edit object. Only
        /// the execution timer is copied back when the pane closes with accepted changes.
        /// </summary>
        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            // Create the advanced pane
            ViewPane pane = new ViewPane();
            pane.Title = "Advanced Endpoint Settings";
            pane.HorizontalAlignment = HorizontalAlignment.Left;
            pane.VerticalAlignment = VerticalAlignment.Center;
            // This pane is not saved with the layout.
            pane.Serialize = false;
            m_advControl = new AdvEndpointControl();
            m_advControl.HelpContextID = this.GetContextHelpID();
            m_advControl.Host = pane;
            m_advControl.Host.Closed += new RoutedEventHandler(AdvancedDialog_Closed);
            pane.Content = m_advControl;
            // Working on a clone means a cancelled dialog leaves the edit object unchanged.
            m_advControl.Settings = m_editEndpoint.Clone() as Endpoint;
            m_advControl.ReadOnly = this.ReadOnly;
            // The pane is added before the host check, so without a host it is added but not
            // opened as a modal child.
            AppContainer.layout.AddPaneWithoutPositioning(m_advControl.Host, false);
            if (this.Host != null)
            {
                var offset = this.Host.GetOffset(this.Advanced);
                m_advControl.Host.HorizontalAlignment = HorizontalAlignment.Left;
                m_advControl.Host.VerticalAlignment = VerticalAlignment.Top;
                // The pane is placed from the button's offset within the host: for example, host X
                // 100, button X 300 and width 80 give X (100+300-80)/2 = 160, while Y is placed
                // below the button at host Y plus button Y plus its height.
                m_advControl.Host.XOffset = (this.Host.XOffset + offset.X - this.Advanced.ActualWidth) / 2.0;
                m_advControl.Host.YOffset = this.Host.YOffset + offset.Y + this.Advanced.ActualHeight;
                m_advControl.UpdateLayout();
                // The layout is updated first, so that IsOnScreen reflects the new offsets; a pane
                // that falls off screen is centred instead.
                if (!m_advControl.Host.IsOnScreen)
                {
                    m_advControl.Host.XOffset = 0;
                    m_advControl.Host.YOffset = 0;
                    m_advControl.Host.HorizontalAlignment = HorizontalAlignment.Center;
                    m_advControl.Host.VerticalAlignment = VerticalAlignment.Center;
                }
                // Opening it as a modal child of this content's host ties the dialog to that pane.
                this.Host.OpenModalChild(m_advControl.Host);
            }
        }

        private void AdvancedDialog_Closed(object sender, RoutedEventArgs e)
        {
            // Only ExeTimer is copied from the dialog's settings; it goes into the edit object,
            // which ApplyChanges commits later.
            if (m_advControl.ChangesAccepted == true)
            {
                m_editEndpoint.ExeTimer = m_advControl.Settings.ExeTimer;
            }
        }
    }
}
