/*
 * Edits one S7 tag of a device in a pane. The form's combo boxes and text boxes describe an
 * address (area, data block number, byte offset, bit), a data type, a string size and up to three
 * array dimensions, and these are turned into a tag instance. Initialize picks add mode or edit
 * mode from whether the bound tag has a name, and edit mode holds the caller's lock until the edit
 * succeeds or is abandoned. Completing validates the controls, builds the new tag and sends either
 * a create command or a composite edit command, which can also delete child tags and update
 * objects that use the tag. EditCompleteCallback then closes the pane or, in add mode, advances
 * the offset for the next tag, while unedited names follow the address fields automatically.
 */
using log4net;
using Newtonsoft.Json;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.ConfigTool.UICommands;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.DeviceClasses;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.InterfaceControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.Content
{
  /// <summary>
  /// Interaction logic for SiemensS7TagEditContent.xaml
  /// </summary>
  public partial class SiemensS7TagEditContent : EditContent, IPaneContent, ITagEditContent
  {
    /// <summary>
    /// The last name generated from the address fields. AssignAutoName compares the name box with
    /// it to tell whether the user has typed a name of their own.
    /// </summary>
    string m_oldAutoName = null;
    /// <summary>
    /// True in add mode. It decides between a create and an edit command, and whether ReleaseLock
    /// has anything to send back.
    /// </summary>
    bool m_new;
    /// <summary>
    /// Set while this class is closing the pane itself, so OnHostClosing lets that close through
    /// without prompting. Every failed completion resets it, so the next close prompts again.
    /// </summary>
    bool m_closing = false;
    SiemensS7DevInst m_device;
    /// <summary>
    /// The tag taken from DataContext. In add mode it is only an unnamed template. In edit mode it
    /// is the original that edits are cloned from and compared against.
    /// </summary>
    SiemensS7TagInst m_tagInst;
    /// <summary>
    /// Only filled in edit mode, and only when a lock was passed in. UnlockCommand sends these
    /// back, or the first one is handed to the edit command.
    /// </summary>
    List<EditModel.EditCommands.Lock> m_locks;
    ViewPane m_host;

    /// <summary>
    /// The pane is shown for both offline and online projects.
    /// </summary>
    public SiemensS7TagEditContent()
    {
      DisplayScope = ProjectType.BF_OFFLINE | ProjectType.BF_ONLINE;
      InitializeComponent();
    }

    /// <summary>
    /// Must run after DataContext is set to the tag, because the tag is read from it. An empty tag
    /// name means add mode, which fills defaults. A named tag means edit mode, which fills the
    /// controls from the tag. With a null device nothing is set up and only the name box gets
    /// focus.
    /// </summary>
    public void Initialize(DevInst dev, EditModel.EditCommands.Lock Lock)
    {
      if (dev != null)
      {
        m_tagInst = DataContext as SiemensS7TagInst;
        m_device = dev as SiemensS7DevInst;
        
        // Check to see if this is for an existing tag or if this is creating a new tag.
        if (String.IsNullOrEmpty(m_tagInst.Name))
        {
          // Creating a new tag.
          InitializeNewContent();
        }
        else
        {
          // Editing an existing tag.
          if (Lock != null)
          {
            m_locks = new List<EditModel.EditCommands.Lock>();
            m_locks.Add(Lock);
          }
          InitializeContent();
        }
      }
      name.Focus();
    }

    public ViewPane Host
    {
      get
      {
        return m_host;
      }
      set
      {
        // Each host set here is subscribed to Closing, so any close of the pane, including from
        // the title bar, goes through OnHostClosing.
        m_host = value;
        if (value != null)
          value.Closing += OnHostClosing;
      }
    }

    /// <summary>
    /// A forced close, or one started by this class while m_closing is set, passes straight
    /// through. Otherwise unsaved changes prompt Yes/No/Cancel. Yes runs DoComplete and holds this
    /// close back. No releases the lock and lets the close go on. Cancel keeps the pane open.
    /// Without changes the lock is released and the close proceeds.
    /// </summary>
    void OnHostClosing(object sender, ClosingEventArgs e)
    {
      if (!e.ForceClose && !m_closing)
      {
        // Check to see if changes have been made.
        if (AnyChangesMade())
        {
          MessageBoxResult result = AppContainer.ShowMessageBox("Do you want to apply your changes before closing?",
            "Apply Changes?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);
          if (result == MessageBoxResult.Yes)
          {
            m_closing = true;
            DoComplete();
            // The command runs asynchronously, so this close is cancelled. EditCompleteCallback
            // closes the pane again once the command succeeds, and m_closing keeps that second
            // close from prompting.
            e.Cancel = true;
          }
          else if (result == MessageBoxResult.No)
          {
            DoCancel();
          }
          else
          {
            e.Cancel = true;
          }
        }
        else
        {
          DoCancel();
        }
      }
    }

    /// <summary>
    /// Add-mode defaults: an input BOOL at offset 0, bit 0, no array, and a string size of 254. The
    /// buttons read Add and Done because the pane stays open after each add so more tags can be
    /// entered.
    /// </summary>
    public void InitializeNewContent()
    {
      m_new = true;

      AddressType.Text = "Input (I)";
      Offset.Text = "0";
      DBNumber.Text = "0";
      DataType.Text = "BOOL";
      BitNumber.Text = "0";
      StringSize.Text = "254";
      xDim.Text = "0";
      yDim.Text = "0";
      zDim.Text = "0";
      OkButton.Content = "Add";
      CancelButton.Content = "Done";

      // Now that we have everything initialized, put up the default name for the tag based on the address type and data type.
      m_oldAutoName = CreateAutoName(AddressType.Text, DataType.Text, DBNumber.Text, Offset.Text, BitNumber.Text, false);
    }

    /// <summary>
    /// Fills every control from the tag, then records the generated name and registers the pane in
    /// AppContainer.m_edits, which ReleaseLock removes it from. Struct tags show their struct name
    /// as the data type, because the stored S7 type is then only STRUCT.
    /// </summary>
    public void InitializeContent()
    {
      m_new = false;

      if (m_tagInst != null)
      {
        name.Text = m_tagInst.Name;
        ParseS7Address(m_tagInst.Address);
        if (m_tagInst.S7DataType == "STRUCT")
          DataType.Text = m_tagInst.Type.StructName;
        else
          DataType.Text = m_tagInst.S7DataType;
        SetArrayDimsControls();
        if (DataType.Text == "STRING")
        {
          // The stored element size is two more than the character count, which matches
          // GetDataType. For example, an element size of 256 shows as 254. An element size below 3
          // falls back to 254.
          int ss = m_tagInst.Type.ElementSize - 2;
          if (ss >= 1)
            StringSize.Text = ss.ToString();
          else
            StringSize.Text = "254";
        }
        else
          StringSize.Text = "254";
      }

      // Now that we have everything initialized, put up the default name for the tag based on the address type and data type.
      m_oldAutoName = CreateAutoName(AddressType.Text, DataType.Text, DBNumber.Text, Offset.Text, BitNumber.Text, false);

      AppContainer.m_edits.Add(this);
    }

    public override void CancelChanges()
    {
      // Release the lock on the tag.
      ReleaseLock();
    }

    // Used to release the lock when an edit is cancelled.
    void ReleaseLock()
    {
      // If this is a new tag, we did not get a lock anyway, so just return.
      if (!m_new)
      {
        // Sends the held locks back and removes the pane from the edit list. If no comm client
        // exists, no unlock command is sent.
        UnlockCommand cmd = new UnlockCommand();
        cmd.Locks = m_locks;
        AppContainer.commClient?.SendCommand(cmd);
        AppContainer.m_edits.Remove(this);
      }
    }

    override public XmlElement GetOriginalXML()
    {
      // If this is a new tag, we don't have an original, so return null.
      if (m_new || this.m_tagInst == null)
        return null;

      // Get the XML for the original tag.
      XmlDocument tempDoc = new XmlDocument();
      // The original tag is exported into a temporary document so that DoComplete can compare it
      // with the edited XML.
      return m_tagInst.Export(tempDoc);
    }

    /// <summary>
    /// Any validation or build failure returns null instead of throwing, so callers must read null
    /// as input that could not be turned into a tag.
    /// </summary>
    override public XmlElement GetEditedXML()
    {
      try
      {
        // Create a tag instance from the edited values.
        SiemensS7TagInst tempTagInst = GetEditedTagInst();

        // Get the XML for the edited tag.
        XmlDocument tempDoc = new XmlDocument();
        return tempTagInst.Export(tempDoc);
      }
      catch (Exception)
      {
        return null;
      }
    }

    void OnOK(object sender, RoutedEventArgs e)
    {
      DoComplete();
    }

    /// <summary>
    /// ValidateControls runs first and throws ValidationException on a bad field. Add mode builds a
    /// fresh tag on the device. Edit mode clones the original so its other properties carry over,
    /// then replaces the name and type. The address is built from the same fields as the auto name,
    /// but with the address flag set.
    /// </summary>
    SiemensS7TagInst GetEditedTagInst()
    {
      // Check all values for validity and get them.
      ValidateControls();
      BinaryDataType tempDT = GetDataType();

      SiemensS7TagInst tempTagInst;
      if (m_new)
      {
        tempTagInst = new SiemensS7TagInst(m_device, name.Text, tempDT);
      }
      else
      {
        tempTagInst = m_tagInst.Clone() as SiemensS7TagInst;
        tempTagInst.Name = name.Text;
        tempTagInst.Type = tempDT;
      }
      // GetDataType does not set dimensions, so they are applied here. A null result means a
      // scalar tag.
      tempTagInst.Type.ArrayDims = GetArrayDims();
      
      tempTagInst.Address = CreateAutoName(AddressType.Text, DataType.Text, DBNumber.Text, Offset.Text, BitNumber.Text, true);

      // Struct types are stored with the S7 type STRUCT, and the struct name stays in the data
      // type itself. InitializeContent reverses this when the tag is loaded.
      if (tempDT.BaseType == Config.BaseType.STRUCT)
        tempTagInst.S7DataType = "STRUCT";
      else
        tempTagInst.S7DataType = DataType.Text;

      tempTagInst.UserCreated = true;

      // Input and peripheral input areas make the tag read-only. Every other area leaves it
      // writable.
      string addrType = this.AddressType.Text;
      if (addrType == "Input (I)" || addrType == "Peripheral Input (PI)")
        tempTagInst.IsReadonly = true;
      else
        tempTagInst.IsReadonly = false;

      return tempTagInst;
    }

    /// <summary>
    /// On a validation error a message is shown and the pane stays open. An unchanged existing tag
    /// just closes the pane and releases its lock. A changed tag blocks the UI and goes through a
    /// child-tag usage check, then sends one composite command, possibly wrapped with updates to
    /// objects that use the tag. A new tag sends a create command. Every path that sends a command
    /// ends in EditCompleteCallback.
    /// </summary>
    void DoComplete()
    {
      SiemensS7TagInst tempTagInst;
      try
      {
        tempTagInst = GetEditedTagInst();
      }
      catch (Exception ex)
      {
        m_closing = false;
        AppContainer.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }

      EditCommand tempCmd = null;
      if (!m_new)
      {
        XmlElement originalXML = GetOriginalXML();
        XmlDocument editedDoc = new XmlDocument();
        XmlElement editedXML = tempTagInst.Export(editedDoc);
        // If the original and edited XML match, no command is sent.
        bool needEdit = CheckForChanges(originalXML, editedXML);
        if (!needEdit)
        {
          // m_closing is set first so OnHostClosing does not prompt for this close, and the close
          // is skipped when one is already under way.
          if (!m_closing && m_host != null)
          {
            m_closing = true;
            m_host.Close();
          }
          ReleaseLock();
          return;
        }
        else
        {
          busy.StartBlocking("Editing tag...");
          List<TagInst> typeModifiedChildTags = new List<TagInst>();
          // Collects into typeModifiedChildTags the child tags that the type change marks for
          // deletion. The composite command below deletes them.
          m_device.GetTagInstsToDeleteBecauseOfArrayEdit(m_tagInst.Name, "", this.m_tagInst.Type, tempTagInst.Type, typeModifiedChildTags);
          if (typeModifiedChildTags.Count > 0)
          {
            // The visitor walks the whole config looking for uses of those child tags. Any use
            // blocks the edit, and the users are listed in a needs-edit pane opened next to this
            // one.
            TagInUseVisitor vis = new TagInUseVisitor(typeModifiedChildTags, true);
            AppContainer.Config.accept(vis);
            if (vis.bIsUsed)
            {
              m_closing = false;
              busy.StopBlocking();
              AppContainer.ShowMessageBox("You have changed the array dimensions of the tag.\nSome of the uses of the array are now outside the scope of the array bounds.\n" +
                "You must delete all invalid array bound references to this tag\nbefore you can make these array dimension changes.",
                "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
              string contentInfo = "Objects with invalid array references to tag '" + m_tagInst.ShortPath + "'";
              // The new pane is offset by this host's minimum size, so it opens beside this pane
              // instead of on top of it.
              ViewPane whoIsUsedPane = AppContainer.layout.OpenNeedsEditPane(contentInfo, this.Host.XOffset + this.Host.MinWidth, this.Host.YOffset + this.Host.MinHeight, Host.HorizontalAlignment, Host.VerticalAlignment);
              if (whoIsUsedPane.Content is NeedsEditContent)
                (whoIsUsedPane.Content as NeedsEditContent).FillNeedsEditList(vis.usedByList);
              return;
            }
          }

          EditTagInstCommand tagInstEditCmd = new EditTagInstCommand(AppContainer.Config, m_device.Path, this.m_tagInst, tempTagInst, false);
          // The first held lock is moved to the command's UI-managed locks, so the edit command
          // carries it.
          tagInstEditCmd.MoveLockToUIManagedLocks(m_locks[0]);

          // The edit, the child deletions and the child edits share one composite built with the
          // current config version, so they are sent together as one command.
          CompositeEditCommand tagGroupCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
          tagGroupCmd.AddCommand(tagInstEditCmd);

          // Delete any existing entries.
          foreach (TagInst orphan in typeModifiedChildTags)
          {
            DeleteTagInstCommand actionDeleteCmd = new DeleteTagInstCommand(AppContainer.Config, m_device.Path, orphan);
            tagGroupCmd.AddCommand(actionDeleteCmd);
          }

          List<TagInst> unusedTagInstChildren = new List<TagInst>();
          try
          {
            // Adds child tag edits to tagGroupCmd and fills unusedTagInstChildren. A non-empty
            // unusedTagInstChildren later triggers updates to objects that use the tag. A
            // ValidationException unblocks the UI and aborts with its message.
            m_device.GetChildTagInstsEdits(AppContainer.Config, typeModifiedChildTags, unusedTagInstChildren, tagGroupCmd, m_tagInst, tempTagInst);
          }
          catch (ValidationException ex)
          {
            m_closing = false;
            busy.StopBlocking();
            AppContainer.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
          }

          tempCmd = tagGroupCmd;
          // If either a) the name of the tag has changed, b) (pre 5.1.0) the type of the tag has changed or
          // (post 5.1.0) the size of the tag has changed, or c) child tags are to be added,
          // then see if any state machines use this tag in any ways and let the user edit them.
          if ((m_tagInst.ShortPath != tempTagInst.ShortPath ||
              !EditModel.DataType.compareDataTypes(this.m_tagInst.Type, tempTagInst.Type)) ||
              unusedTagInstChildren.Count > 0)
          {
            // Create a command that will edit everywhere that the tag was used.
            
            CompositeEditCommand updateTagCommands = CreateTagUpdateCommands(tempCmd, m_tagInst, tempTagInst, unusedTagInstChildren);
            if (updateTagCommands == null) // User cancelled or  error occurred
            {
              m_closing = false;
              busy.StopBlocking();
              return;
            }

            // Check to see if any of the state machines were changed.
            if (updateTagCommands.Count > 0)
            {
              // Create a new command to wrap both of these commands to make an atomic transaction.
              CompositeEditCommand compCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
              // The tag group command is added before the usage updates, and both are sent as a
              // single command.
              compCmd.AddCommand(tempCmd);
              compCmd.AddCommand(updateTagCommands);
              tempCmd = compCmd;
            }
          }
        }
      }
      else // m_new
      {
        busy.StartBlocking("Creating tag...");
        // New tags need no lock, no change comparison and no usage check. Only the create command
        // is sent.
        tempCmd = new UICreateTagInstCommand(AppContainer.Config.ConfigVersion, m_device.Path, tempTagInst);
      }

      // The callback is dispatched through this control's Dispatcher. That is where the UI is
      // unblocked and the pane is closed or reset.
      AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(tempCmd, new EditCommandCallback(EditCompleteCallback), Dispatcher);
    }

    // This will create a command to update the net list and state machines configs to reflect the changes in the tag update.
    CompositeEditCommand CreateTagUpdateCommands(EditCommand cmd, SiemensS7TagInst oldTagInst, SiemensS7TagInst newS7Taginst, List<TagInst> typeModifiedChildTags)
    {
      // Create a dummy config.
      // Make sure original config is up to date in this regard.
      XmlDocument pDoc = new XmlDocument();
      // The live config is exported and loaded into a separate UIConfig. The pending command can
      // then be tried there first without touching the live config.
      AppContainer.Config.Export(pDoc);

      // Create a UI command factory.
      UIConfigObjectFactory objFactory = new UIConfigObjectFactory();
      UICommandFactory cmdFactory = new UICommandFactory(objFactory);

      // Create a UI Config.
      UIConfig myDummyConfig = new UIConfig(pDoc.DocumentElement, objFactory);
      myDummyConfig.AutomationSchema = AppContainer.Config.AutomationSchema;

      // We need to build the tag schema manually, since we don't have a tagvisitor to load the config.
      myDummyConfig.TagLists = new ObsConfigObjCollection<UIDevSchema>();
      // Each device schema is cloned into the dummy config, so schema changes below stay in the
      // dummy.
      foreach (UIDevSchema schema in AppContainer.Config.TagLists)
      {
        myDummyConfig.TagLists.Add(schema.Clone() as UIDevSchema);
      }

      // The device's schema swaps the old tag entry for the new tag, so references resolve against
      // the edited tag. If no schema matches the device name, the swap is skipped.
      if (myDummyConfig.TagLists.TryGetValue(newS7Taginst.Parent.Name, out UIDevSchema devSchema))
      {
        devSchema.RemoveChild(oldTagInst.Name);
        devSchema.AddTag(oldTagInst.Parent, newS7Taginst);
      }

      // Wrap the command to remove unnecessary fields.
      EditCommand cleanCmd = cmd.CleanCommand(cmdFactory) as EditCommand;

      // Wrap the command to cause references to be resolved.
      CompositeEditCommand resolveCmd = EditCommandHandler.CreateResolveReferencesWrapperCommand(cleanCmd);

      // Execute the command on the dummy config.
      CommandResponse response = myDummyConfig.ExecuteCommand("user", resolveCmd);
      // After the trial run the dummy's version is stepped back by one.
      myDummyConfig.ConfigVersion--;
      // A failed or missing response cancels the whole edit with a message. The caller receives
      // null, just as when the user cancels.
      if (response == null || response.Status != CommandResponse.CommandStatus.Success)
      {
        AppContainer.ShowMessageBox("Tag update failed.", "Error");
        return null;
      }

      // The visitor walks the dummy config, where the edit is already applied. It gathers the
      // commands that update objects using the old tag into vis.compositeCmd.
      TagUpdateVisitor vis = new TagUpdateVisitor(myDummyConfig, m_tagInst, newS7Taginst, typeModifiedChildTags);
      myDummyConfig.accept(vis);

      // Check the resulting command to see if we need to let the user know that someone could be stopped.
      CompositeEditCommand tempCmd = vis.compositeCmd;
      // If any gathered command would stop running objects in the live config, the user must
      // confirm. No is the default, and anything but Yes returns null.
      if (tempCmd.AnyRunningStopEntries(AppContainer.Config))
      {
        // Warn the user that he is about to stop running Ngvt and give him the list.
        MessageBoxResult msgResult = AppContainer.ShowMessageBox("Tag has dependent objects.\nDo you wish to stop the following objects and update the tag?\n" +
          tempCmd.GetStopTriggersWarningList(AppContainer.Config), "Warning",
        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
        if (msgResult != MessageBoxResult.Yes)
          return null;
      }

      return tempCmd;
    }

    // This method is called to indicate the success or failure of the edit command.
    void EditCompleteCallback(CommandResponse response, Command cmd, object contextObj)
    {
      busy.StopBlocking();
      if (response.Status == CommandResponse.CommandStatus.Success)
      {
        // After a successful edit, edit mode always closes the pane and releases the lock.
        if (!m_new)
        {
          if (m_host != null)
          {
            m_closing = true;
            m_host.Close();
          }
          ReleaseLock();
        }
        else
        {
          // A close that was held back to apply the new tag is completed now.
          if (m_closing && m_host != null)
          {
            m_host.Close();
            return;
          }
          // Figure out what the next S7 address should be and update the text boxes accordingly.
          int arrayCount = 1;
          int[] arrayDims = GetArrayDims();
          if (arrayDims != null)
          {
            if (arrayDims.Length > 0)
            {
              arrayCount = arrayCount * arrayDims[0];
              if (arrayDims.Length > 1)
              {
                arrayCount = arrayCount * arrayDims[1];
                if (arrayDims.Length > 2)
                  arrayCount = arrayCount * arrayDims[2];
              }
            }
          }
          int stringSizeInc = 254;
          // One string element takes the character count plus two bytes, matching GetDataType. For
          // example, a size of 10 steps the offset by 12.
          int.TryParse(StringSize.Text, out stringSizeInc);
          stringSizeInc += 2;
          // Moves Offset and BitNumber past the tag just added, so the next Add starts at the
          // following address. The name, data type and area are left as they are.
          SiemensS7TagInst.IncrementOffset(m_device, DataType.Text, stringSizeInc, Offset.Text, BitNumber.Text, arrayCount, out string newOffset, out string newBitNum);
          BitNumber.Text = newBitNum;
          Offset.Text = newOffset;
        }
      }
      else
      {
        // Clearing m_closing lets the next close prompt again.
        m_closing = false;
        if (m_new)
        {
          CompositeCommandResponse tempResponse = response as CompositeCommandResponse;
          // For a composite response, only the last sub-response is checked for
          // ObjectAlreadyExists, which selects the duplicate-name message.
          if (tempResponse != null && tempResponse.Responses.Count > 0 &&
            tempResponse.Responses[tempResponse.Responses.Count - 1].Status == CommandResponse.CommandStatus.ObjectAlreadyExists)
          {
            AppContainer.ShowMessageBox("Create tag failed!\nA tag with this name already exists in this device." + response.FailureReason,
              "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
          }
          else
          {
            AppContainer.ShowMessageBox("Create tag failed!\n" + response.FailureReason, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
          }
        }
        else
        {
          AppContainer.ShowMessageBox("Edit tag failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
      }
    }

    void OnCancel(object sender, RoutedEventArgs e)
    {
      // This will cause the host to call OnHostClosing to release the lock.
      if (m_host != null)
      {
        m_host.Close();
      }
    }

    void DoCancel()
    {
      ReleaseLock();
    }

    /// <summary>
    /// Throws ValidationException for the first bad field and moves focus there. Offset, and the DB
    /// number when the area is a data block, must be 0 to 65535. STRING needs a size from 1 to 254.
    /// Dimensions chain left to right: an empty box counts as 0, X = 0 requires Y to be 0, and Y =
    /// 0 requires Z to be 0.
    /// </summary>
    void ValidateControls()
    {
      // Check the tag name for validity.
      string message;
      if (!Config.IsTagNameValid(name.Text, out message))
      {
        name.Focus();
        throw new ValidationException(message);
      }

      if (IsAddrTypeDB(AddressType.Text))
      {
        int dbNum;
        if (!int.TryParse(DBNumber.Text, out dbNum))
        {
          DBNumber.Focus();
          throw new ValidationException("Data Block number must be an integer.");
        }

        if (dbNum < 0 || dbNum > 65535)
        {
          DBNumber.Focus();
          throw new ValidationException("Data Block number must be >= 0 and <= 65535.");
        }
      }

      int offset;
      if (!int.TryParse(Offset.Text, out offset))
      {
        Offset.Focus();
        throw new ValidationException("Offset must be an integer.");
      }
      if (offset < 0 || offset > 65535)
      {
        Offset.Focus();
        throw new ValidationException("Offset must be >= 0 and <= 65535.");
      }

      if (DataType.Text == "STRING")
      {
        int ssize;
        if (!int.TryParse(StringSize.Text, out ssize))
        {
          StringSize.Focus();
          throw new ValidationException("String size must be an integer.");
        }
        if (ssize < 1 || ssize > 254)
        {
          StringSize.Focus();
          throw new ValidationException("String size must be >= 1 and <= 254.");
        }
      }

      int xdim;
      if (!int.TryParse(xDim.Text, out xdim))
      {
        if (String.IsNullOrEmpty(xDim.Text))
          xdim = 0;
        else
        {
          xDim.Focus();
          throw new ValidationException("X Dimension must be an integer.");
        }
      }
      if (xdim < 0 || xdim > 65535)
      {
        xDim.Focus();
        throw new ValidationException("X Dimension must be >= 0 and <= 65535.");
      }
      // ydim stays 0 when X is 0, so the Z check below then also requires Z to be 0.
      int ydim = 0;
      if (xdim == 0)
      {
        if (yDim.Text != "0" && !String.IsNullOrEmpty(yDim.Text))
        {
          yDim.Focus();
          throw new ValidationException("If X Dimension is 0, Y Dimension must also be 0.");
        }
      }
      else
      {
        if (!int.TryParse(yDim.Text, out ydim))
        {
          if (String.IsNullOrEmpty(yDim.Text))
            ydim = 0;
          else
          {
            yDim.Focus();
            throw new ValidationException("Y Dimension must be an integer.");
          }
        }
        if (ydim < 0 || ydim > 65535)
        {
          yDim.Focus();
          throw new ValidationException("Y Dimension must be >= 0 and <= 65535.");
        }
      }
      if (ydim == 0)
      {
        if (zDim.Text != "0" && !String.IsNullOrEmpty(zDim.Text))
        {
          zDim.Focus();
          throw new ValidationException("If Y Dimension is 0, Z Dimension must also be 0.");
        }
      }
      else
      {
        int zdim;
        if (!int.TryParse(zDim.Text, out zdim))
        {
          if (String.IsNullOrEmpty(zDim.Text))
            zdim = 0;
          else
          {
            zDim.Focus();
            throw new ValidationException("Z Dimension must be an integer.");
          }
        }
        if (zdim < 0 || zdim > 65535)
        {
          zDim.Focus();
          throw new ValidationException("Z Dimension must be >= 0 and <= 65535.");
        }
      }
    }

    /// <summary>
    /// Shows up to three stored dimensions and fills the remaining boxes with 0. For example, dims
    /// {8} show as 8, 0, 0. Dimensions past the third are not shown.
    /// </summary>
    void SetArrayDimsControls()
    {
      if (m_tagInst.Type.ArrayDims == null || m_tagInst.Type.ArrayDims.Length == 0)
      {
        xDim.Text = "0";
        yDim.Text = "0";
        zDim.Text = "0";
      }
      else if (m_tagInst.Type.ArrayDims.Length == 1)
      {
        xDim.Text = m_tagInst.Type.ArrayDims[0].ToString();
        yDim.Text = "0";
        zDim.Text = "0";
      }
      else if (m_tagInst.Type.ArrayDims.Length == 2)
      {
        xDim.Text = m_tagInst.Type.ArrayDims[0].ToString();
        yDim.Text = m_tagInst.Type.ArrayDims[1].ToString();
        zDim.Text = "0";
      }
      else if (m_tagInst.Type.ArrayDims.Length >= 3)
      {
        xDim.Text = m_tagInst.Type.ArrayDims[0].ToString();
        yDim.Text = m_tagInst.Type.ArrayDims[1].ToString();
        zDim.Text = m_tagInst.Type.ArrayDims[2].ToString();
      }
    }

    /// <summary>
    /// Splits the stored address into area abbreviation, DB number, offset and bit, and puts them
    /// in the boxes. An unknown abbreviation leaves the area text empty.
    /// </summary>
    void ParseS7Address(string addr)
    {
      SiemensS7TagInst.ParseS7Address(addr, out string addrType, out string dbNum, out string offset, out string bit);

      // Put up Data Block Number if present.
      this.DBNumber.Text = dbNum;

      // Put up the offset
      this.Offset.Text = offset;

      // If it is a bit spec, put up the correct bit.
      this.BitNumber.Text = bit;

      this.AddressType.Text = AbbrToAddressTypeStr(addrType);
    }

    /// <summary>
    /// Maps the data type text to a new BinaryDataType. Shared templates are cloned before use.
    /// BOOL is a one-byte bool whose bit id comes from BitNumber, or 0 if it does not parse. STRING
    /// is the character count plus two, so 254 gives 256. Several S7 names share one binary type,
    /// such as TIME and TIME_OF_DAY as DWORD.
    /// </summary>
    BinaryDataType GetDataType()
    {
      BinaryDataType dt = null;
      switch (DataType.Text)
      {
        case "BOOL":
          dt = new BinaryDataType(BinaryDataType.BinaryBaseType.BYTE_BOOL, 1);
          dt.BaseType = Config.BaseType.BOOL;
          int bitId = 0;
          int temp;
          if (int.TryParse(BitNumber.Text, out temp))
            bitId = temp;
          dt.BitId = bitId;
          break;
        case "BYTE":
          dt = BinaryDataType.BYTE.Clone() as BinaryDataType;
          break;
        case "CHAR":
          dt = BinaryDataType.CHAR.Clone() as BinaryDataType;
          break;
        case "DATE_TIME":
          dt = BinaryDataType.DATETIME.Clone() as BinaryDataType;
          break;
        case "DINT":
          dt = BinaryDataType.INT32.Clone() as BinaryDataType;
          break;
        case "DWORD":
        case "TIME":
        case "TIME_OF_DAY":
          dt = BinaryDataType.DWORD.Clone() as BinaryDataType;
          break;
        case "INT":
          dt = BinaryDataType.INT16.Clone() as BinaryDataType;
          break;
        case "REAL":
          dt = BinaryDataType.FLOAT32.Clone() as BinaryDataType;
          break;
        case "DATE":
        case "WORD":
        case "S5TIME":
        case "S5COUNT":
          dt = BinaryDataType.WORD.Clone() as BinaryDataType;
          break;
        case "STRING":
          int ssize = 254;
          if (int.TryParse(StringSize.Text, out int tempSize))
            ssize = tempSize;
          dt = new BinaryDataType(BinaryDataType.BinaryBaseType.STRING, ssize + 2);
          dt.BaseType = Config.BaseType.STRING;
          break;
        default:
          // Any other text is looked up as one of the device's struct definitions, which gives
          // base type -1 with the struct's name and data size. If no struct matches, the type
          // falls back to BYTE.
          if (m_device.StructDefs.TryGetValue(DataType.Text, out StructDef structDef))
            dt = new BinaryDataType((BinaryDataType.BinaryBaseType)(-1), DataType.Text, structDef.DataSize);
          else
            dt = BinaryDataType.BYTE.Clone() as BinaryDataType;
          break;
      }
      return dt;
    }

    /// <summary>
    /// Builds the dimensions left to right and stops at the first box that is not a positive
    /// integer. For example, X=5, Y=0, Z=3 gives {5}, and X=0 gives null, meaning a scalar.
    /// </summary>
    int[] GetArrayDims()
    {
      int xdim = 0;
      if (int.TryParse(xDim.Text, out xdim))
      {
        if (xdim > 0)
        {
          int ydim = 0;
          if (int.TryParse(yDim.Text, out ydim))
          {
            if (ydim > 0)
            {
              int zdim;
              if (int.TryParse(zDim.Text, out zdim))
              {
                if (zdim > 0)
                {
                  return new[] { xdim, ydim, zdim };
                }
              }
              return new[] { xdim, ydim };
            }
          }
          return new int[] { xdim };
        }
      }
      return null;
    }

    /// <summary>
    /// These comparisons must match the area combo box item texts exactly, as AddressTypeStrToAbbr
    /// does.
    /// </summary>
    bool IsAddrTypeDB(string addrType)
    {
      if (addrType == "Data Block (DB)")
        return true;
      else
        return false;
    }

    bool IsAddrTypeCounter(string addrType)
    {
      if (addrType == "Counter (C)")
        return true;
      else
        return false;
    }

    bool IsAddrTypeTimer(string addrType)
    {
      if (addrType == "Timer (T)")
        return true;
      else
        return false;
    }

    /// <summary>
    /// Rebuilds the auto name with the new DB number taken from the event's text box and the other
    /// fields' current text.
    /// </summary>
    void OnDBNumberChange(object sender, RoutedEventArgs e)
    {
      string newVal = (e.Source as TextBox).Text;
      AssignAutoName(CreateAutoName(AddressType.Text, DataType.Text, newVal, Offset.Text, BitNumber.Text, false));
    }

    void OnOffsetChanged(object sender, RoutedEventArgs e)
    {
      string newVal = (e.Source as TextBox).Text;
      AssignAutoName(CreateAutoName(AddressType.Text, DataType.Text, DBNumber.Text, newVal, BitNumber.Text, false));
    }

    /// <summary>
    /// SelectionChanged reports the new item in AddedItems, so the bit is read from there instead
    /// of from the combo's Text.
    /// </summary>
    void OnBitChanged(object sender, SelectionChangedEventArgs e)
    {
      if (e.AddedItems.Count > 0)
      {
        string newVal = (e.AddedItems[0] as ComboBoxItem).Content.ToString();
        AssignAutoName(CreateAutoName(AddressType.Text, DataType.Text, DBNumber.Text, Offset.Text, newVal, false));
      }
    }

    /// <summary>
    /// Also shows the bit section only for BOOL and the string-size section only for STRING.
    /// </summary>
    void OnDataTypeChanged(object sender, SelectionChangedEventArgs e)
    {
      if (e.AddedItems.Count > 0)
      {
        string newVal = (e.AddedItems[0] as ComboBoxItem).Content.ToString();
        AssignAutoName(CreateAutoName(AddressType.Text, newVal, DBNumber.Text, Offset.Text, BitNumber.Text, false));
        if (newVal == "BOOL")
          this.BitNumberSection.Visibility = Visibility.Visible;
        else
          this.BitNumberSection.Visibility = Visibility.Collapsed;
        if (newVal == "STRING")
          this.StringSizeSection.Visibility = Visibility.Visible;
        else
          this.StringSizeSection.Visibility = Visibility.Collapsed;
      }

    }

    /// <summary>
    /// Rebuilds the data type list for the chosen area. Counters offer only S5COUNT and timers only
    /// S5TIME, each with only an X dimension. Data blocks add date, time, STRING and the device's
    /// struct types, with all three dimensions. Other areas offer the basic types with one
    /// dimension. Y and Z are reset to 0 whenever they are hidden. addrType holds the data type
    /// that is selected at the end.
    /// </summary>
    void OnAddressTypeChanged(object sender, SelectionChangedEventArgs e)
    {
      if (e.AddedItems.Count > 0)
      {
        string newVal = (e.AddedItems[0] as ComboBoxItem).Content.ToString();
        string addrType = DataType.Text;
        if (IsAddrTypeDB(newVal))
          this.DBNumberSection.Visibility = Visibility.Visible;
        else
          this.DBNumberSection.Visibility = Visibility.Collapsed;

        this.DataType.Items.Clear();
        if (IsAddrTypeCounter(newVal))
        {
          ComboBoxItem item = new ComboBoxItem();
          item.Content = "S5COUNT";
          DataType.Items.Add(item);
          this.xDimSection.Visibility = Visibility.Visible;
          this.yDimSection.Visibility = Visibility.Collapsed;
          this.zDimSection.Visibility = Visibility.Collapsed;
          this.yDim.Text = "0";
          this.zDim.Text = "0";
          addrType = "S5COUNT";
        }
        else if (IsAddrTypeTimer(newVal))
        {
          ComboBoxItem item = new ComboBoxItem();
          item.Content = "S5TIME";
          DataType.Items.Add(item);
          this.xDimSection.Visibility = Visibility.Visible;
          this.yDimSection.Visibility = Visibility.Collapsed;
          this.zDimSection.Visibility = Visibility.Collapsed;
          this.yDim.Text = "0";
          this.zDim.Text = "0";
          addrType = "S5TIME";
        }
        else
        {
          ComboBoxItem item = new ComboBoxItem();
          item.Content = "BOOL";
          DataType.Items.Add(item);
          item = new ComboBoxItem();
          item.Content = "BYTE";
          DataType.Items.Add(item);
          item = new ComboBoxItem();
          item.Content = "CHAR";
          DataType.Items.Add(item);
          item = new ComboBoxItem();
          item.Content = "DINT";
          DataType.Items.Add(item);
          item = new ComboBoxItem();
          item.Content = "DWORD";
          DataType.Items.Add(item);
          item = new ComboBoxItem();
          item.Content = "INT";
          DataType.Items.Add(item);
          item = new ComboBoxItem();
          item.Content = "REAL";
          DataType.Items.Add(item);
          item = new ComboBoxItem();
          item.Content = "S5TIME";
          DataType.Items.Add(item);
          item = new ComboBoxItem();
          item.Content = "S5COUNT";
          DataType.Items.Add(item);
          item = new ComboBoxItem();
          item.Content = "WORD";
          DataType.Items.Add(item);
          if (IsAddrTypeDB(newVal))
          {
            item = new ComboBoxItem();
            item.Content = "DATE";
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "DATE_TIME";
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "STRING";
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "TIME";
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "TIME_OF_DAY";
            DataType.Items.Add(item);

            // Add the struct types.
            foreach (StructDef sd in m_device.StructDefs)
            {
              item = new ComboBoxItem();
              item.Content = sd.Name;
              DataType.Items.Add(item);
            }

            this.xDimSection.Visibility = Visibility.Visible;
            this.yDimSection.Visibility = Visibility.Visible;
            this.zDimSection.Visibility = Visibility.Visible;
          }
          else
          {
            this.xDimSection.Visibility = Visibility.Visible;
            this.yDimSection.Visibility = Visibility.Collapsed;
            this.zDimSection.Visibility = Visibility.Collapsed;
            this.yDim.Text = "0";
            this.zDim.Text = "0";
            // Outside data blocks, the current data type is kept if it is one of the basic types
            // and otherwise falls back to BOOL. For example, STRING becomes BOOL when the area
            // changes from a data block to Output.
            switch (addrType)
            {
              case "BOOL":
              case "BYTE":
              case "CHAR":
              case "DINT":
              case "REAL":
              case "WORD":
              case "DWORD":
              case "INT":
              case "S5TIME":
              case "S5COUNT":
                break;
              default:
                addrType = "BOOL";
                break;
            }
          }
        }

        // Items are sorted by their text, so the device's struct names appear in order among the
        // built-in names.
        SortDescription sd1 = new SortDescription("Content", ListSortDirection.Ascending);
        DataType.Items.SortDescriptions.Add(sd1);

        DataType.Text = addrType;
        // The new area and data type are passed directly instead of being read back from the combo
        // boxes.
        AssignAutoName(CreateAutoName(newVal, addrType, DBNumber.Text, Offset.Text, BitNumber.Text, false));
      }
    }

    /// <summary>
    /// Replaces the name only while it is empty or still equals the last generated name. A name the
    /// user typed therefore survives later address edits, until the user clears it again.
    /// </summary>
    void AssignAutoName(string autoName)
    {
      if (name.Text == m_oldAutoName || String.IsNullOrEmpty(name.Text))
      {
        // The tag name is still the old auto name or is empty, so put up the new one.
        name.Text = autoName;
        m_oldAutoName = autoName;
      }
    }

    /// <summary>
    /// bAddr is false when building the auto name and true when building the tag's stored address.
    /// Both use the same area abbreviation and fields.
    /// </summary>
    string CreateAutoName(string addrType, string dataType, string dbNum, string offset, string bit, bool bAddr)
    {
      return SiemensS7TagInst.CreateS7Address(AddressTypeStrToAbbr(addrType), dataType, dbNum, offset, bit, bAddr);
    }

    /// <summary>
    /// Maps area display text to the abbreviation CreateS7Address takes. AbbrToAddressTypeStr is
    /// the reverse mapping, and unknown text in either direction gives an empty string.
    /// </summary>
    string AddressTypeStrToAbbr(string type)
    {
      switch (type)
      {
        case "Input (I)":
          return "I";
        case "Output (Q)":
          return "Q";
        case "Peripheral Input (PI)":
          return "PI";
        case "Flag Bit (M)":
          return "M";
        case "Timer (T)":
          return "T";
        case "Counter (C)":
          return "C";
        case "Data Block (DB)":
          return "DB";
      }
      return "";
    }

    string AbbrToAddressTypeStr(string abbr)
    {
      switch (abbr)
      {
        case "I":
          return "Input (I)";
        case "Q":
          return "Output (Q)";
        case "PI":
          return "Peripheral Input (PI)";
        case "M":
          return "Flag Bit (M)";
        case "T":
          return "Timer (T)";
        case "C":
          return "Counter (C)";
        case "DB":
          return "Data Block (DB)";
        default:
          return "";
      }
    }

    /// <summary>
    /// Opens the Siemens tag help page and records the access as a system log command. The callback
    /// is null, so the command's result is not handled.
    /// </summary>
    public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Siemens_Tag);

      string strLog = "Help Page: Siemens Tag, accessed from Siemens Tag Edit page";

      LogMessageEditCommand cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, EditModel.LogType.SYSTEM, strLog);
      AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher);
    }
  }
}
