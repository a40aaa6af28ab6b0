using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.ConfigTool.Dialogs;

using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using static SELLELIN.Tools.DragDropUtility;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Content for editing a Trigger of any supported adapter type.
    /// </summary>
    public partial class TriggerEditContent : ConfigToolContent, IEditableContent, IConfigToolCommand, IPaneContent, IKeyContent, IXMLConvertable, IXMLExportable, IMessagePathLinkEdit
    {
        public delegate void ConfigToolCommandHandler();

        private String m_triggerPath = null;

        private String m_triggerType;
        private Trigger m_editTrigger;
        private Adapter m_parent;
        private List<Lock> m_locks;

        private MessagePathLink mplEdit;
        private ViewPane mplEditPane;
        private CMessagePathLink m_editMessagePathLink;
        private bool m_bNewMessagePathLink;

        private ConfigToolCommandHandler m_newHander;
        private ConfigToolCommandHandler m_deleteHandler;

        private ITriggerContent m_customContent = null;
        private AdvTrigControl m_advControl;

        private bool m_readonly;
        private ViewPane m_host;

        public string TriggerPath
        {
            get { return m_triggerPath; }
        }

        public TriggerEditContent()
        {
            DisplayScope = Layout.ProjectType.BF_OFFLINE | Layout.ProjectType.BF_ONLINE;

            InitializeComponent();

            m_newHander = new ConfigToolCommandHandler(NewMessagePathLink);
            m_deleteHandler = new ConfigToolCommandHandler(DeleteMessagePathLink);
        }
        /// <summary>
        /// Subscribe to the drag drop utility to receive objects dropped on various UI elements.
        /// </summary>
        private void ConfigToolContent_Loaded(object sender, RoutedEventArgs e)
        {
            // The subscribe checks stop a repeated Loaded event from adding the same handlers
            // twice.
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(advStatusTag, typeof(SchemaDragObj)))
            {
                AppContainer.dragDropManager.SubscribeDrop(advStatusTag, typeof(SchemaDragObj), new DragDropUtility.HandleDrop(OnAdvStatusTagDrop), new DragDropUtility.AllowDrop(OnAllowDrop));
            }
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(resetStatsTag, typeof(SchemaDragObj)))
            {
                AppContainer.dragDropManager.SubscribeDrop(resetStatsTag, typeof(SchemaDragObj), new DragDropUtility.HandleDrop(OnResetStatsTagDrop), new DragDropUtility.AllowDrop(OnAllowDrop));
            }
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(messagePathLinks, typeof(MessagePath)))
            {
                AppContainer.dragDropManager.SubscribeDrop(messagePathLinks, typeof(MessagePath), new DragDropUtility.HandleDrop(InsertPath), new DragDropUtility.AllowDrop(OnAllowDrop));
            }
        }
        /// <summary>
        /// Unsubscribe from the drag drop utility.
        /// </summary>
        private void ConfigToolContent_Unloaded(object sender, RoutedEventArgs e)
        {
            // The message path list's drop subscription is not removed here. It stays registered,
            // and the check in Loaded prevents adding it again.
            AppContainer.dragDropManager.UnsubscribeDrop(advStatusTag);
            AppContainer.dragDropManager.UnsubscribeDrop(resetStatsTag);
        }
        /// <summary>
        /// Initializes this Content to create a new a Trigger of type defined by parent.
        /// </summary>
        public bool InitializeNewContent(Adapter parent)
        {
            // ReInit the Comm Client on the Log Settings Control.
            if (AppContainer.CurAppliance.VersionLessThan(1, 0, 19))
            {
                logSettings.InitCommClient(null, null);
            }
            else
            {
                logSettings.InitCommClient(AppContainer.editCommandHandler, AppContainer.commClient);
            }
            m_parent = parent;
            if (InitType(parent) == false) return false;
            m_triggerPath = null;
            m_editTrigger = null;
            this.DataContext = null;
            return true;
        }
        /// <summary>
        /// Initializes this Content to show the Trigger at the specified path.
        /// </summary>
        public bool InitializeContent(string path)
        {
            return InitializeContent(AppContainer.Config.ResolveTrigger(path));
        }
        /// <summary>
        /// Initializes this Content to show the specified Trigger.
        /// </summary>
        public bool InitializeContent(Trigger trigger)
        {
            // ReInit the Comm Client on the Log Settings Control.
            if (AppContainer.CurAppliance.VersionLessThan(1, 0, 19))
            {
                logSettings.InitCommClient(null, null);
            }
            else
            {
                logSettings.InitCommClient(AppContainer.editCommandHandler, AppContainer.commClient);
            }

            // The null check comes after the log client setup, so the log control is still
            // initialized before the exception is thrown.
            if (trigger == null) throw new ArgumentNullException("trigger");

            m_parent = trigger.Adapter;
            if (InitType(trigger.Adapter) == false) return false;
            m_triggerPath = trigger.Path;
            m_editTrigger = trigger;
            DataContext = m_editTrigger;
            if (m_editTrigger != null)
            {
                m_editTrigger.MessagePathLinks.Writeable = !m_readonly;
            }
            // m_editTrigger is non-null here because of the throw above.
            logSettings.InitializeContents(m_editTrigger.LogSettings, LogType.TX_TRIGGER);
            UpdateCustomContent();
            return true;
        }
        /// <summary>
        /// Initializes the content based on the parent Adapter Type
        /// </summary>
        private bool InitType(Adapter parent)
        {
            // Each branch checks its own license, sets the type ID used by the factory and by help
            // lookup, and adds that adapter's custom control. An unlicensed type returns false and
            // stops initialization. An adapter type not listed here leaves m_customContent null,
            // and the shared fields still work.
            if (parent is JmsAdapter)
            {
                if (AppContainer.LicenseActivation.IsJMSLicensed(true) == false) return false;
                m_triggerType = "JMSTrigger"; //Appliance Type ID
                JMSTriggerControl control = new JMSTriggerControl();
                control.Host = Host;
                // Controls are added to customContentHolder and never removed here, so this
                // expects one InitType call per content instance.
                customContentHolder.Children.Add(control);

                m_customContent = control;
                // The Advanced button is hidden for the JMS, MQ, MQTT and MSMQ families. It stays
                // visible for TCP, web services, SMTP and FTP.
                Advanced.Visibility = Visibility.Collapsed; //Temporarily Hide AdvTrigger Settings
            }
            else if (parent is JmsOWLAdapter)
            {
                if (AppContainer.LicenseActivation.IsJMSOWLLicensed(true) == false) return false;
                m_triggerType = "JMSOWLTrigger"; //Appliance Type ID
                JMSOWLTriggerControl control = new JMSOWLTriggerControl();
                control.Host = Host;
                customContentHolder.Children.Add(control);

                m_customContent = control;
                Advanced.Visibility = Visibility.Collapsed; //Temporarily Hide AdvTrigger Settings
            }
            else if (parent is JmsAMQAdapter)
            {
                if (AppContainer.LicenseActivation.IsJMSAMQLicensed(true) == false) return false;
                m_triggerType = "JMSAMQTrigger"; //Appliance Type ID
                var control = new JMSAMQTriggerControl();
                control.Host = Host;
                customContentHolder.Children.Add(control);

                m_customContent = control;
                Advanced.Visibility = Visibility.Collapsed; //Temporarily Hide AdvTrigger Settings
            }
            else if (parent is JmsXMSAdapter)
            {
                if (AppContainer.LicenseActivation.IsJMSXMSLicensed(true) == false) return false;
                m_triggerType = "JMSXMSTrigger"; //Appliance Type ID
                var control = new JMSXMSTriggerControl();
                control.Host = Host;
                customContentHolder.Children.Add(control);

                m_customContent = control;
                Advanced.Visibility = Visibility.Collapsed; //Temporarily Hide AdvTrigger Settings
            }
            else if (parent is WmqAdapter)
            {
                if (AppContainer.LicenseActivation.IsWMQLicensed(true) == false) return false;
                m_triggerType = "WMQTrigger"; //Appliance Type ID
                WMQTriggerControl control = new WMQTriggerControl();
                control.Host = Host;
                customContentHolder.Children.Add(control);

                m_customContent = control;
                Advanced.Visibility = Visibility.Collapsed; //Temporarily Hide AdvTrigger Settings
            }
            else if (parent is MqttAdapter)
            {
                if (AppContainer.LicenseActivation.IsMqttLicensed(true) == false) return false;
                m_triggerType = "MqttTrigger";
                MqttTriggerControl control = new MqttTriggerControl();
                control.Host = Host;
                customContentHolder.Children.Add(control);

                m_customContent = control;
                Advanced.Visibility = Visibility.Collapsed; //Temporarily Hide AdvTrigger Settings
            }
            else if (parent is MsMqAdapter)
            {
                if (AppContainer.LicenseActivation.IsMSMQLicensed(true) == false) return false;
                m_triggerType = "MsMqTrigger"; //Appliance Type ID
                MSMQTriggerControl control = new MSMQTriggerControl();
                control.Host = Host;
                customContentHolder.Children.Add(control);

                m_customContent = control;
                Advanced.Visibility = Visibility.Collapsed; //Temporarily Hide AdvTrigger Settings
            }
            else if (parent is TCPAdapter)
            {
                if (AppContainer.LicenseActivation.IsTCPLicensed(true) == false) return false;
                m_triggerType = "TCPTrigger"; //Appliance Type ID
                TCPTriggerControl control = new TCPTriggerControl();
                control.Host = Host;
                customContentHolder.Children.Add(control);

                m_customContent = control;
            }
            else if (parent is WSAdapter)
            {
                if (AppContainer.LicenseActivation.IsWSLicensed(true) == false) return false;
                m_triggerType = "WSTrigger"; //Appliance Type ID
                WSTriggerControl control = new WSTriggerControl();
                control.Host = Host;
                customContentHolder.Children.Add(control);

                m_customContent = control;
            }
            else if (parent is RESTWSAdapter)
            {
                if (AppContainer.LicenseActivation.IsRESTWSLicensed(true) == false) return false;
                m_triggerType = "RESTWSTrigger"; //Appliance Type ID
                RESTWSTriggerControl control = new RESTWSTriggerControl();
                control.Host = Host;
                customContentHolder.Children.Add(control);

                m_customContent = control;
            }
            else if (parent is SmtpAdapter)
            {
                if (AppContainer.LicenseActivation.IsSmtpLicensed(true) == false) return false;
                m_triggerType = "SmtpTrigger";
                SmtpTriggerControl control = new SmtpTriggerControl();
                control.Host = Host;
                customContentHolder.Children.Add(control);

                m_customContent = control;
            }
            else if (parent is FtpAdapter)
            {
                if (AppContainer.LicenseActivation.IsFtpLicensed(true) == false) return false;
                m_triggerType = "FtpTrigger";
                FtpTriggerControl control = new FtpTriggerControl();
                control.Host = Host;
                customContentHolder.Children.Add(control);

                m_customContent = control;
            }

            return true;
        }
        /// <summary>
        /// Updates the Content of this control by reinitializing the layout.
        /// </summary>
        private void UpdateCustomContent()
        {
            if (m_customContent != null) {
                m_customContent.Load(m_editTrigger);
            }
        }

        /// <summary>
        /// Called when something is being dragged over the trigger. Determines whether to allow dropping onto the trigger.
        /// </summary>
        private DragDropEffects OnAllowDrop(DropArgs e)
        {
            // Read-only panes refuse all drops. Otherwise every subscribed type is accepted as a
            // copy.
            if (m_readonly) return DragDropEffects.None;
            else return DragDropEffects.Copy;
        }
        /// <summary>
        /// Opens the TagList to replace or add new Automation Tags.
        /// </summary>
        private void OpenTagList(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenAutomationSchema(OpenTagListButton);
        }

        public void OnAdvStatusTagDrop(DropArgs args)
        {
            TextBox tb = (args as DragArgs).SubscribedElement as TextBox;
            SchemaDragObj obj = args.Data as SchemaDragObj;

            if (tb != null && obj != null)
            {
                if (obj.ParentSchema is UIAutomationSchema)
                {
                    if (obj.Entries.Any())
                    {
                        string path = obj.Entries[0].Name;
                        string msg;
                        DevInst devInst;
                        // The tag is checked before the text box is filled, so an invalid drop
                        // leaves the previous value in place. Only the first dragged entry is
                        // used.
                        MbrTag automationTag = (AppContainer.Config.validateTag(path, out devInst) as UISchema).Data as MbrTag;
                        if (Trigger.ValidateAdvStatusTag(automationTag.TagInst, out msg) == false)
                        {
                            AppContainer.ShowMessageBox(msg, "Invalid Advanced Status Tag");
                            return;
                        }

                        tb.Text = path;
                        tb.Focus();
                    }
                }
            }
        }

        public void OnResetStatsTagDrop(DropArgs args)
        {
            TextBox tb = (args as DragArgs).SubscribedElement as TextBox;
            SchemaDragObj obj = args.Data as SchemaDragObj;

            if (tb != null && obj != null)
            {
                if (obj.ParentSchema is UIAutomationSchema)
                {
                    if (obj.Entries.Any())
                    {
                        string path = obj.Entries[0].Name;
                        DevInst devInst;
                        // The same pattern as the advanced status tag drop, checked against the
                        // reset stats rules.
                        MbrTag automationTag = (AppContainer.Config.validateTag(path, out devInst) as UISchema).Data as MbrTag;

                        string msg;
                        if (Trigger.ValidateResetStatsTag((automationTag).TagInst, out msg) == false)
                        {
                            AppContainer.ShowMessageBox(msg, "Invalid Reset Stats Tag");
                            return;
                        }

                        tb.Text = path;
                        tb.Focus();
                    }
                }
            }
        }
        /// <summary>
        /// Inserts a Message Path as a link to this Trigger if compatible.
        /// </summary>
        public void InsertPath(DropArgs args)
        {
            ListView mpLinks = (args as DragArgs).SubscribedElement as ListView;
            MessagePath path = args.Data as MessagePath;

            if (mpLinks != null && path != null)
            {
                string msg;
                // This uses the same duplicate and existence check as the link dialog. A dropped
                // path gets no handshake and an empty status tag.
                if (ValidateMessagePathName(path.Path, out msg) == false)
                {
                    AppContainer.ShowMessageBox(msg, "Error");
                    return;
                }
                CMessagePathLink mpLink = new CMessagePathLink(path.Path, EHandshakeMode.disabled, "");
                mpLink.MessagePath = path;
                // This adds to the edit clone, so a dropped link takes effect only after
                // ApplyChanges.
                m_editTrigger.MessagePathLinks.Add(mpLink);
                messagePathLinks.Focus();
            }
        }

        /// <summary>
        /// Gets or sets which Pane hosts this Content. This is set when adding the Pane to the ViewPaneManager.
        /// </summary>
        /// <remarks>
        /// Implement a property like this on your host so as when your IsEditable, IsPrintable, or
        /// DisplayScope properties are changed by your UserControl, the ViewPane can update the Tool and the main Menu.
        /// </remarks>
        public ViewPane Host
        {
            get { return m_host; }
            set
            {
                m_host = value;

                logSettings.Host = value;

                // The host is forwarded to the custom control only if it implements IPaneContent.
                // If InitType runs after Host is set, the control instead picks up the Host value
                // at the time it is created.
                if (m_customContent is IPaneContent)
                {
                    (m_customContent as IPaneContent).Host = value;
                }
            }
        }

        /// <summary>
        /// Get or Set whether or not this Content can make changes to the underlying data objects.
        /// </summary>
        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
                name.IsEnabled = !m_readonly;
                logSettings.ReadOnly = m_readonly;

                if (m_customContent != null)
                {
                    m_customContent.ReadOnly = value;
                }

                //Editable Mode clone the trigger and allow changes to be made
                if (!m_readonly)
                {
                    if (m_editTrigger != null)
                    {
                        // Entering edit mode works on a clone, so edits stay off the configuration
                        // object until ApplyChanges builds a command. CancelChanges re-resolves
                        // the trigger from the path to drop the clone.
                        m_editTrigger = (Trigger)m_editTrigger.Clone();
                    }
                    else
                    {
                        // A new trigger has no object yet, so one is built from the parent adapter
                        // and the type ID chosen in InitType. InitializeNewContent must have run
                        // first, or m_triggerType is null.
                        m_editTrigger = AppContainer.Config.UIObjectFactory.CreateTrigger(m_parent, m_triggerType);
                        // The default name is made unique among the adapter's existing triggers,
                        // so a new trigger can be applied without a rename.
                        m_editTrigger.Name = Tools.StringUtility.GetUniqueName("Trigger", m_editTrigger.Adapter.CheckForTriggerNameUsed);
                    }
                    this.DataContext = m_editTrigger;
                    logSettings.InitializeContents(m_editTrigger.LogSettings, LogType.TX_TRIGGER);
                    logSettings.AssignOpenPaneOperation(new InterfaceControls.OpenPane(AppContainer.layout.AddPaneWithoutPositioning));
                    logSettings.DisplayService = AppContainer.layout as Tools.Services.IDisplayContentService;
                    logSettings.SetConfig(AppContainer.Config);
                    UpdateCustomContent();
                }
                // This runs for both modes, so switching back to read-only also locks the link
                // collection against edits.
                if (m_editTrigger != null)
                {
                    m_editTrigger.MessagePathLinks.Writeable = !m_readonly;
                }
            }
        }
        /// <summary>
        /// Generates a list of locks that must be aquired before the logic for changes can be processed.
        /// </summary>
        public List<Lock> AcquireLocks()
        {
            // The lock list is rebuilt on each apply. ApplyChanges takes its first entry, and the
            // other lifecycle calls return the list.
            m_locks = new List<Lock>();
            m_locks.Add(new Lock(LockType.Trigger, m_triggerPath));
            return m_locks;
        }
        /// <summary>
        /// Gradually validates changes before generating the EditTrigger command that when done,
        /// will modify or create the trigger associated with this content when executed.
        /// </summary>
        public EditCommand ApplyChanges()
        {
            string msg;
            // Field validation runs before the custom control writes its values into the trigger,
            // so a failed check leaves the clone untouched.
            if (IsInvalidFields(out msg)) throw new ValidationException(msg);

            if (m_customContent != null)
            {
                m_customContent.ApplyChanges();
            }

            if (String.IsNullOrEmpty(m_editTrigger.Name))
            {
                throw new MissingNameException("No name was specified for your trigger.");
            }

            // The name check only runs when the path changed. A trigger that is renamed or newly
            // created must not collide with an existing trigger, and an unchanged path would
            // always match itself.
            if (m_editTrigger.Path != m_triggerPath)
            {
                if (AppContainer.Config.ResolveTrigger(m_editTrigger.Path) != null)
                {
                    throw new ItemExistsException("A trigger with the specified name already exists.");
                }
            }
            // This check runs even when the path is unchanged, because triggers and endpoints
            // under one adapter share one namespace.
            if (AppContainer.Config.ResolveEndpoint(m_editTrigger.Path) != null)
            {
                throw new ItemExistsException("An endpoint with the specified name already exists.\nTriggers and endpoints under the same adapter cannot have the same name.");
            }
            //Validate the MessagePathLinks
            foreach (var mpLink in m_editTrigger.MessagePathLinks)
            {
                //Make sure the link still exists.
                MessagePath path = AppContainer.Config.ResolveMessagePath(mpLink.MessagePathPath);
                if (path == null)
                {
                    throw new ItemExistsException("The linked Message Path: " + mpLink.MessagePathPath + " does not exist.");
                }
                else
                {
                    path.ValidateTriggerToEndpointTransactionLicense(AppContainer.LicenseActivation, m_editTrigger);
                }
            }
            // The log settings are copied from the control only after validation passes, so a
            // rejected apply leaves the clone's log settings unchanged.
            m_editTrigger.LogSettings = logSettings.Settings;

            try
            {
                // Schema creation errors are rethrown with a trigger prefix, so the message shows
                // which editor failed.
                m_editTrigger.CreateSchema(AppContainer.Config);
            }
            catch (ValidationException x)
            {
                throw new ValidationException("Validation Error while editing trigger:\n" + x.Message);
            }

            // A non-empty m_triggerPath means an existing trigger is being edited. Null or empty
            // means this content was started through InitializeNewContent.
            if (!String.IsNullOrEmpty(m_triggerPath))
            {
                Trigger oldTrigger = AppContainer.Config.ResolveTrigger(m_triggerPath);
                // The old trigger is resolved again here and not cached, so the command compares
                // against the configuration as it stands when applied.
                EditCommand cmd = new EditTriggerCommand(AppContainer.Config.ConfigVersion, m_parent.Path, oldTrigger, m_editTrigger);
                if (m_locks != null)
                {
                    // m_locks is only set when AcquireLocks has run. Its first entry is the
                    // trigger path lock, and that lock is handed to the command.
                    cmd.MoveLockToUIManagedLocks(m_locks[0]);
                }

                cmd = AddResetStatsTagInstCmdIfNeeded(cmd);
                return cmd;
            }
            else
            {
                EditCommand cmd = new CreateTriggerCommand(AppContainer.Config.ConfigVersion, m_parent.Path, m_editTrigger);
                cmd = AddResetStatsTagInstCmdIfNeeded(cmd);
                return cmd;
            }
        }

        /// <summary>
        /// When the reset stats tag path names a tag that has no instance yet, a create-instance
        /// command is wrapped around the trigger command. The tag instance is created first, then
        /// the trigger command runs, so the trigger never refers to a missing instance.
        /// </summary>
        private EditCommand AddResetStatsTagInstCmdIfNeeded(EditCommand cmd)
        {
            if (!String.IsNullOrEmpty(m_editTrigger.ResetStatsTagPath))
            {
                if (!(AppContainer.Config.ResolvePath(m_editTrigger.ResetStatsTagPath) is TagInst))
                {
                    //There is not already a tag instance at the path, so we likely need to create one for this trigger
                    DevInst devInst;
                    // validateTag is used to build the TagInst object for the path. The cast chain
                    // assumes the path resolves to a UISchema holding an MbrTag.
                    TagInst inst = ((AppContainer.Config.validateTag(m_editTrigger.ResetStatsTagPath, out devInst) as UISchema).Data as MbrTag).TagInst;
                    CompositeEditCommand compCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                    compCmd.AddCommand(new CreateTagInstCommand(AppContainer.Config.ConfigVersion, inst.Parent.Path, inst));
                    compCmd.AddCommand(cmd);
                    cmd = compCmd;
                }
            }
            return cmd;
        }
        /// <summary>
        /// Clean up the user interface state after the changes have been completed.
        /// Update IDs and locks to refelect the new trigger.
        /// </summary>
        public List<Lock> ApplyChangesComplete()
        {
            // The edited clone's path becomes the new key, which covers renames. The live trigger
            // is then resolved again, so the pane shows the committed object and not the clone.
            m_triggerPath = m_editTrigger.Path;
            m_editTrigger = AppContainer.Config.ResolveTrigger(m_triggerPath);
            DataContext = m_editTrigger;
            logSettings.InitializeContents(m_editTrigger.LogSettings, LogType.TX_TRIGGER);
            UpdateCustomContent();

            // When logging has been removed from the trigger, any log pane still keyed to this
            // trigger's path is closed.
            if (m_editTrigger.LogSettings == null)
            {// Close existing Trigger Log Pane if we have Removed the LogSettings.
                var panes = AppContainer.layout.FindPanes(typeof(LogContent), LogContent.CreateKeyContent(LogType.TX_TRIGGER, m_editTrigger.Path)) as List<ViewPane>;
                if (panes != null)
                {
                    foreach (var pane in panes)
                    {
                        pane.Close(true);
                    }
                }
            }
            if (m_host != null)
            {
                m_host.Title = "Trigger: " + m_triggerPath;
            }
            return m_locks;
        }
        /// <summary>
        /// Reverets any changes back to the data is synched.
        /// </summary>
        public List<Lock> CancelChanges()
        {
            // If the trigger was never created, m_triggerPath is null, this resolves to nothing,
            // and the reload below is skipped.
            m_editTrigger = AppContainer.Config.ResolveTrigger(m_triggerPath);
            DataContext = m_editTrigger;
            if (m_editTrigger != null)
            {
                logSettings.InitializeContents(m_editTrigger.LogSettings, LogType.TX_TRIGGER);
                UpdateCustomContent();
            }
            return m_locks;
        }
        /// <summary>
        /// Set the focus to the element of interest for this content.
        /// </summary>
        public void GetObjectFocus()
        {
            name.Focus();
            name.SelectAll();
        }
        /// <summary>
        /// Returns Help Context ID of the content for F1 function 
        /// </summary>
        public int GetContextHelpID()
        {
            // These are F1 help context IDs keyed by the appliance type ID from InitType. All JMS
            // variants share one page, and an unknown type falls back to the general page.
            switch (m_triggerType)
            {
                case "JMSTrigger":
                case "JMSOWLTrigger":
                case "JMSAMQTrigger":
                case "JMSXMSTrigger":
                    return 7;
                case "WMQTrigger":
                    return 75;
                case "MqttTrigger":
                    return 117;
                case "MsMqTrigger":
                    return 101;
                case "TCPTrigger":

                    return 58;

                case "WSTrigger":

                    return 103;


                case "RESTWSTrigger":

                    return 110;
                case "SmtpTrigger":
                    return 63;

                case "FtpTrigger":
                    return 66;

                default:
                    return 1;   // - General
            }
        }
        /// <summary>
        /// Exports an Xml representation of the underlyting Editable Model object.
        /// </summary>
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            return m_editTrigger.Export(xmlDoc);
        }
        /// <summary>
        /// Identifies if the content of this control is valid. If not provides an error msg to indicate why.
        /// </summary>
        private bool IsInvalidFields(out string msg)
        {
            BindingExpression exp = name.GetBindingExpression(TextBox.TextProperty);
            if (exp.HasError)
            {
                name.SelectAll();
                name.Focus();
                msg = exp.ValidationError.ErrorContent.ToString();
                return true;
            }
            if (m_customContent != null && m_customContent.Valid(out msg) == false)
            {
                return true;
            }
            if (logSettings.IsInvalidFields(out msg))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Gets the key parameters required to identify this ViewPane content instance.
        /// </summary>
        public string[] GetKeyContent()
        {
            return new String[] { m_triggerPath };
        }
        /// <summary>
        /// Generates a key object without initializing the content of this View.
        /// </summary>
        public static string[] CreateKeyContent(string path)
        {
            return new String[] { path };
        }
        /// <summary>
        /// Gets the Xml representation of this View's state for saving or sharing.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement xmlContent = doc.CreateElement("TriggerEditContent");
            xmlContent.SetAttribute("Trigger", m_triggerPath);
            return xmlContent;
        }
        /// <summary>
        /// Initializes this View from a previous state given by an Xml element.
        /// </summary>
        public void Import(XmlElement elem)
        {
            try
            {
                // A false result from InitializeContent means the license check failed. It is
                // reported as a LicenseException and passed through as is, while any other
                // failure, such as a missing attribute, is wrapped as an XML format error.
                if (InitializeContent(elem.Attributes.GetNamedItem("Trigger").Value) == false)
                {
                    throw new LicenseException("License exception.");
                }
            }
            catch (LicenseException)
            {
                throw;
            }
            catch (Exception x)
            {
                throw new XmlException("Unexpected XML format at TriggerEditContent.Import(XmlElement)", x);
            }
        }
        /// <summary>
        /// Determines if a Message Path can be linked to this trigger.
        /// </summary>
        private void Cmd_CanExecuteNewLink(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!ReadOnly)
            { //We are editable'
                e.CanExecute = true;
                e.ContinueRouting = false;
                e.Handled = true;
            }
            else
            {
                e.CanExecute = false;
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }
        /// <summary>
        /// Determines if a Message Path Link Edit can be performed.
        /// </summary>
        private void Cmd_CanExecuteEditLink(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ReadOnly == false && messagePathLinks != null)
            {//we are editable and True
                if (messagePathLinks.SelectedItems.Count == 1)
                {
                    e.CanExecute = true;
                    e.ContinueRouting = false;
                    e.Handled = true;
                    return;
                }
            }
            e.CanExecute = false;
            e.ContinueRouting = false;
            e.Handled = true;
        }
        /// <summary>
        /// Determines if a Message Path Link can be deleted.
        /// </summary>
        private void Cmd_CanExecuteDeleteLink(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ReadOnly == false && messagePathLinks != null)
            {//we are editable and True
                if (messagePathLinks.SelectedItems.Count > 0)
                {
                    e.CanExecute = true;
                    e.ContinueRouting = false;
                    e.Handled = true;
                    return;
                }
            }
            e.CanExecute = false;
            e.ContinueRouting = false;
            e.Handled = true;
        }
        /// <summary>
        /// Opens the dialog to create a new Message Path Link.
        /// </summary>
        private void OnNewMessagePathLink(object sender, RoutedEventArgs e)
        {
            NewMessagePathLink();
        }
        /// <summary>
        /// Opens the dialog to create a new Message Path Link.
        /// </summary>
        private void NewMessagePathLink()
        {
            if (m_readonly == true) return;
            m_bNewMessagePathLink = true;
            // The dialog edits a separate link object. CompleteMessagePathLinkEdit adds it to the
            // trigger only when the user accepts.
            m_editMessagePathLink = new CMessagePathLink("", EHandshakeMode.disabled, "");
            ArrayList mpNames = new ArrayList();
            foreach (var mp in m_editTrigger.Adapter.Project.MessagePaths)
            {
                mpNames.Add(mp.Name);
            }
            m_editMessagePathLink.ProjectName = AppContainer.Project.Name;
            mplEdit = new MessagePathLink(this);
            mplEdit.projectName = m_editTrigger.Adapter.Project.Name;
            mplEdit.trigger = m_editTrigger;
            mplEditPane = new ViewPane();
            mplEditPane.Title = "New Message Path Link";
            mplEditPane.Content = mplEdit;
            mplEdit.Host = mplEditPane;
            mplEdit.originalPath = "";
            mplEdit.messagePathPath.ItemsSource = mpNames;
            mplEdit.InitializeContent(m_editMessagePathLink, true, false);
            Vector vec = VisualUtility.GetOffset(m_host, messagePathLinks);
            mplEditPane.XOffset = m_host.XOffset + vec.X;
            // The new-link pane is placed just below the top of the list by the list's height. It
            // uses the host offset plus the list's X offset only.
            mplEditPane.YOffset = m_host.YOffset + messagePathLinks.ActualHeight;
            AppContainer.layout.AddPaneWithoutPositioning(mplEditPane);
            m_host.OpenModalChild(mplEditPane);
            mplEdit.messagePathPath.Focus();
        }
        /// <summary>
        /// Event handler that invokes a Edit Message Path Link dialog when clicked.
        /// </summary>
        private void OnEditMessagePathLink(object sender, RoutedEventArgs e)
        {
            EditMessagePathLink();
        }
        /// <summary>
        /// a message path link called by event handler when the user double clicks on an existing object
        /// edit the message path link
        /// </summary>
        private void messagePath_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is TextBlock)
            {
                EditMessagePathLink();
            }
        }
        /// <summary>
        /// Opens the dialog to edit the selected Message Path Link.
        /// </summary>
        private void EditMessagePathLink()
        {
            if (m_readonly == true) return;

            if (messagePathLinks.SelectedItems.Count == 0)
            {
                AppContainer.ShowMessageBox("There are no Message Path Links selected to edit.", "Informational");
                return;
            }
            if (messagePathLinks.SelectedItems.Count > 1)
            {
                AppContainer.ShowMessageBox("Multiple Message Path Links are selected.\nYou must select a single Message Path Link to edit.", "Error");
                return;
            }
            m_bNewMessagePathLink = false;
            CMessagePathLink mpLink = messagePathLinks.SelectedItems[0] as CMessagePathLink;
            // The selected link is copied, so cancelling the dialog leaves it unchanged. On
            // accept, the values are copied back field by field.
            m_editMessagePathLink = new CMessagePathLink(mpLink.MessagePathPath, mpLink.HandshakeMode, mpLink.StatusTagName);
            m_editMessagePathLink.MessagePath = mpLink.MessagePath;
            ArrayList mpNames = new ArrayList();
            foreach (var mp in m_editTrigger.Adapter.Project.MessagePaths)
            {
                mpNames.Add(mp.Name);
            }
            m_editMessagePathLink.ProjectName = AppContainer.Project.Name;
            mplEdit = new MessagePathLink(this);
            mplEdit.projectName = m_editTrigger.Adapter.Project.Name;
            mplEdit.trigger = m_editTrigger;
            mplEditPane = new ViewPane();
            mplEditPane.Title = "Edit Message Path Link";
            mplEditPane.Content = mplEdit;
            mplEdit.Host = mplEditPane;
            mplEdit.originalPath = mpLink.MessagePathPath;
            mplEdit.messagePathPath.ItemsSource = mpNames;
            mplEdit.InitializeContent(m_editMessagePathLink, true, false);
            // The pane is measured before it is shown, so DesiredSize is valid for centering it
            // vertically on the list.
            mplEditPane.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity)); //Get Actual ContentSize
            Vector vec = VisualUtility.GetOffset(m_host, messagePathLinks);
            mplEditPane.XOffset = m_host.XOffset + vec.X;
            mplEditPane.YOffset = m_host.YOffset + vec.Y - mplEditPane.DesiredSize.Height / 2 + messagePathLinks.ActualHeight / 2;
            AppContainer.layout.AddPaneWithoutPositioning(mplEditPane);
            m_host.OpenModalChild(mplEditPane);
            mplEdit.messagePathPath.Focus();
        }
        /// <summary>
        /// Called by the child Pane when Editing a Message Path Link is Accepted.
        /// </summary>
        public void CompleteMessagePathLinkEdit()
        {
            if (m_bNewMessagePathLink)
            {
                // A new link is inserted above the current selection, or added at the end when
                // nothing is selected (index -1).
                int index = messagePathLinks.SelectedIndex;
                m_editMessagePathLink.MessagePath = AppContainer.Config.ResolveMessagePath(m_editMessagePathLink.MessagePathPath);
                if (index == -1)
                {//Nothing was selected
                    m_editTrigger.MessagePathLinks.Add(m_editMessagePathLink);
                }
                else
                {
                    m_editTrigger.MessagePathLinks.Insert(index, m_editMessagePathLink);
                }
                m_editMessagePathLink = null;
            }
            else
            {
                // This relies on the selection still being the one captured when editing started,
                // since the dialog is modal.
                CMessagePathLink mpLink = messagePathLinks.SelectedItems[0] as CMessagePathLink;
                m_editMessagePathLink.MessagePath = AppContainer.Config.ResolveMessagePath(m_editMessagePathLink.MessagePathPath);
                mpLink.MessagePath = m_editMessagePathLink.MessagePath;
                mpLink.MessagePathPath = m_editMessagePathLink.MessagePathPath;
                mpLink.HandshakeMode = m_editMessagePathLink.HandshakeMode;
                mpLink.StatusTagName = m_editMessagePathLink.StatusTagName;
            }
            mplEdit = null;
            mplEditPane = null;
        }
        /// <summary>
        /// Cleans up the Message Path Pane that is no longer open.
        /// </summary>
        public void CancelMessagePathLinkEdit()
        {
            mplEdit = null;
            mplEditPane = null;
        }
        /// <summary>
        /// Checks the Message Path Link Collection for a name match.
        /// </summary>
        /// <param name="path">The new Message Path Links name to be validated.</param>
        public bool ValidateMessagePathName(string path, out string errorMessage)
        {
            if (AppContainer.Config.ResolveMessagePath(path) == null)
            {
                errorMessage = "The selected Message Path does not exist in the configuration.";
                return false;
            }
            for (int n=0; n < m_editTrigger.MessagePathLinks.Count; n++)
            {
                // When editing, the link's own row is skipped, so keeping the same path does not
                // count as a duplicate. For new links and drops, every row is checked.
                if (m_bNewMessagePathLink || messagePathLinks.SelectedIndex != n)
                {
                    if (path == m_editTrigger.MessagePathLinks[n].MessagePathPath)
                    {
                        errorMessage = "The selected Message Path is already linked to this trigger.";
                        return false;
                    }
                }
            }
            errorMessage = "";
            return true;
        }
        /// <summary>
        /// Deletes the selected Message Path Links after confirmation.
        /// </summary>
        private void OnDeleteMessagePathLink(object sender, RoutedEventArgs e)
        {
            DeleteMessagePathLink();
        }
        /// <summary>
        /// Deletes the selected Message Path Links after confirmation.
        /// </summary>
        private void DeleteMessagePathLink()
        {
            if (m_readonly == true) return;

            if (messagePathLinks.SelectedItems.Count == 0)
            {
                AppContainer.ShowMessageBox("There are no Message Path Links selected to delete.", "Informational");
                return;
            }
            if (messagePathLinks.SelectedItems.Count > 1)
            {
                if (AppContainer.ShowMessageBox("Are you sure you want to delete the selected Message Path Links?", "Warning", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // Each Remove also takes the item out of SelectedItems, so the loop always
                    // reads index 0 until the selection is empty.
                    while (messagePathLinks.SelectedItems.Count > 0)
                    {
                        CMessagePathLink mlink = messagePathLinks.SelectedItems[0] as CMessagePathLink;
                        m_editTrigger.MessagePathLinks.Remove(mlink);
                    }
                }
                return;
            }
            CMessagePathLink mpLink = messagePathLinks.SelectedItems[0] as CMessagePathLink;
            if (AppContainer.ShowMessageBox("Are you sure you want to delete the link to " + mpLink.MessagePathPath + "?", "Warning", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                m_editTrigger.MessagePathLinks.Remove(mpLink);
            }
        }
        /// <summary>
        /// Opens a singleton content of the MessagePath
        /// </summary>
        private void OnOpenMessagePathPane(object sender, RoutedEventArgs e)
        {
            if (messagePathLinks.SelectedItems.Count == 0)
            {
                AppContainer.ShowMessageBox("There are no Message Paths selected to open.", "Informational");
                return;
            }
            if (messagePathLinks.SelectedItems.Count > 1)
            {
                AppContainer.ShowMessageBox("Multiple Message Paths are selected.\nYou must select a single Message Path to open.", "Informational");
                return;
            }

            CMessagePathLink mpLink = messagePathLinks.SelectedItems[0] as CMessagePathLink;
            AppContainer.layout.OpenMessagePathPane(mpLink.MessagePathPath, true);
        }
        /// <summary>
        /// Performs default New command tied to the State of the ribbon
        /// </summary>
        public override void PerformNewCmd()
        {
            if (m_newHander != null)
            {
                m_newHander();
            }
        }
        /// <summary>
        /// Performs default Delete command tied to the State of the ribbon
        /// </summary>
        public override void PerformDeleteCmd()
        {
            if (m_deleteHandler != null)
            {
                m_deleteHandler();
            }
        }

        private void LinkToAdapter_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenAdapterPane(m_parent, true);
        }
        /// <summary>
        /// Traps a preview apply for the content and can perform some known logic based on the state of the UI
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Delete is taken over while links are selected, so the key acts on the list and not
            // on a focused text box. Other keys are not passed to the base handler.
            if (e.Key == Key.Delete)
            {
                if (messagePathLinks.SelectedItems.Count > 0)
                {
                    DeleteMessagePathLink();
                }
                else
                {
                    base.OnPreviewKeyDown(e);
                }
                return;
            }
        }

        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            ViewPane pane = new ViewPane();
            pane.Title = "Advanced Trigger Settings";
            pane.HorizontalAlignment = HorizontalAlignment.Center;
            pane.VerticalAlignment = VerticalAlignment.Center;
            pane.Serialize = false;
            pane.Width = 345;

            m_advControl = new AdvTrigControl();
            m_advControl.HelpContextID = GetContextHelpID(); //Set the controls help context id
            m_advControl.Host = pane;
            m_advControl.Host.Closed += new RoutedEventHandler(AdvancedDialog_Closed);
            pane.Content = m_advControl;
            // The advanced dialog edits its own clone. Only ExeTimer is copied back on accept, so
            // other changes made in that dialog are dropped.
            m_advControl.Settings = (Trigger)this.m_editTrigger.Clone();
            m_advControl.ReadOnly = ReadOnly;
            AppContainer.layout.AddPaneWithoutPositioning(m_advControl.Host);
            if (Host != null)
            {
                Vector vec = VisualUtility.GetOffset(Host, Advanced);
                pane.HorizontalAlignment = HorizontalAlignment.Right;
                pane.VerticalAlignment = VerticalAlignment.Top;
                // A negative offset relative to the host width places the pane before layout has
                // produced real sizes. If it ends up off screen, it is centered instead.
                pane.XOffset = -0.5 * Host.ActualWidth; //Do this so it works before the screen is loaded
                pane.YOffset = Host.YOffset + vec.Y + Advanced.ActualHeight;
                m_advControl.UpdateLayout(); //Get the rest of the dimensions
                if (!pane.IsOnScreen)
                {
                    pane.XOffset = 0;
                    pane.YOffset = 0;
                    pane.HorizontalAlignment = HorizontalAlignment.Center;
                    pane.VerticalAlignment = VerticalAlignment.Center;
                }
                // The dialog opens only when a host exists. Without one, the pane is added but
                // never opened as modal.
                Host.OpenModalChild(m_advControl.Host);
            }
        }

        private void AdvancedDialog_Closed(object sender, RoutedEventArgs e)
        {
            if (m_advControl.ChangesAccepted == true)
            {
                m_editTrigger.ExeTimer = m_advControl.Settings.ExeTimer; //set just the triggers exe timer settings
            }
        }
    }
}
