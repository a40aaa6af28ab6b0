/*
 * Edits the supervisory control settings in a WPF pane. The constructor fills the method combo
 * box, offering some choices only under license. InitializeContent binds the view to the
 * configuration's live ControlStatus, and turning ReadOnly off rebinds it to a clone that takes
 * the edits. Typed or dropped control and status tags pass through two validators, and
 * ApplyChanges collects any needed struct and tag creation plus the status edit into one composite
 * command. ApplyChangesComplete or CancelChanges then drop the clone. SetupController shows which
 * controller is active: it runs at initialisation, after apply and on every device notification
 * until the host pane closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    public partial class SupervisoryControllerEditContent : ConfigToolContent, IEditableContent
    {
        /// <summary>
        /// Live settings from the configuration. They are bound while read-only, restored on cancel
        /// and cloned when editing starts.
        /// </summary>
        private ControlStatus m_controlStatus;
        /// <summary>
        /// Clone edited while the pane is editable. ApplyChanges and ExportEditableObject read it,
        /// so ReadOnly must have been set to false first. It is null after apply or cancel.
        /// </summary>
        private ControlStatus m_editControlStatus;
        /// <summary>
        /// Filled by AcquireLocks. ApplyChanges hands the first lock to the status edit command,
        /// and both completion paths return the list.
        /// </summary>
        private List<Lock> m_locks;
        private ViewPane m_host;
        private bool m_readonly;

        public SupervisoryControllerEditContent() : base()
        {
            DisplayScope = ProjectType.BF_OFFLINE | ProjectType.BF_ONLINE;
            // Removed only in pane_Closed, so the registration stays until a Host is set and that
            // pane closes.
            AppContainer.RegisterForDeviceNotifications(NotifyDeviceChanges);

            InitializeComponent();
            // Populate the available supervisory controller options
            superType.Items.Clear();
            // Backplane and EtherNet/IP appear only when licensed, while Controller Tags and None
            // are always offered. The item text must match SupervisoryControlTypeConverter's
            // strings and the "Controller Tags" test in EnableControls.
            if (AppContainer.LicenseActivation.IsControlLogixRackLicensed())
            {
                var cbi = new ComboBoxItem();
                cbi.Content = "Backplane";
                superType.Items.Add(cbi);
            }
            if (AppContainer.LicenseActivation.IsEthernetIPLicensed())
            {
                var cbi = new ComboBoxItem();
                cbi.Content = "EtherNet/IP";
                superType.Items.Add(cbi);
            }
            var cbi2 = new ComboBoxItem();
            cbi2.Content = "Controller Tags";
            superType.Items.Add(cbi2);
            var cbi3 = new ComboBoxItem();
            cbi3.Content = "None";
            superType.Items.Add(cbi3);
            // the xaml file binds to this content's DataContext in order to display the SupervisoryControler settings properly;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, so this check keeps the handlers from being
            // subscribed twice. Only controlTag is checked because both boxes are subscribed
            // together here and unsubscribed together in UserControl_Unloaded.
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(controlTag, typeof(SchemaDragObj)))
            {
                AppContainer.dragDropManager.SubscribeDrop(controlTag, typeof(SchemaDragObj), OnControlTagDrop, OnAllowDrop);
                AppContainer.dragDropManager.SubscribeDrop(statusTag, typeof(SchemaDragObj), OnStatusTagDrop, OnAllowDrop);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            AppContainer.dragDropManager.UnsubscribeDrop(controlTag);
            AppContainer.dragDropManager.UnsubscribeDrop(statusTag);
        }

        private void NotifyDeviceChanges()
        {
            // Re-reading on device changes keeps the controller name current when the owning
            // device is added, renamed or removed.
            SetupController();
        }

        public void InitializeContent()
        {
            // Must run before ReadOnly is set to false, because that setter clones
            // m_controlStatus.
            m_controlStatus = AppContainer.Config.ControlStatus;

            // This binds the view to be based on the 'DataContext' property of this class.
            this.DataContext = m_controlStatus;
            SetupController();
        }

        private DragDropEffects OnAllowDrop(DragDropUtility.DropArgs e)
        {
            // In read-only mode every drop is refused; otherwise dropped tags are copied as text,
            // not moved.
            if (m_readonly)
            {
                return DragDropEffects.None;
            }

            return DragDropEffects.Copy;
        }

        private bool ValidateControlTag(string tagPath, out string errorMessage)
        {
            errorMessage = "";
            // An empty path means no tag and is accepted; ApplyChanges skips empty paths the same
            // way.
            if (string.IsNullOrEmpty(tagPath))
                return true;

            try
            {
                // A ValidationException raised while resolving the path is caught below and its
                // message returned. Worked checks: INT32[3] passes, INT16[4] fails the element
                // count, and an array of 2 with another base type fails the type check.
                UITagSchema uiSchema = AppContainer.Config.validateTag(tagPath);

                // If the tag doesn't have 2 or 3 elements, or doesn't have 1 dimension, it's not a valid control tag.
                if (uiSchema.TagInst.Type.ArrayDims == null || uiSchema.TagInst.Type.ArrayDims.Length != 1
                    || (uiSchema.TagInst.Type.ArrayDims[0] != 2 && uiSchema.TagInst.Type.ArrayDims[0] != 3))
                {
                    errorMessage = "The control tag must be an INT16 or INT32 array with 2 or 3 elements.";
                    return false;
                }

                // Make sure it's an int16 or an int32;
                if ((uiSchema.TagInst.Type.BaseType != Config.BaseType.INT16) && (uiSchema.TagInst.Type.BaseType != Config.BaseType.INT32))
                {
                    errorMessage = "The control tag must be an INT16 or INT32 array with 2 or 3 elements.";
                    return false;
                }
            }
            catch (ValidationException ex)
            {
                errorMessage = ex.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same shape as ValidateControlTag, but the array must have exactly 4 elements and the tag
        /// must also be writeable. For example, a non-writeable INT16[4] passes the first two
        /// checks and fails only the third.
        /// </summary>
        private bool ValidateStatusTag(string tagPath, out string errorMessage)
        {
            errorMessage = "";
            if (string.IsNullOrEmpty(tagPath))
                return true;

            try
            {
                UITagSchema uiSchema = AppContainer.Config.validateTag(tagPath);

                // If the tag doesn't have 4 elements, or doesn't have 1 dimension, it's not a valid status tag.
                if (uiSchema.TagInst.Type.ArrayDims == null || uiSchema.TagInst.Type.ArrayDims.Length != 1 
                    || uiSchema.TagInst.Type.ArrayDims[0] != 4)
                {
                    errorMessage = "The status tag must be an INT16 or INT32 array with 4 elements.";
                    return false;
                }

                // Make sure it's an int16 or an int32;
                if ((uiSchema.TagInst.Type.BaseType != Config.BaseType.INT16) && (uiSchema.TagInst.Type.BaseType != Config.BaseType.INT32))
                {
                    errorMessage = "The status tag must be an INT16 or INT32 array with 4 elements.";
                    return false;
                }

                // Make sure its writeable.
                if (!uiSchema.TagInst.Writeable)
                {
                    errorMessage = "The status tag specified has not been configured as a writeable tag.\n" + 
                        "To make it writeable, go to the Tag List, right-click on the tag and select \"Make tag writeable\".";
                    return false;
                }
            }
            catch (ValidationException ex)
            {
                errorMessage = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Drops are accepted only from an Automation schema with at least one entry, and only the
        /// first entry's name is used. On failure the message is shown and the text box keeps its
        /// old value.
        /// </summary>
        public void OnControlTagDrop(DragDropUtility.DropArgs args)
        {
            TextBox textBox = args.SubscribedElement as TextBox;
            SchemaDragObj obj = args.Data as SchemaDragObj;

            if (textBox != null && obj != null && 
                obj.ParentSchema.SchemaType == SELLELIN.valreNo.EditModel.UISchemas.SchemaType.Automation &&
				obj.Entries.Count > 0)
            {
                string tagPath = obj.Entries[0].Name;
                if (!ValidateControlTag(tagPath, out string errorMessage))
                {
                    AppContainer.ShowMessageBox(errorMessage, "Error");
                    return;
                }
                textBox.Text = tagPath;
				textBox.Focus();
			}
        }
        /// <summary>
        /// Mirrors OnControlTagDrop, with the status tag rules applied instead.
        /// </summary>
        public void OnStatusTagDrop(DragDropUtility.DropArgs args)
        {
            TextBox textBox = args.SubscribedElement as TextBox;
            SchemaDragObj obj = args.Data as SchemaDragObj;

            if (textBox != null && obj != null &&
				obj.ParentSchema.SchemaType == SELLELIN.valreNo.EditModel.UISchemas.SchemaType.Automation &&
				obj.Entries.Count > 0)
            {
                string tagPath = obj.Entries[0].Name;
                if (!ValidateStatusTag(tagPath, out string errorMessage))
                {
                    AppContainer.ShowMessageBox(errorMessage, "Error");
                    return;
                }
                textBox.Text = tagPath;
				textBox.Focus();
			}
        }

        public ViewPane Host
        {
            // Closing the pane set here is what removes the device-notification registration.
            set { m_host = value; m_host.Closed += pane_Closed; }
            get { return m_host; }
        }

        void pane_Closed(object sender, RoutedEventArgs e)
        {
            // Detaches itself first, then stops device notifications for this content.
            m_host.Closed -= pane_Closed;
            AppContainer.UnRegisterForDeviceNotifications(NotifyDeviceChanges);
        }

        public bool ReadOnly
        {
            get
            {
                return this.m_readonly;
            }
            set
            {
                this.m_readonly = value;
                // The tag boxes are enabled or cleared by EnableControls, based on the selected
                // method and the new read-only state.
                superType.IsEnabled = !this.m_readonly;
                EnableControls();
                // Only switching to editable makes a fresh clone and rebinds to it. Switching back
                // to read-only leaves the DataContext unchanged.
                if (!this.m_readonly)
                {
                    m_editControlStatus = m_controlStatus.Clone() as ControlStatus;
                    this.DataContext = m_editControlStatus;
                }
            }
        }

        public List<Lock> AcquireLocks()
        {
            // Each call builds a new list holding a single HWObject lock keyed
            // "SupervisoryController"; ApplyChanges relies on it being at index 0.
            m_locks = new List<Lock>();
            m_locks.Add(new Lock(LockType.HWObject, "SupervisoryController"));
            return m_locks;
        }

        public EditCommand ApplyChanges()
        {
            CompositeEditCommand compositeEditCommand = new CompositeEditCommand(AppContainer.Config.ConfigVersion);

            // If we have control status access and we are using tags, we need to create the struct / tag containing these tags, if it hasn't been created yet.
            if (m_editControlStatus.Method == ControlStatus.ControlMethod.TAG)
            {
                if (!string.IsNullOrEmpty(m_editControlStatus.ControlTagPath))
                {
                    // Existence is checked first so a missing tag gets its own message, and only
                    // then the type and size rules. Any failure throws before a command is built.
                    TagInst uiSchema = AppContainer.Config.ResolveTagReference(m_editControlStatus.ControlTagPath, false, false);
                    // Handle if the Control tag does not exist
                    if (uiSchema == null)
                    {
                        throw new ValidationException("Control tag does not exist.");
                    }
                    
                    // Validate the tags before continuing.
                    if (!ValidateControlTag(m_editControlStatus.ControlTagPath, out string errorMessage))
                    {
                        throw new ValidationException(errorMessage);
                    }
                }
                if (!string.IsNullOrEmpty(m_editControlStatus.StatusTagPath))
                {
                    TagInst uiSchema = AppContainer.Config.ResolveTagReference(m_editControlStatus.StatusTagPath, false, false);
                    // Handle if the Status tag does not exist
                    if (uiSchema == null)
                    {
                        throw new ValidationException("Status tag does not exist.");
                    }
                    // Validate the tags before continuing.
                    if (!ValidateStatusTag(m_editControlStatus.StatusTagPath, out string errorMessage))
                    {
                        throw new ValidationException(errorMessage);
                    }
                }

                // GenerateTagInsts fills both dictionaries. If any generated struct or tag already
                // exists in its parent, the whole apply aborts with InvalidObjectException.
                // Nothing is executed here: commands are only queued, struct definitions before
                // tag instances.
                Dictionary<string, StructDef> structDic = new Dictionary<string, StructDef>();
                Dictionary<string, TagInst> tagInstDic = new Dictionary<string, TagInst>();
                m_editControlStatus.GenerateTagInsts(AppContainer.Config, tagInstDic, structDic, false);
                foreach (KeyValuePair<string, StructDef> structDicItem in structDic)
                {
                    // check to make sure the structure doesn't already exist in the config

                    if (structDicItem.Value.Parent.StructDefs.Contains(structDicItem.Value.Name))
                    {
                        throw new SELLELIN.valreNo.EditModel.Exceptions.InvalidObjectException();
                    }

                    // edit command for creating controller tags struct type

                    CreateStructDefCommand structDefCmd = new CreateStructDefCommand(AppContainer.Config.ConfigVersion, structDicItem.Value.Parent.Name, structDicItem.Value);
                    compositeEditCommand.AddCommand(structDefCmd);
                }
                foreach (KeyValuePair<string, TagInst> tagInstdicItem in tagInstDic)
                {
                    // check to make sure the tag doesn't already exist in the config

                    if (tagInstdicItem.Value.Parent.TagInsts.Contains(tagInstdicItem.Value.Name))
                    {
                        throw new SELLELIN.valreNo.EditModel.Exceptions.InvalidObjectException();
                    }

                    // edit command for creating controller tags instance containing control and status tags and its respective subitems

                    CreateTagInstCommand tagInstCmd = new CreateTagInstCommand(AppContainer.Config.ConfigVersion, tagInstdicItem.Value.Parent.Name, tagInstdicItem.Value);
                    compositeEditCommand.AddCommand(tagInstCmd);
                }
            }
            //Edit command for changing the control status settings

            EditControlStatusCommand editStatusCmd = new EditControlStatusCommand(AppContainer.Config, m_editControlStatus);
			// Without AcquireLocks m_locks is null and the lock handover is skipped.
			if(m_locks != null)
				editStatusCmd.MoveLockToUIManagedLocks(m_locks[0]);
            // Added last, so the settings change follows any struct or tag creation it refers to.
            compositeEditCommand.AddCommand(editStatusCmd);

            return compositeEditCommand;
        }

        public List<Lock> ApplyChangesComplete()
        {
            // Re-reads the applied settings from the configuration and refreshes the controller
            // display from them.
            m_controlStatus = AppContainer.Config.ControlStatus;
            m_editControlStatus = null;
            SetupController();
            return m_locks;
        }

        public List<Lock> CancelChanges()
        {
            m_editControlStatus = null;
            // Rebinding to the live settings makes the view drop the clone's unapplied edits.
            this.DataContext = m_controlStatus;
            return m_locks;
        }

        public void GetObjectFocus()
        {
            this.superType.Focus();
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.Supervisory_Controller_Settings;
        }
        /// <summary>
        /// Requires an active edit clone; see m_editControlStatus.
        /// </summary>
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            return m_editControlStatus.Export(xmlDoc);
        }
        public string[] GetKeyContent()
        {
            return CreateKeyContent("SupervisoryController");
        }
        /// <summary>
        /// The key is a one-element array holding just the module name.
        /// </summary>
        public static string[] CreateKeyContent(string module)
        {
            return new string[] { module };
        }

        /// <summary>
        /// Writes only an empty marker element; Import rebuilds all state from the configuration
        /// instead of from the XML.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("SupervisoryControllerEditContent");
            return elem;
        }

        public void Import(XmlElement elem)
        {
            // The element's content is not read. Any failure while reloading from the
            // configuration is wrapped in an XmlException.
            try
            {
                InitializeContent();
            }
            catch (Exception ex)
            {
                throw new XmlException("Unexpected XML format at SupervisoryControllerEditContent.Import(XmlElement)", ex);
            }
        }

        private void EnableControls()
        {
            // Items are added as ComboBoxItem, so SelectedValue is the item itself. With nothing
            // selected the boxes are left as they are.
            var cbi = superType.SelectedValue as ComboBoxItem;
            if (cbi == null) return;
            // Controller Tags is the only control method that utilizes control and status tags, so enable those for editing.
            if (cbi.Content as string == "Controller Tags")
            {
                // The controls are editable only when the content is not read-only.
                controlTag.IsEnabled = !m_readonly;
                statusTag.IsEnabled = !m_readonly;
            }
            else
            {
                // We need to manually clear these to get two-way binding on the control and status tags to update
                // the undo / redo stack when there are changes. Setting IsEnabled = false was skipping the update
                // on the text box binding and not allowing empty fields to be undone / redone.
                controlTag.IsEnabled = false;
                statusTag.IsEnabled = false;
                controlTag.Clear();
                statusTag.Clear();
            }
        }

        private void superType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting another method clears both tag boxes through EnableControls, and the
            // binding records that change.
            EnableControls();
        }

        /// <summary>
        /// Reads the applied configuration, not the edit clone, so the display reflects the saved
        /// method. None and Controller Tags are labelled directly, while Backplane and EtherNet/IP
        /// ask the executable which controller owns the connection.
        /// </summary>
        private void SetupController()
        {
            // If no configuration has been done to connect to externally managed supervisory controller, then there should be no 
            // controller that is connected. So skip requesting the scheduled connection info and the reaction to it.
            if (AppContainer.Config.ControlStatus.Method == ControlStatus.ControlMethod.NONE)
            {
                controller.Text = "None";
                controller.Foreground = Brushes.Gray;
                controller.ToolTip = null;

                return;
            }
            if (AppContainer.Config.ControlStatus.Method == ControlStatus.ControlMethod.TAG)
            {
                controller.Text = "Controller tags";
                controller.Foreground = Brushes.Green;
                controller.ToolTip = null;

                return;
            }

            // The 'Controller' TextBlock should indicate the currently active supervisory controller.
            // Request the info from the executable.
            GetScheduledConnectionInfoCommand cmd = new GetScheduledConnectionInfoCommand();
			// With no comm client no request is sent and the label keeps its previous text. The
			// reply arrives in ScheduledConnectionInfoReceived.
			AppContainer.commClient?.SendCommandAsync(cmd, null, ScheduledConnectionInfoReceived, Dispatcher);
        }

        private void ScheduledConnectionInfoReceived(CommandResponse resp, object contextObj)
        {
            // Any other status is ignored and the label stays unchanged. Otherwise there are three
            // outcomes: no connection shows gray, an owner whose serial number and vendor ID match
            // no configured device shows dark goldenrod, and a match shows that device's
            // configured name in green.
            if (resp.Status == CommandResponse.CommandStatus.GotScheduledConnectionInfo)
            {
                GetScheduledConnectionInfoResponse info = resp as GetScheduledConnectionInfoResponse;
                if (info != null && AppContainer.Config != null && AppContainer.Config.ControlStatus != null)
                {
                    if (info.Info.CurrentConnection == ControlStatus.ControlMethod.NONE)
                    {
                        controller.Text = "No controller configured with an add-on profile";
                        controller.ToolTip = "See help topic (press F1) 'Supervisory Controller Settings' for details on configuring up an add-on profile in RSLogix5000 Software.";
                        controller.Foreground = Brushes.Gray;
                    }
                    else
                    {
                        DevInst devInst = AppContainer.Config.GetDeviceFromSerialNumberAndVendorID(info.Info.OwnerSerialNumber, info.Info.OwnerVendorId);
                        if (devInst == null)
                        {
                            controller.Text = "No controller found with supervisory serial number";
                            controller.Foreground = Brushes.DarkGoldenrod;
                            controller.ToolTip = "Create or edit the controller and update the serial number.";
                        }
                        else
                        {
                            controller.Text = devInst.ConfiguredName;
                            controller.Foreground = Brushes.Green;
                            controller.ToolTip = null;
                        }
                    }
                }
            }
        }

        private void OpenTagList(object sender, RoutedEventArgs e)
        {
            // Opens the automation schema, which is the drag source for the tag drops, passing the
            // button along.
            AppContainer.layout.OpenAutomationSchema(OpenTagListButton);
        }

    }
}
