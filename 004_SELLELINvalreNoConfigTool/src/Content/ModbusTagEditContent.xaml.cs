/*
 * Provides the pane for adding or editing one Modbus tag on a device. Initialize picks new or edit
 * mode from the tag in DataContext, and the fields are filled either from defaults or by parsing
 * the tag's register address. Changing the register type, data type or offset regenerates the
 * suggested name. OK, or choosing Yes when the pane is closing, validates the fields and builds an
 * edited tag copy. It then sends either a create command or a composite edit, which may include
 * array-element deletions, child edits and dependency updates worked out on a cloned config.
 * EditCompleteCallback then closes the pane and releases the lock, or prepares the next add. m_new
 * and m_closing steer all of these paths.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Collections.Generic;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.ConfigTool.UICommands;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.Services;
using Input = System.Windows.Input;
using SELLELIN.valreNo.EditModel.DeviceClasses;


namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for ModbusTagEditContent.xaml
    /// </summary>
    public partial class ModbusTagEditContent : EditContent, IPaneContent, ITagEditContent
    {
        /// <summary>
        /// Last generated name. AssignAutoName overwrites the name box only while it still equals
        /// this value or is empty, so a name the user typed is kept.
        /// </summary>
        private string m_oldAutoName;
        /// <summary>
        /// True when the tag had no name at Initialize. It selects create or edit in every method,
        /// and ReleaseLock does nothing while it is true.
        /// </summary>
        private bool m_new;
        /// <summary>
        /// Set just before the pane is closed by code, so that OnHostClosing does not ask again.
        /// Failure paths reset it so that a later close will prompt again.
        /// </summary>
        private bool m_closing;
        private ModbusDevInst m_device;  // instance will always exist when this content is created so it need not be created here
        private ModbusTagInst m_tagInst = null;
        /// <summary>
        /// Holds the lock passed to Initialize for an existing tag. It stays null when no lock was
        /// given, and that null is what ReleaseLock puts into the UnlockCommand.
        /// </summary>
        private List<Lock> m_locks = null;
        private ViewPane m_host;

        public ModbusTagEditContent()
        {
            // The content is shown both online and offline.
            this.DisplayScope = Layout.ProjectType.BF_ONLINE | Layout.ProjectType.BF_OFFLINE;
            InitializeComponent();
        }

        /// <summary>
        /// Initialize tag editing
        /// Need to locate the device and tag instance (if existing one) and setup the fields for edit
        /// </summary>
        /// <param name="dev">device to which this tag belong</param>
        public void Initialize(DevInst dev, Lock Lock)
        {
            // With a null device nothing is set up and only the focus call runs. Otherwise
            // DataContext must already hold the ModbusTagInst, because its Name is read right
            // away.
            if (dev != null)
            {
                m_tagInst = this.DataContext as ModbusTagInst;
                m_device = dev as ModbusDevInst;

                // An empty name marks a tag being created rather than edited.
                if (string.IsNullOrEmpty(m_tagInst.Name))
                {
                    InitializeNewContent();
                }
                else
                {
                    // A lock is kept only for existing tags, since ReleaseLock never unlocks in
                    // new mode.
                    if (Lock != null)
                    {
                        m_locks = new List<Lock>();
                        m_locks.Add(Lock);
                    }
                    InitializeContent();
                }
            }
            name.Focus();						
        }

        public ViewPane Host
        {
            get { return m_host; }
            // Assigning a host hooks OnHostClosing, so any close of the pane passes through the
            // apply-changes prompt.
            set
            {
                m_host = value;
                if (value != null)
                    value.Closing += OnHostClosing;
            }
        }
        private void OnHostClosing(object sender, ClosingEventArgs e)
        {
            // Forced closes and closes started by this class itself (m_closing) skip the prompt.
            if (!e.ForceClose && !m_closing)
            {
                if (AnyChangesMade())
                {
                    MessageBoxResult r = AppContainer.ShowMessageBox("Do you want to apply your changes before closing?",
                        "Apply Changes?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);
                    switch (r)
                    {
                        // Yes cancels this close because DoComplete finishes asynchronously. Its
                        // callback, or its no-change branch, closes the host again with m_closing
                        // already set. No releases the lock and lets the close go ahead. Cancel,
                        // or any other result, keeps the pane open.
                        case MessageBoxResult.Yes:
                            m_closing = true; // this flag is to avoid reentrance thru host closing callback
                            DoComplete();
                            e.Cancel = true;
                            break;
                        case MessageBoxResult.No:
                            DoCancel();
                            break;
                        default:
                            e.Cancel = true;
                            break;
                    }
                }
                else
                    DoCancel();
            }
        }
        public void InitializeNewContent()
        {
            // Defaults for a new tag. The register and data type must match, because
            // OnRegisterTypeChanged only offers BOOL for coils.
            m_new = true;
            RegisterType.Text = "Coil (0)";
            Offset.Text = "1";
            DataType.Text = "BOOL";
            arrDim.Text = "0";

            // After a successful add the pane stays open for further adds (see
            // EditCompleteCallback), hence Add and Done.
            OkButton.Content = "Add";
            CancelButton.Content = "Done";

            // Starting from the default address, so the first field change replaces the empty name
            // with a generated one.
            m_oldAutoName = CreateAutoName(RegisterType.Text, Offset.Text, false);
        }
        public void InitializeContent()
        {
            m_new = false;
            if (m_tagInst != null)
            {	// initialize content with existing device
                name.Text = m_tagInst.Name;
                // Fills register type, data type, offset and array dimension from the stored
                // address. This must come before CreateAutoName, which reads DataType and arrDim
                // from the controls.
                ParseMBAddress(m_tagInst.RegName);
            }
            // If the existing name equals the generated one, it keeps following field changes like
            // a new tag's name.
            m_oldAutoName = CreateAutoName(RegisterType.Text, Offset.Text, false);

            // Registered only in edit mode. ReleaseLock removes it again.
            AppContainer.m_edits.Add(this);  // add to appContainer list of currently edited device controls
        }
        public override void CancelChanges()
        {
            ReleaseLock();
        }
        private void ReleaseLock()
        {
            if (m_new == false)
            {
                // The unlock is sent only when a comm client exists, but the content is removed
                // from m_edits either way.
                UnlockCommand cmd = new UnlockCommand();
                cmd.Locks = m_locks;
                if (AppContainer.commClient != null)
                    AppContainer.commClient.SendCommand(cmd);
                AppContainer.m_edits.Remove(this);
            }
        }
        #region ContentImplementation
        /// <summary>
        /// This method is used to tell caller what tag we are working on
        /// </summary>
        /// <returns></returns>
        public override XmlElement GetOriginalXML()
        {
            // New tags have no original, so callers get null for them.
            if (m_new || m_tagInst == null)
                return null;
            XmlDocument doc = new XmlDocument();
            return m_tagInst.Export(doc);
        }
        public override XmlElement GetEditedXML()
        {
            // Validation failures thrown by GetEditedTagInst are turned into a null result here
            // rather than shown to the user.
            try
            {
                TagInst ti = GetEditedTagInst();
                XmlDocument doc = new XmlDocument();
                return ti.Export(doc);
            }
            catch (Exception)
            {
            }
            return null;
        }

        #endregion

        #region Device Editing

        private void OnOK(object sender, RoutedEventArgs e)
        {
            DoComplete();
        }

        private TagInst GetEditedTagInst()
        {
            // Checks the name, offset and array dimension. It throws ValidationException with
            // focus moved to the bad field.
            ValidateControls();  // May throw exception

            BinaryDataType dataType = GetDataType();
            if (dataType == null)
            {
                DataType.Focus();
                throw new ValidationException("Invalid Type.");
            }

            ModbusTagInst ti;
            // Edits work on a clone so that m_tagInst stays the original. DoComplete still needs
            // it for the change check, the array-deletion check and the edit command.
            if (m_new)
                ti = new ModbusTagInst(m_device, name.Text, dataType);
            else
            {  // clone since we are creating edit copy
                ti = m_tagInst.Clone() as ModbusTagInst;
                ti.Name = name.Text;
                ti.Type = dataType;
            }

            // dataType is a fresh object from GetDataType, so setting ArrayDims does not touch the
            // shared prototypes.
            ti.Type.ArrayDims = GetArrayDims();

            // bAddr true builds the stored register address, while the auto name uses false.
            ti.RegName = CreateAutoName(RegisterType.Text, Offset.Text, true);

            /// mark as user created 
            ti.UserCreated = true;           
            String curSelRegTypeStr = RegisterType.Text;
            // Tags in the status-bit and input-register spaces are marked read-only. The other two
            // spaces are writable.
            if (curSelRegTypeStr == "Status Bit (1)" || curSelRegTypeStr == "Input Register (3)")
                ti.IsReadonly = true;
            else
                ti.IsReadonly = false;

            return ti;
        }

        /// <summary>
        /// Create command and send to server
        /// </summary>
        private void DoComplete()
        {
            TagInst ti;

            try
            {
                ti = GetEditedTagInst();  // May throw exception
            }
            catch (Exception ex)
            {
                // Reset so that a later close of the pane prompts again instead of skipping the
                // question.
                m_closing = false;
                AppContainer.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                return;
            }

            EditCommand editCmd;
            if (m_new == false)
            {  // check if there are any changes at all
                XmlElement oldTagInstXml = GetOriginalXML();
                XmlDocument doc = new XmlDocument();
                XmlElement tiXml = ti.Export(doc);
                // When CheckForChanges finds no difference between the exported original and
                // edited XML, nothing is sent. The pane closes, unless a close is already under
                // way, and the lock is released.
                if (CheckForChanges(oldTagInstXml, tiXml) == false)
                {
                    if (m_closing == false && m_host != null)
                    {
                        m_closing = true;
                        m_host.Close();
                    }
                    ReleaseLock();
                    return;
                }
            }

            if (m_new)
            {  // command to create new tag
                // Each later early return calls StopBlocking, and a sent command is unblocked in
                // EditCompleteCallback.
                busy.StartBlocking("Creating tag...");

                editCmd = new UICreateTagInstCommand(AppContainer.Config.ConfigVersion, m_device.Path, ti);
            }
            else
            {							
                busy.StartBlocking("Editing tag...");

                /// Handle array dimension changes if this tag is NOT a single tag
                List<TagInst> tagInstsToDelete = new List<TagInst>();
                // Fills tagInstsToDelete with the tags that the change from the old type to the
                // new type (such as array dimensions) leaves out of range.
                m_device.GetTagInstsToDeleteBecauseOfArrayEdit(m_tagInst.Name, "", m_tagInst.Type, ti.Type, tagInstsToDelete);
                
                if (tagInstsToDelete.Count > 0) {
                   
                    TagInUseVisitor TagInUseVisitor = new TagInUseVisitor(tagInstsToDelete, true);
                    AppContainer.Config.accept(TagInUseVisitor); // Visitor patter implementation
                    /// if the tag we are editing is used in another object in an invalid way the complain and put object in the need to edit list
                    if (TagInUseVisitor.bIsUsed == true) {
                        m_closing = false;
                        busy.StopBlocking();
                        AppContainer.ShowMessageBox("You have changed the array dimensions of the tag.\nSome of the uses of the array are now outside the scope of the array bounds.\nYou must delete all invalid array bound references to this tag\nbefore you can make these array dimension changes.", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                        String pName = "Objects with invalid array references to tag '" + m_tagInst.ShortPath + "'";
                        ViewPane needsEditPane = AppContainer.layout.OpenNeedsEditPane(pName, Host.XOffset+Host.MinWidth,Host.YOffset+Host.MinHeight, Host.HorizontalAlignment, Host.VerticalAlignment);
                        if (needsEditPane.Content is NeedsEditContent)
                            (needsEditPane.Content as NeedsEditContent).FillNeedsEditList(TagInUseVisitor.usedByList);
                        return;
                    }
                }
                editCmd = new EditTagInstCommand(AppContainer.Config, m_device.Path, m_tagInst, ti, false);

                // The tag's UISchema lock is handed to the command.
                Lock l = new Lock(LockType.UISchema, m_tagInst.Path);
                editCmd.MoveLockToUIManagedLocks(l);

                // Order inside the composite: the tag edit first, then the deletions, then
                // whatever GetChildTagInstsEdits appends. That call also collects the child tags
                // whose type changed.
                CompositeEditCommand compoCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                compoCmd.AddCommand(editCmd);

                /// handle what might be required if this device is not single and size type has changed
                foreach (TagInst c in tagInstsToDelete)
                {
                    DeleteTagInstCommand deleteTagInstCmd = new DeleteTagInstCommand(AppContainer.Config, m_device.Path, c);                  
                    compoCmd.AddCommand(deleteTagInstCmd);
                }

                List<TagInst> typeModifiedChildTags = new List<TagInst>();
                try
                {
                    m_device.GetChildTagInstsEdits(AppContainer.Config, tagInstsToDelete, typeModifiedChildTags, compoCmd, m_tagInst, ti);
                }
                catch (ValidationException eEx)
                {
                    m_closing = false;
                    busy.StopBlocking();
                    AppContainer.ShowMessageBox(eEx.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                    return;
                }

                editCmd = compoCmd;

                // Dependants need updating only if the short path or data type changed, or if a
                // child tag's type changed.
                if ((m_tagInst.ShortPath != ti.ShortPath) ||
                    (!EditModel.DataType.compareDataTypes(m_tagInst.Type, ti.Type)) || typeModifiedChildTags.Count > 0)
                {

                    /// issue the tag update command here after tag edit, to update dependancies
                    CompositeEditCommand tagUpdateCompoCmd = CreateTagUpdateCommands(editCmd, m_tagInst, ti, typeModifiedChildTags);
                    // Null means the trial run failed or the user declined to stop running
                    // objects. In both cases nothing is sent.
                    if (tagUpdateCompoCmd == null)
                    {
                        m_closing = false;
                        busy.StopBlocking();
                        return;
                    }
                    // With no update commands the edit composite is sent alone.
                    if (tagUpdateCompoCmd.Count > 0)
                    {
                        CompositeEditCommand compCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                        compCmd.AddCommand(editCmd);
                        compCmd.AddCommand(tagUpdateCompoCmd);
                        editCmd = compCmd;
                    }
                }
            }

            // The result arrives in EditCompleteCallback through the dispatcher.
            AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(editCmd, new EditCommandCallback(EditCompleteCallback), Dispatcher, null);
        }

        private CompositeEditCommand CreateTagUpdateCommands(EditCommand cmd, TagInst oldTagInst, TagInst newTagInst, List<TagInst> typeModifiedChildTags)
        {
            /// create a new editable config object and apply the command so that the dependency list can be generated correctly
            XmlDocument configDoc = new XmlDocument();

            // The config is cloned through an XML round trip with a fresh factory. The live
            // AppContainer.Config is only read here, for the clone and for the stop checks.
            AppContainer.Config.Export(configDoc);
            UIConfigObjectFactory foctory = new UIConfigObjectFactory();
            UICommandFactory cmdFactory = new UICommandFactory(foctory);
            UIConfig TaglistSCloneConfig = new UIConfig(configDoc.DocumentElement, foctory);

            TaglistSCloneConfig.AutomationSchema = AppContainer.Config.AutomationSchema;
            TaglistSCloneConfig.TagLists = new ObsConfigObjCollection<UIDevSchema>();
            // Tag lists are cloned one by one so that changing a schema below does not change the
            // live ones. AutomationSchema is shared by reference.
            foreach (UIDevSchema ts in AppContainer.Config.TagLists)
                TaglistSCloneConfig.TagLists.Add(ts.Clone() as UIDevSchema);

            UIDevSchema origUIDevSchema;
            // The parent schema of the new tag gets the old tag swapped for the edited one. If no
            // schema has that name, the clone keeps the old tag.
            if (TaglistSCloneConfig.TagLists.TryGetValue(newTagInst.Parent.Name, out origUIDevSchema))
            {
                origUIDevSchema.RemoveChild(oldTagInst.Name); // Delete the old tag from the clone
                origUIDevSchema.AddTag(oldTagInst.Parent, newTagInst);  // Add the Edited tag to the clone
            }



            /// wrap the edit command in a resolve references command since its a device edit and will change the 
            // dependancies for the object
            CompositeEditCommand resolvedEditCmd = EditCommandHandler.CreateResolveReferencesWrapperCommand(cmd.CleanCommand(cmdFactory) as EditCommand);
            // The cleaned command, wrapped so references resolve, is run on the clone as "user".
            // This gives the dependency visitor a config that already reflects the edit.
            CommandResponse response = TaglistSCloneConfig.ExecuteCommand("user", resolvedEditCmd);

            /// Reset the configVersionNumber in the Clone of the Config object that we just used to generate the command because it was not responsible for creating any versioned changes
            TaglistSCloneConfig.ConfigVersion--;

            if (response == null || response.Status != CommandResponse.CommandStatus.Success)
            {
                AppContainer.ShowMessageBox("Tag update failed.", "Error");
                return null;
            }

            // The visitor walks the edited clone and collects the commands that bring dependants
            // in line with the new tag and the changed child tags.
            TagUpdateVisitor visitor = new TagUpdateVisitor(TaglistSCloneConfig, m_tagInst, newTagInst, typeModifiedChildTags);
            TaglistSCloneConfig.accept(visitor);
            CompositeEditCommand compoCmd = visitor.compositeCmd;

            // If applying the updates would stop running objects, the user must confirm. Any
            // answer but Yes returns null.
            if (compoCmd.AnyRunningStopEntries(AppContainer.Config))
            {
                MessageBoxResult r = AppContainer.ShowMessageBox("Tag has dependent objects.\nDo you wish to stop the following objects and update the tag?\n" + compoCmd.GetStopTriggersWarningList(AppContainer.Config), "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (r != MessageBoxResult.Yes) return null;
            }

            return compoCmd;
        }

        private void EditCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            busy.StopBlocking();

            // A successful edit closes the pane with m_closing set, so no apply prompt appears,
            // and releases the lock.
            if (response.Status == CommandResponse.CommandStatus.Success)
            {
                if (m_new == false)
                {
                    if (m_host != null)
                    {
                        m_closing = true; // to avoid asking if user wants to apply changes since we commited properly already
                        m_host.Close();
                    }
                    ReleaseLock();
                    return;
                }
                else
                {
                    // A successful create started from the closing prompt just finishes the close.
                    if (m_closing)
                    {
                        if (m_host != null)
                            m_host.Close();
                        return;
                    }
                    /// if edit was for a new tag instance and it succeeded, create another new
                    /// content and increment the offset for it automatically
                    int arrDims = 1;

                    int[] arrDimsCheck = null;

                    arrDimsCheck = GetArrayDims();
                    if (arrDimsCheck != null && arrDimsCheck.Length > 0)
                    {
                        arrDims = arrDimsCheck[0];
                    }
                    Offset.Text = ModbusTagInst.IncrementOffset(m_device, DataType.Text, Offset.Text, arrDims);
                }
            }
            else
            {
                // Cleared so that closing after a failure asks about applying again.
                m_closing = false;
                if (m_new)
                {
                    if (response is CompositeCommandResponse)
                    {
                        CompositeCommandResponse compResponse = response as CompositeCommandResponse;
                        // When the last sub-response of a composite says the object already
                        // exists, the duplicate-name message is shown instead of the generic one.
                        if (compResponse.Responses.Count > 0 && compResponse.Responses[compResponse.Responses.Count - 1].Status == CommandResponse.CommandStatus.ObjectAlreadyExists)
                        {
                            AppContainer.ShowMessageBox("Create tag failed!\nA tag with this name already exists in this device." + response.FailureReason, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                            return;
                        }
                    }

                    AppContainer.ShowMessageBox("Create tag failed!\n" + response.FailureReason, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }

                else
                    AppContainer.ShowMessageBox("Edit tag failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }


        #endregion

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            if (m_host != null)
                m_host.Close();
        }

        private void DoCancel()
        {
            ReleaseLock();
        }

        private void ValidateControls()
        {
            string errMsg = null;
            // The name rule comes from Config.IsTagNameValid, which also supplies the message.
            if (Config.IsTagNameValid(name.Text, out errMsg) == false)
            {
                name.Focus();
                throw new ValidationException(errMsg);		// abort
            }

            int offset;
            if (int.TryParse(Offset.Text, out offset) == false)
            {
                Offset.Focus();
                throw new ValidationException("Offset must be an integer.");		// abort
            }
            // Offsets run from 1 to 65535.
            if (offset < 1 || offset > 0xFFFF)
            {
                Offset.Focus();
                throw new ValidationException("Offset must be >= 1 and <= 65535.");		// abort
            }

            int arrDim = 0;
            if (int.TryParse(this.arrDim.Text, out arrDim) == false)
            {
                // An empty array box means a scalar, while non-numeric text is an error.
                if (String.IsNullOrEmpty(this.arrDim.Text)) {
                    arrDim = 0;
                } else 
                {
                    this.arrDim.Focus();
                    throw new ValidationException("Array dimension must be an integer.");		// abort
                }
            }
            if (arrDim < 0 || arrDim > 0xFFFF)
            {
                this.arrDim.Focus();
                throw new ValidationException("Array dimension must be >= 0 and <= 65535.");		// abort
            }

            // For an array, the offset of the last element is found by advancing arrDim-1 elements
            // from the start. For example, offset 65535 with arrDim 2 advances once and is
            // rejected if the result passes 65535. A result that does not parse stays 0 and
            // passes.
            if (arrDim > 0)
            {
                string incrementedOffset = ModbusTagInst.IncrementOffset(m_device, DataType.Text, Offset.Text, arrDim - 1);
                int colonOffset = 0;
                int.TryParse(incrementedOffset, out colonOffset);
                if (colonOffset > 0xFFFF)
                {
                    Offset.Focus();
                    throw new ValidationException("Array dimension takes array beyond an offset of 65535.");		// abort
                }
            }
        }

        /// <summary>
        /// Parse out modbus address info from fill string into info for controls
        /// </summary>
        private void ParseMBAddress(string addr)
        {
            string registerName;
            string dataName;
            string offset;
            string arrDim;
            // Splits the stored address into register name, data type, offset and array dimension,
            // which go straight into the four controls.
            ModbusTagInst.ParseMBAddress(addr, out registerName, out dataName, out offset, out arrDim);
            RegisterType.Text = registerName;
            DataType.Text = dataName;
            Offset.Text = offset;
            this.arrDim.Text = arrDim;

        }

        private BinaryDataType GetDataType()
        {
            BinaryDataType dataType = null;
            switch (DataType.Text)
            {
                case "BOOL":
                    // BOOL has no shared prototype. It is built as a 1-sized INT32 binary type and
                    // then relabelled with base type BOOL.
                    dataType = new BinaryDataType(BinaryDataType.BinaryBaseType.INT32, 1);
                    dataType.BaseType = Config.BaseType.BOOL;
                    break;
                case "INT16":
                    // Numeric types are cloned because GetEditedTagInst later sets ArrayDims on
                    // the result.
                    dataType = BinaryDataType.INT16.Clone() as BinaryDataType;
                    break;
                case "UINT16":
                    dataType = BinaryDataType.UINT16.Clone() as BinaryDataType;
                    break;
                case "INT32":
                    dataType = BinaryDataType.INT32.Clone() as BinaryDataType;
                    break;
                case "UINT32":
                    dataType = BinaryDataType.UINT32.Clone() as BinaryDataType;
                    break;
                case "FLOAT32":
                    dataType = BinaryDataType.FLOAT32.Clone() as BinaryDataType;
                    break;
                default:
                    // Unknown text gives null, which GetEditedTagInst reports as "Invalid Type."
                    return null;
            }
            return dataType;
        }

        /// <summary>
        /// Return array dimensions to be used for editing command.
        /// </summary>
        /// <returns></returns>
        private int[] GetArrayDims()
        {
            int val = 0;
            // Empty, non-numeric, zero or negative text all give null, which means a scalar. For
            // example, "3" gives {3}.
            int.TryParse(arrDim.Text, out val);
            if (val > 0)
                return new int[] { val };
            else
                return null;
        }

        private void OnOffsetChanged(object sender, RoutedEventArgs e)
        {
            // The text is taken from the event source, and the name is regenerated from it.
            string offset = (e.Source as TextBox).Text;
            AssignAutoName(CreateAutoName(RegisterType.Text, offset, false));
        }

        private void OnDataTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Only the register type, the current DataType text and the offset go into the
                // regenerated name. The selected item's text is not passed on.
                String dataType = (e.AddedItems[0] as ComboBoxItem).Content.ToString();
                AssignAutoName(CreateAutoName(RegisterType.Text, Offset.Text, false));
            }
        }

        private void OnRegisterTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                String registerType = (e.AddedItems[0] as ComboBoxItem).Content.ToString();
                string dataType = DataType.Text;
                // The data-type list is rebuilt for the chosen register space. The previous choice
                // is kept so that it can be restored.
                DataType.Items.Clear();
                ComboBoxItem dataTypeCB;
                switch (registerType)
                {
                    // The two bit spaces offer only BOOL.
                    case "Coil (0)":
                    case "Status Bit (1)":
                        {
                            dataTypeCB = new ComboBoxItem();
                            dataTypeCB.Content = "BOOL";
                            DataType.Items.Add(dataTypeCB);
                            DataType.Text = "BOOL";
                        }
                        break;
                    case "Input Register (3)":
                    case "Holding Register (4)":
                        {
                            dataTypeCB = new ComboBoxItem();
                            dataTypeCB.Content = "INT16";
                            DataType.Items.Add(dataTypeCB);
                            dataTypeCB = new ComboBoxItem();
                            dataTypeCB.Content = "UINT16";
                            DataType.Items.Add(dataTypeCB);
                            dataTypeCB = new ComboBoxItem();
                            dataTypeCB.Content = "INT32";
                            DataType.Items.Add(dataTypeCB);
                            dataTypeCB = new ComboBoxItem();
                            dataTypeCB.Content = "UINT32";
                            DataType.Items.Add(dataTypeCB);
                            dataTypeCB = new ComboBoxItem();
                            dataTypeCB.Content = "FLOAT32";
                            DataType.Items.Add(dataTypeCB);

                            // Switching from a bit space to a register space turns BOOL into
                            // INT16. For example, Coil with BOOL becomes Holding Register with
                            // INT16, while a numeric choice carries over.
                            if (dataType == "BOOL")
                                DataType.Text = "INT16";
                            else
                                DataType.Text = dataType;
                        }
                        break;
                }
                // The new register name is taken from the added item and passed in directly.
                AssignAutoName(CreateAutoName(registerType, Offset.Text, false));
            }
        }

        private void AssignAutoName(string autoName)
        {
			// For example, if the box shows the last generated name, or is empty, it takes the new
			// one. If the user typed "Pump1", later field changes leave it alone.
			if (name.Text == m_oldAutoName || String.IsNullOrEmpty(name.Text))
			{
                name.Text = autoName;
                m_oldAutoName = autoName;
            }
        }

        private string CreateAutoName(string regType, string offset, bool bAddr)
        {
            // The address is built from the given register and offset plus the current DataType
            // and arrDim text. bAddr separates the form used as a name from the form stored in
            // RegName.
            string legalOutput = ModbusTagInst.CreateMBAddress(regType, DataType.Text, offset, arrDim.Text, bAddr);
            return legalOutput;
        }

		public void ContextHelp_Executed(object sender, Input.ExecutedRoutedEventArgs e)
		{
            // Opens the Modbus tag help page, then records that visit as a system log command
            // through the current appliance's edit handler.
            SELLELIN.HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Modbus_Tag);
            String logStr = "Help Page: Modbus Tag, accessed from Modbus Tag Edit page";
            LogMessageEditCommand cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, logStr);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
        }
    }
}
