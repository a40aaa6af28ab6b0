using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.DeviceClasses;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using System.Xml;
using SELLELIN.valreNo.EditModel.Visitors;
using UISchemas = SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Edit content for GE tags.
    /// </summary>
    public partial class GETagEditContent : EditContent, ITagEditContent
    {
        #region Constructor

        public GETagEditContent()
        {
            DisplayScope = Layout.ProjectType.BF_OFFLINE | Layout.ProjectType.BF_ONLINE;
            InitializeComponent();
        }

        #endregion
        #region EditContent Overridden Members

        /// <summary>
        /// Reads the tag from DataContext. A tag with no name is treated as new and gets defaults.
        /// An existing tag keeps the lock it was opened under so ReleaseLock can return it. With a
        /// null device, nothing is loaded.
        /// </summary>
        public void Initialize(DevInst dev, Lock Lock)
        {
            if (dev != null)
            {
                m_tagInst = DataContext as GETcpTagInst;
                m_device = dev as GETcpDevInst;

                // m_tagInst comes from an 'as' cast and must be a GETcpTagInst here, or this
                // dereference throws.
                if (string.IsNullOrEmpty(m_tagInst.Name))
                {
                    InitializeNewContent();
                }
                else
                {
                    if (Lock != null)
                    {
                        m_locks = new List<Lock>();
                        m_locks.Add(Lock);
                    }

                    InitializeContent();
                }
            }

            // Set focus to name control
            name.Focus();
        }

        /// <summary>
        /// Get/Set the viewpane host that's being used to display this content
        /// </summary>
        public ViewPane Host
        {
            get { return m_host; }
            set
            {
                m_host = value;
                if (value != null)
                    value.Closing += OnHostClosing;
            }
        }

        #endregion
        #region Private Methods

        // Host viewpane is closing
        private void OnHostClosing(object sender, ClosingEventArgs e)
        {
            // if not already closing...
            if (!e.ForceClose && !m_closing)
            {
                // Check if we have any changes made
                if (AnyChangesMade())
                {
                    // Prompt user to apply modifications 
                    switch (AppContainer.ShowMessageBox("Do you want to apply your changes before closing?",
                        "Apply Changes?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question,
                        MessageBoxResult.Yes))
                    {
                        // user wants to save changes, leave pane open, execute 
                        // edit command, which will close pane at completion
                        case MessageBoxResult.Yes:
                            // Set before DoComplete so a successful edit's own Close call does not
                            // prompt again.
                            m_closing = true;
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
                else // No changes made
                {
                    DoCancel();
                }
            }
        }

        /// <summary>
        /// Initialize set default content for new tags.
        /// </summary>
        public void InitializeNewContent()
        {
            // Set new state to true
            m_new = true;

            // Set defaults
            RegisterType.Text = "%I";
            RegisterNumber.Text = "1";
            DataType.Text = "BOOL";
            StringSize.Text = "32";
            arrDim.Text = "0";

            // Set button content
            OkButton.Content = "Add";
            CancelButton.Content = "Done";

            // Assign automatic name, based on register type/number
            m_oldAutoName = CreateAutoName(RegisterType.Text, RegisterNumber.Text);
        }

        /// <summary>
        /// Initialize sets current content for existing tags.
        /// </summary>
        public void InitializeContent()
        {
            m_new = false;

            // populate controls from existing tag data
            if (m_tagInst != null)
            {
                name.Text = m_tagInst.Name;

                string regType, regNum;

                GETcpTagInst.ParseGEAddress(m_tagInst.Address, out regType, out regNum);

                RegisterType.Text = regType;
                RegisterNumber.Text = regNum;
                StringSize.Text = "32";

                switch (m_tagInst.Type.BaseType.ToString())
                {
                    case "BOOL":
                        DataType.Text = "BOOL";
                        break;
                    case "UINT8":
                        DataType.Text = "BYTE";
                        break;
                    case "UINT16":
                        DataType.Text = "WORD";
                        break;
                    case "UINT32":
                        DataType.Text = "DWORD";
                        break;
                    case "INT16":
                        DataType.Text = "INT";
                        break;
                    case "INT32":
                        DataType.Text = "DINT";
                        break;
                    case "FLOAT32":
                        DataType.Text = "REAL";
                        break;
                    case "FLOAT64":
                        DataType.Text = "LREAL";
                        break;
                    case "STRING":
                        DataType.Text = "STRING";
                        int ss = m_tagInst.Type.ElementSize;
                        if (ss >= 1)
                            StringSize.Text = ss.ToString();
                        else
                            StringSize.Text = "32";
                        break;
                }

                if (m_tagInst.Type.ArrayDims == null)
                    arrDim.Text = "0";
                else
                    arrDim.Text = m_tagInst.Type.ArrayDims[0].ToString();
            }

            // Save the old automatic name
            m_oldAutoName = CreateAutoName(RegisterType.Text, RegisterNumber.Text);
            // Registers the pane as an open edit. ReleaseLock removes it again.
            AppContainer.m_edits.Add(this);
        }

        public override void CancelChanges()
        {
            ReleaseLock();
        }

        /// <summary>
        /// Only existing tags hold a lock. New tags took none, so nothing is sent for them. The
        /// pane is still dropped from the open edits when no comm client is connected.
        /// </summary>
        private void ReleaseLock()
        {
            //If lock was taken, tell server to release it
            if (!m_new)
            {
                UnlockCommand ulcmd = new UnlockCommand();
                ulcmd.Locks = m_locks;
                if (AppContainer.commClient != null)
                {
                    AppContainer.commClient.SendCommand(ulcmd);
                }

                AppContainer.m_edits.Remove(this);
            }
        }

        public override XmlElement GetOriginalXML()
        {
            if (m_new || m_tagInst == null)
                return null;

            XmlDocument doc = new XmlDocument();
            return m_tagInst.Export(doc);
        }

        public override XmlElement GetEditedXML()
        {
            try
            {
                TagInst tag = GetEditedTagInst();
                XmlDocument doc = new XmlDocument();
                return tag.Export(doc);
            }
            catch (Exception)
            {
                // A tag that cannot be built is reported as null, which counts as differing from
                // the original.
                return null; // Error means xml is different. Let Host deal with error.
            }
        }




        /// <summary>
        /// OK was hit, execute command.
        /// </summary>
        private void OnOK(object sender, RoutedEventArgs e)
        {
            DoComplete();
        }

        /// <summary>
        /// returns the new tag that the user has created
        /// </summary>
        private TagInst GetEditedTagInst()
        {
            // Gather information and verify
            ValidateControls();
            BinaryDataType type = GetDataType();

            // if type was not valid ... 
            if (type == null)
            {
                DataType.Focus();
                throw new ValidationException("Invalid Type.");
            }

            GETcpTagInst tagInst;
            if (m_new == true) // if this is a new tag create a new tag inst
            {
                tagInst = new GETcpTagInst(m_device, name.Text, type);
            }
            else
            {
                tagInst = m_tagInst.Clone() as GETcpTagInst;
                tagInst.Name = name.Text;
                tagInst.Type = type;
            }

            // Cannot fail here, because ValidateControls has already checked that this parses as
            // an integer in 1..9999.
            int regNum = int.Parse(RegisterNumber.Text);

            CheckRegisterNumber(type, regNum);

            tagInst.Type.ArrayDims = GetArrayDims();
            tagInst.Address = GETcpTagInst.CreateGEAddress(RegisterType.Text, RegisterNumber.Text);

            // Calculate the bitid based off of register number
            if (type.BaseType == Config.BaseType.BOOL)
                type.BitId = (regNum - 1) % 8;

            tagInst.UserCreated = true;

            // If the register type is special (read-only), set the IsReadonly flag.
            if (RegisterType.Text == "%S")
                tagInst.IsReadonly = true;
            else
                tagInst.IsReadonly = false;

            return tagInst;
        }

        /// <summary>
        /// Non-BOOL types in bit-addressed registers must start on a byte boundary. WORD registers
        /// and BOOL tags skip this check.
        /// </summary>
        private void CheckRegisterNumber(BinaryDataType type, int regNum)
        {
            // Check for byte boundary.
            // Only WORD offsets (%R, %W) can be on non-byte boundaries.
            // Not used for WORD types
            if (!GETcpTagInst.IsWORDRegister(RegisterType.Text) &&
                type.BaseType != Config.BaseType.BOOL)
            {
                // Register numbers start at 1, so byte boundaries are 1, 9, 17 and so on. (regNum
                // - 1) % 8 is 0 only on those.
                if (((regNum - 1) % 8) != 0)
                {
                    RegisterNumber.Focus();
                    throw new ValidationException("For BYTE and WORD types, register number must be on a byte boundary (i.e. 1, 9, 17).");
                }
            }
        }

        /// <summary>
        /// OK was hit, execute command.
        /// </summary>
        private void DoComplete()
        {
            TagInst tagInst;
            try
            {
                // get the new tagInst if it is valid, else throw an exception
                tagInst = GetEditedTagInst();
            }
            catch (Exception ex)
            {
                // Resets the closing flag so the next close attempt prompts again after a
                // validation error.
                m_closing = false;
                // If exception occurs, show error and return without doing anything
                AppContainer.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                return;
            }

            // if this is new make a create tag command
            // if it is an old one make an edit tag command, but first check for changes
            EditCommand cmd;
            // An existing tag with no real change is closed without sending any command.
            if (m_new != true)
            {
                XmlElement oldTagXML = GetOriginalXML();
                XmlDocument doc = new XmlDocument();
                XmlElement newTagXML = tagInst.Export(doc);

                // Check to see if any changes were made, 
                // if there are none we just close the window.
                if (!CheckForChanges(oldTagXML, newTagXML))
                {
                    // m_closing guards against re-entering OnHostClosing when the close came from
                    // the host itself.
                    if (!m_closing && m_host != null)
                    {
                        m_closing = true;
                        m_host.Close();
                    }

                    ReleaseLock();

                    return;
                }
            }

            // if this is new, create a new tag
            if (m_new == true)
            {
                busy.StartBlocking("Creating tag...");
                cmd = new UICommands.UICreateTagInstCommand(AppContainer.Config.ConfigVersion,
                    m_device.Path, tagInst);
            }
            else
            {
                busy.StartBlocking("Editing tag...");

                // get the list of tags that will have to be deleted because of an array edit
                List<TagInst> typeModifiedChildTags = new List<TagInst>();
                // Shrinking an array or changing its type can orphan child tags. These are
                // gathered so they can be checked for use and then deleted.
                m_device.GetTagInstsToDeleteBecauseOfArrayEdit(m_tagInst.Name, "", m_tagInst.Type, tagInst.Type, typeModifiedChildTags);
                if (typeModifiedChildTags.Count > 0)
                {
                    // Check if any of these tags are being used
                    TagInUseVisitor v = new TagInUseVisitor(typeModifiedChildTags, true);
                    AppContainer.Config.accept(v);

                    // If the tags are being used. Cancel the edit
                    if (v.bIsUsed)
                    {
                        m_closing = false;
                        busy.StopBlocking();
                        AppContainer.ShowMessageBox("You have changed the array dimensions of the tag.\nSome of the uses of the array are now outside the scope of the array bounds.\nYou must delete all invalid array bound references to this tag\nbefore you can make these array dimension changes.",
                            "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                        string header = "Objects with invalid array references to tag '" + m_tagInst.ShortPath + "'";
                        ViewPane pane = AppContainer.layout.OpenNeedsEditPane(header, Host.XOffset + Host.MinWidth,
                            Host.YOffset + Host.MinHeight, Host.HorizontalAlignment, Host.VerticalAlignment) as ViewPane;
                        if (pane.Content is NeedsEditContent)
                        {
                            (pane.Content as NeedsEditContent).FillNeedsEditList(v.usedByList);
                        }
                        return;
                    }
                }

                // there are no usages, continue with the edit

                // Create the console edit command to edit our tag
                cmd = new EditTagInstCommand(AppContainer.Config, m_device.Path, m_tagInst, tagInst, false);
                // The command gets the tag lock but must not release it. This pane releases it in
                // ReleaseLock after completion.
                Lock lockd = new Lock(LockType.Tag, m_tagInst.Path);
                // we don't want the command to release this lock.  This content object is the one in control of the lock
                cmd.MoveLockToUIManagedLocks(lockd);

                // create a composite command container for the tag edit command and all of the child tag deletion commands
                CompositeEditCommand compositeCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                // The tag edit goes first, then the child deletions, then the child edits that
                // GetChildTagInstsEdits appends.
                compositeCmd.AddCommand(cmd);  // add our tag edit command to the composite command
                foreach (TagInst childTag in typeModifiedChildTags)
                {
                    // Create the console edit commands to delete the child tags
                    DeleteTagInstCommand deleteChildTagCmd = new DeleteTagInstCommand(AppContainer.Config, m_device.Path, childTag);
                    compositeCmd.AddCommand(deleteChildTagCmd); // add all our childTag deletions to the composite command
                }

                // create a command for the edit, and any for any edits needed on the child tags
                List<TagInst> newTagInsts = new List<TagInst>();
                try
                {
                    m_device.GetChildTagInstsEdits(AppContainer.Config, typeModifiedChildTags, newTagInsts, compositeCmd, m_tagInst, tagInst);
                }
                catch (ValidationException ve)
                {
                    m_closing = false;
                    busy.StopBlocking();
                    AppContainer.ShowMessageBox(ve.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                    return;
                }

                cmd = compositeCmd;

                // this next section checks to see if there is any tags that are still using this tag
                // if there are we have to create a uiconfig on the client to hold all the objects that use this tag
                // this config needs its tag lists updated also so we can do some reference resolutions.
                if ((m_tagInst.ShortPath != tagInst.ShortPath) ||
                    SELLELIN.valreNo.EditModel.DataType.compareDataTypes(m_tagInst.Type, tagInst.Type) == false ||
                     newTagInsts.Count > 0) // these all mean the tag has been edited
                {      
                    CompositeEditCommand updateCmds = CreateTagUpdateCommands(cmd, m_tagInst, tagInst, newTagInsts);
                    // Null means the dry run failed or the user declined to stop dependent
                    // objects. The edit is abandoned and the lock is kept.
                    if (updateCmds == null) //error occured
                    {
                        m_closing = false;
                        busy.StopBlocking();
                        return;
                    }

                    if (updateCmds.Count > 0)
                    {
                        // The tag edit and the updates are wrapped in one composite, so they run
                        // as a single command.
                        CompositeEditCommand container = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                        container.AddCommand(cmd);
                        container.AddCommand(updateCmds);
                        cmd = container;
                    }
                }
            }

            // execute our command if we haven't returned already
            AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd, EditCompleteCallback, Dispatcher, null);
        }

        /// <summary>
        /// this method creates edit commands for all of the connections, jobs and organizers that need to be updated
        /// now that we have changed an existing tag
        /// </summary>
        /// <param name="cmd"> current edit command</param>
        /// <param name="oldTagInst">the old tag instance</param>
        /// <param name="newTagInst">the new tag instance</param>
        /// <param name="typeModifiedChildTags">any type modified child tags that are being deleted due to an
        /// array dimension change</param>
        /// <returns>the update commands, or null if the update failed or the user cancelled</returns>
        CompositeEditCommand CreateTagUpdateCommands(EditCommand cmd, TagInst oldTagInst, TagInst newTagInst, List<TagInst> typeModifiedChildTags)
        {
            // 1. Create a copy of the tag lists from the current config on the client, 
            // as the client has already been updated 
            XmlDocument doc = new XmlDocument();
            AppContainer.Config.Export(doc);

            UIConfigObjectFactory factory = new UIConfigObjectFactory();
            UICommands.UICommandFactory uiFactory = new UICommands.UICommandFactory(factory);
            UIConfig clientConfig = new UIConfig(doc.DocumentElement, factory);
            clientConfig.AutomationSchema = AppContainer.Config.AutomationSchema;
            clientConfig.TagLists = new ObsConfigObjCollection<UISchemas.UIDevSchema>();

            // copy the old tag lists to the new ui config
            foreach (UISchemas.UIDevSchema devSchema in AppContainer.Config.TagLists)
            {
                clientConfig.TagLists.Add(devSchema.Clone() as UISchemas.UIDevSchema);
            }

            // we will need to replace the old tag instance with the new one that we've created
            UISchemas.UIDevSchema uiDevSchema;
            // Swaps the edited tag into the copied tag list so references resolve against the new
            // definition.
            if (clientConfig.TagLists.TryGetValue(newTagInst.Parent.Name, out uiDevSchema))
            {
                // remove the old tag
                uiDevSchema.RemoveChild(oldTagInst.Name);
                // add the new tag
                uiDevSchema.AddTag(oldTagInst.Parent, newTagInst);
            }

            // 2. Create an edit command from the new config, for the tag edit
            CompositeEditCommand resolveRefCmd = EditCommandHandler.CreateResolveReferencesWrapperCommand(cmd.CleanCommand(uiFactory) as EditCommand);
            
            // 3. Execute this command.  We want to see all the objects that reference 
            // this tag, that are now updated in the action list
            CommandResponse response = clientConfig.ExecuteCommand("user", resolveRefCmd);
            // Undoes the version bump from the dry run so the copy stays at the live config
            // version.
            clientConfig.ConfigVersion--;

            // if these fails, there was an error, return null
            if ((response == null) || (response.Status != CommandResponse.CommandStatus.Success))
            {
                AppContainer.ShowMessageBox("Tag update failed.", "Error");
                return null;
            }
                        
            // 4. Go through the new config and make the edits for the connections, jobs and organs
            //    that were modified due to the tag update
            TagUpdateVisitor visitor = new TagUpdateVisitor(clientConfig, m_tagInst, newTagInst, typeModifiedChildTags);
            // The visitor builds the update commands from the objects that the dry run changed.
            clientConfig.accept(visitor);

            CompositeEditCommand updateCmds = visitor.compositeCmd;

            // ask the user if they want to update these
            if (updateCmds.AnyRunningStopEntries(AppContainer.Config))
            {
                string list = updateCmds.GetStopTriggersWarningList(AppContainer.Config);
                if (AppContainer.ShowMessageBox("Tag has dependent objects.\nDo you wish to stop the following objects and update the tag?\n"
                        + list, "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                        != MessageBoxResult.Yes)
                {
                    return null; // user doesn't want to continue
                }
            }

            return updateCmds;
        }

        /// <summary>
        /// Edit complete callback.  Check responses and increment as necessary.
        /// </summary>
        private void EditCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            busy.StopBlocking();
            if (response.Status == CommandResponse.CommandStatus.Success)
            {
                // Get rid of the lock and close pane if this isn't a new command
                if (m_new != true)
                {
                    // close the pane if it's open
                    if (m_host != null)
                    {
                        m_closing = true;
                        m_host.Close();
                    }

                    ReleaseLock();

                    return;
                }

                // A close that applied the new tag goes ahead once the tag is created.
                if (m_closing)
                {
                    if (m_host != null)
                        m_host.Close();
                    return;
                }

                // increment the fields for the next tag creation
                RegisterNumber.Text = IncrementRegister(RegisterType.Text, DataType.Text, RegisterNumber.Text,
                    StringSize.Text, arrDim.Text);

                return;
            }
            else
            {
                m_closing = false;
                // if it failed, a message box
                if (m_new)
                {
                    CompositeCommandResponse cResp = response as CompositeCommandResponse;
                    if ((cResp != null) &&
                        (cResp.Responses.Count > 0) &&
                        (cResp.Responses[cResp.Responses.Count - 1].Status == CommandResponse.CommandStatus.ObjectAlreadyExists))
                    {
                        AppContainer.ShowMessageBox("Create tag failed!\nA tag with this name already exists in this device." + response.FailureReason, "Error",
                        MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    }
                    else
                    {
                        AppContainer.ShowMessageBox("Create tag failed!\n" + response.FailureReason, "Error",
                        MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    }
                }
                else
                {
                    AppContainer.ShowMessageBox("Edit tag failed!", "Error",
                        MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
            }
        }

        /// <summary>
        /// Works out the next free register after a tag is added. WORD registers are counted in
        /// 16-bit registers, other registers in bits. Example: %I, DWORD, register 1, array 3 gives
        /// 1 + 32*3 = 97. Example: %R, STRING size 5 gives (5+1)/2 = 3 registers.
        /// </summary>
        private string IncrementRegister(string regType, string type, string strRegNum, string strStringSize, string strArrDim)
        {
            int reg = int.Parse(strRegNum);
            
            int regWidth = 1;	// Assume the data type consumes a single register (or a short string)

            int arrDim;
            // An empty or bad array dimension parses as 0 here, which means a single element.
            int.TryParse(strArrDim, out arrDim);
            if (GETcpTagInst.IsWORDRegister(regType))
            {
                // The number of registers consumed by the type needs to be calculated
                switch (type)
                {
                    case "WORD":
                    case "INT":
                        regWidth = 1;
                        break;
                    case "DINT":
                    case "REAL":
                    case "DWORD":
                        regWidth = 2;
                        break;
                    case "LREAL":
                        regWidth = 4;
                        break;
                    case "STRING":
                        // round the string size up to the register size (2)
                        regWidth = (int.Parse(strStringSize) + 1) / 2;
                        break;
                }
            }
            else 
            {
                // The number of bits consumed by the type needs to be calculated
                switch (type)
                {
                    // BOOL tags ignore the array dimension, so the next register is always one bit
                    // further on.
                    case "BOOL":    // Special case - don't account for the array dimension size
                        arrDim = 0;
                        regWidth = 1;
                        break;
                    case "BYTE":
                        regWidth = 8;
                        break;
                    case "WORD":
                    case "INT":
                        regWidth = 16;
                        break;
                    case "DINT":
                    case "REAL":
                    case "DWORD":
                        regWidth = 32;
                        break;
                    case "LREAL":
                        regWidth = 64;
                        break;
                    case "STRING":
                        // string size in bits
                        regWidth = int.Parse(strStringSize) * 8;
                        break;
                }
            }

            // Account for array dimensions
            if (arrDim > 0)
                regWidth *= arrDim;

            reg += regWidth;


            return reg.ToString();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            if (m_host != null)
            {
                m_host.Close();
            }
        }

        private void DoCancel()
        {
            ReleaseLock();
        }

        /// <summary>
        /// Validates all of the content controls, throws an exception if anything is amiss
        /// </summary>
        private void ValidateControls()
        {
            string error;

            // Check for valid tag name
            if (!Config.IsTagNameValid(name.Text, out error))
            {
                name.Focus();
                throw new ValidationException(error);
            }

            // Check for a valid register number
            int regNum;
            if (!int.TryParse(RegisterNumber.Text, out regNum))
            {
                RegisterNumber.Focus();
                throw new ValidationException("Register Number must be an integer.");
            }

            // Accepted register numbers run from 1 to 9999 inclusive.
            if (regNum < 1 || regNum > 9999)
            {
                RegisterNumber.Focus();
                throw new ValidationException("Register Number must be >= 1 and <= 9999.");
            }

            // If the data type is a string, validate the string size
            if (DataType.Text == "STRING")
            {
                int strSize;
                if (!int.TryParse(StringSize.Text, out strSize))
                {
                    StringSize.Focus();
                    throw new ValidationException("String size must be an integer.");
                }

                // String size is limited to 1..255 characters. It is checked only when STRING is
                // selected.
                if (strSize < 1 || strSize > 255)
                {
                    StringSize.Focus();
                    throw new ValidationException("String size must be >= 1 and <= 255.");
                }
            }

            // Validate the array dimensions
            int arrDimension;
            // An empty box counts as dimension 0. Any other non-integer text is rejected.
            if (!int.TryParse(arrDim.Text, out arrDimension))
            {
                // Initialize dimensions to zero on error if text box is empty
                if( String.IsNullOrEmpty( arrDim.Text ) )
                    arrDimension = 0;
                else
                {
                    arrDim.Focus();
                    throw new ValidationException("Array dimension must be an integer.");
                }
            }

            if (arrDimension < 0 || arrDimension > 512)
            {
                arrDim.Focus();
                throw new ValidationException("Array dimension must be >= 0 and <= 512.");
            }
        }

        /// <summary>
        /// gets the data type from the content controls
        /// </summary>
        private BinaryDataType GetDataType()
        {
            BinaryDataType type = null;

            // Get the type from our combo box
            switch (DataType.Text)
            {
                case "BOOL":
                    type = new BinaryDataType(BinaryDataType.BinaryBaseType.BYTE_BOOL, 1);
                    type.BaseType = Config.BaseType.BOOL;
                    break;
                case "BYTE":
                    type = BinaryDataType.BYTE.Clone() as BinaryDataType;
                    break;
                case "DINT":
                    type = BinaryDataType.INT32.Clone() as BinaryDataType;
                    break;
                case "DWORD":
                    type = BinaryDataType.DWORD.Clone() as BinaryDataType;
                    break;
                case "INT":
                    type = BinaryDataType.INT16.Clone() as BinaryDataType;
                    break;
                case "LREAL":
                    type = BinaryDataType.FLOAT64.Clone() as BinaryDataType;
                    break;
                case "REAL":
                    type = BinaryDataType.FLOAT32.Clone() as BinaryDataType;
                    break;
                case "STRING":
                    int strLength = 32;
                    // TryParse sets strLength to 0 on failure, overriding the 32. ValidateControls
                    // runs first, so the size is already 1..255 here.
                    int.TryParse(StringSize.Text, out strLength);

                    // Round up string lengths to account for odd number lengths in word registers.
                    if (GETcpTagInst.IsWORDRegister(RegisterType.Text) && (strLength % 2 != 0))
                        strLength++;

                    type = new BinaryDataType(BinaryDataType.BinaryBaseType.STRING, strLength);
                    type.BaseType = Config.BaseType.STRING;
                    break;
                case "WORD":
                    type = BinaryDataType.WORD.Clone() as BinaryDataType;
                    break;
            }

            return type;
        }

        /// <summary>
        /// returns the current array dimensions contained in the content controls
        /// </summary>
        private int[] GetArrayDims()
        {
            // Get the array dimensions 
            int arrayDim = 0;
            // An empty or non-numeric box yields 0, so no array dimension is set.
            int.TryParse(arrDim.Text, out arrayDim);

            // Add them to our content if dimension is greater than zero
            if (arrayDim > 0)
                return new int[] { arrayDim }; // Only one dimension for these register tags
            else
                return null;
        }

        /// <summary>
        /// Uses the sender's text because this handler runs on every caret or selection change in
        /// the box.
        /// </summary>
        private void OnRegNumChanged(object sender, RoutedEventArgs e)
        {
            // Create our new automatic name
            string newAutomaticName=  CreateAutoName( RegisterType.Text, (e.Source as TextBox).Text );
            AssignAutoName( newAutomaticName );
        }

        /// <summary>
        /// Register type changed, update type automatic name, data types,
        /// and data type fields to reflect changes
        /// </summary>
        private void OnRegisterTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Get selected type
                string newRegisterType = ((ComboBoxItem)e.AddedItems[0]).Content.ToString();
                string curDataType = DataType.Text;

    
                // Clear list
                DataType.Items.Clear();

                // If WORD register type...
                if (GETcpTagInst.IsWORDRegister(newRegisterType))
                {
                    // items are: DINT, DWORD, INT, LREAL, REAL, STRING, WORD

                    ComboBoxItem t = new ComboBoxItem();
                    t.Content = "DINT";
                    DataType.Items.Add(t);

                    t = new ComboBoxItem();
                    t.Content = "DWORD";
                    DataType.Items.Add(t);

                    t = new ComboBoxItem();
                    t.Content = "INT";
                    DataType.Items.Add(t);

                    t = new ComboBoxItem();
                    t.Content = "LREAL";
                    DataType.Items.Add(t);

                    t = new ComboBoxItem();
                    t.Content = "REAL";
                    DataType.Items.Add(t);

                    t = new ComboBoxItem();
                    t.Content = "STRING";
                    DataType.Items.Add(t);

                    t = new ComboBoxItem();
                    t.Content = "WORD";
                    DataType.Items.Add(t);

                    // Sub-byte types can't be used in WORD registers.
                    if (curDataType == "BOOL" || curDataType == "BYTE")
                        DataType.Text = "WORD";
                    else
                        DataType.Text = curDataType;
                }
                else // Non-WORD register type
                {
                    // items are: BOOL, BYTE, DINT, DWORD, INT, LREAL, REAL, STRING, WORD

                    ComboBoxItem t = new ComboBoxItem();
                    t.Content = "BOOL";
                    DataType.Items.Add(t);

                    t = new ComboBoxItem();
                    t.Content = "BYTE";
                    DataType.Items.Add(t);

                    t = new ComboBoxItem();
                    t.Content = "DINT";
                    DataType.Items.Add(t);

                    t = new ComboBoxItem();
                    t.Content = "DWORD";
                    DataType.Items.Add(t);

                    t = new ComboBoxItem();
                    t.Content = "INT";
                    DataType.Items.Add(t);

                    t = new ComboBoxItem();
                    t.Content = "LREAL";
                    DataType.Items.Add(t);

                    t = new ComboBoxItem();
                    t.Content = "REAL";
                    DataType.Items.Add(t);

                    t = new ComboBoxItem();
                    t.Content = "STRING";
                    DataType.Items.Add(t);

                    t = new ComboBoxItem();
                    t.Content = "WORD";
                    DataType.Items.Add(t);

                    // restore previous data type selection
                    DataType.Text = curDataType;
                }
                // The new register type is passed directly because RegisterType.Text may not show
                // the new selection yet inside SelectionChanged.
                string autoname = CreateAutoName(newRegisterType, RegisterNumber.Text);
                AssignAutoName(autoname);
            }
        }

        /// <summary>
        /// Type changed, show or hide irrelevant fields, e.g string size
        /// </summary>
        private void OnDataTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Get the added type name
                string type = ((ComboBoxItem)e.AddedItems[0]).Content.ToString();

                // Show or hide string size
                if (type == "STRING")
                    StringSizeSection.Visibility = Visibility.Visible;
                else
                    StringSizeSection.Visibility = Visibility.Collapsed;

                // BOOL tags are never arrays here, so the dimension field is hidden for them.
                if (type == "BOOL")
                    arrDimSection.Visibility = Visibility.Collapsed;
                else
                    arrDimSection.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Replaces the name only while it still equals the last auto name or is empty. A name the
        /// user typed survives register changes, and m_oldAutoName follows each replacement so
        /// later changes keep updating it.
        /// </summary>
        private void AssignAutoName(string autoName)
        {
            // Assign our automatic name only if it made sense to change it
            if( name.Text == m_oldAutoName || String.IsNullOrEmpty(name.Text) )
            {
                name.Text = autoName;
                m_oldAutoName = autoName;
            }
        }

        /// <summary>
        /// Builds the default tag name by dropping the leading '%' of the register type and
        /// appending the number: "%AI" and "12" give "AI12". The register type must be non-empty,
        /// or Substring(1) throws.
        /// </summary>
        private string CreateAutoName(string regType, string regNum)
        {
            // For GE we will name after the register type and number
            string autoName = regType.Substring(1) + regNum;
            
            return autoName;
        }
			
        /// <summary>
        /// Show context help for this page.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Display Context Sensitive Help
            SELLELIN.HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.GE_Tag);

            //write to log
            string msg = "Help Page: GE Tag, accessed from GE Tag Edit page";
            LogMessageEditCommand cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion,
                LogType.SYSTEM, msg);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
        }

        #endregion

        #region Private Members

        private string m_oldAutoName;	// Saved automatic name (we need to replace this in case user changed reg type/addr)
        private bool m_new;
        private bool m_closing;
        private GETcpDevInst m_device;
        private GETcpTagInst m_tagInst;
        private List<Lock> m_locks;
        private ViewPane m_host;

		#endregion
    }
}
