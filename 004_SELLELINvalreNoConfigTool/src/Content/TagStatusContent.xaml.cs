/*
 * Keeps a user-chosen list of configuration tags on screen and lets the user add tags by
 * drag-and-drop or by a direct call, then read, write or change the writeable flag of the selected
 * ones through asynchronous requests. Adding goes through the private AddTagToTaglist, which
 * changes the visible list at once and queues create commands for backend struct definitions and
 * tag instances into one composite edit command; DropTagsComplete takes the added tags out again
 * if that command fails. Reads, writes and flag changes keep their tags in instance fields between
 * the request and its callback, and each request raises the busy overlay that its callback lowers.
 * AddTagToTaglist and ResolveTagReferences keep the total leaf count at or below
 * SystemLimits.Instance.MaxStatusTags, and the list is saved and restored as XML TagInst elements
 * holding each entry's short path.
 */
namespace SELLELIN.valreNo.ConfigTool.Content
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml;

    using SELLELIN.Controls;
    using SELLELIN.Controls.ViewPaneLibrary;
    using SELLELIN.HelpInterface;
    using SELLELIN.Tools;
    using SELLELIN.valreNo.ConfigTool.Popups;
    using SELLELIN.valreNo.EditModel;
    using SELLELIN.valreNo.EditModel.Comm;
    using SELLELIN.valreNo.EditModel.EditCommands;
    using SELLELIN.valreNo.EditModel.Security;
    using SELLELIN.valreNo.EditModel.Services;
    using SELLELIN.valreNo.EditModel.UISchemas;
    using SELLELIN.valreNo.InterfaceControls;

    #endregion

    /// <summary>
    ///     Interaction logic for TagStatusContent.xaml
    /// </summary>
    public partial class TagStatusContent : ConfigToolContent, IPaneContent, IXMLConvertable, IXMLExportable
    {
        #region Data members

        /// <summary>
        /// Static, so every instance of this pane shares the same command objects.
        /// </summary>
        public static System.Windows.Input.RoutedCommand WriteTag = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ReadTags = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand SetWriteable = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand SetReadOnly = new System.Windows.Input.RoutedCommand();
        /// <summary>
        /// Tags added to the view by the current drop or single add; DropTagsComplete removes them
        /// again if the create command fails. It is null before the first add and after a failed
        /// one, and AddTagToTaglist records into it only when it is not null.
        /// </summary>
        private List<UITagSchema> dropTags;
        private ViewPane m_host;
        /// <summary>
        /// Top-level entries of the view; members of structs and arrays are reached through each
        /// entry's Children and are not stored here.
        /// </summary>
        private ObservableCollection<UITagSchema> m_taglist = new ObservableCollection<UITagSchema>();
        /// <summary>
        /// Paths of the pending read request, filled in GetValues_Click and reset in
        /// GetValuesCallback.
        /// </summary>
        private List<string> tagPaths;
        /// <summary>
        /// Tags of the pending read in the same order as tagPaths; GetValuesCallback depends on
        /// that order to split the reply bytes.
        /// </summary>
        private List<UITagSchema> tags;
        /// <summary>
        /// The one tag picked in WriteValue_Click; WriteValueReceived and WriteCompleted use it
        /// again after the editor and the request return.
        /// </summary>
        private UITagSchema writeTag;
        /// <summary>
        /// Value converted in WriteValueReceived; it is stored on writeTag only when WriteCompleted
        /// sees success.
        /// </summary>
        private object newValue;
        /// <summary>
        /// Flag requested by the last CallSetWriteable, kept so WriteableComplete can pick its
        /// message and decide on the WriteValue control.
        /// </summary>
        private bool writeableValue;
        /// <summary>
        /// Tags sent in the last writeable change; WriteableComplete reads its first entry and then
        /// clears it.
        /// </summary>
        private List<UITagSchema> tagEntryList;

        #endregion

        #region Constructors

        public TagStatusContent( )
        {
            InitializeComponent();
            // The grid is bound to the same ObservableCollection that Taglist returns, so every
            // Add, Remove and Clear on it shows in the grid without rebinding.
            this.tagGrid.HierarchalItemsSource = this.Taglist;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Gets a count of all the tags currently displayed in the tag view pane.
        /// </summary>
        public int TagCount
        {
            get
            {
                // Sums leaf counts, so a struct or array counts once per leaf rather than once per
                // entry; entries with leaf counts 1 and 10 give 11.
                int tagCount = 0;
                foreach (var tag in this.m_taglist)
                {
                    tagCount += tag.GetLeafCount();
                }

                return tagCount;
            }
        }

        /// <summary>
        ///     Gets the taglist which is display in the tag status viewer.
        /// </summary>
        public ObservableCollection<UITagSchema> Taglist
        {
            get
            {
                return this.m_taglist;
            }
        }

        /// <summary>
        ///     This is necessary following a config import.  When a config is imported fresh tags must be obtained
        ///     from the current configuration because of specific settings like dimensions and writablity.
        /// </summary>
        public void ResolveTagReferences( )
        {
            // Looks every entry up again by its short path in the current automation schema, so
            // the view holds the imported configuration's schema objects instead of the old ones;
            // an entry whose path no longer yields a UITagSchema is dropped.
            List<UITagSchema> refreshTags = new List<UITagSchema>();
            foreach (var tag in this.Taglist)
            {
                UITagSchema oldtag = AppContainer.Config.AutomationSchema.ParseChild(tag.TagInst.ShortPath) as UITagSchema;

                if (oldtag != null)
                {
                    refreshTags.Add(oldtag);
                }
            }

            // Clearing first makes TagCount start at zero, so the limit check below only measures
            // the refreshed tags.
            Taglist.Clear();
            foreach (var tag in refreshTags)
            {
                int count = tag.GetLeafCount();
                // Entries are re-added in order, and one that would pass the limit is skipped
                // while later smaller ones can still fit; with a limit of 100 and leaf counts 60,
                // 50 and 30, the checks are 60, 110 and 90, so 60 and 30 stay.
                if (this.TagCount + count <= SystemLimits.Instance.MaxStatusTags)
                {
                    Taglist.Add(tag);
                }
            }
        }

        #endregion

        #region Methods

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The writeable and read-only items and buttons follow the EDIT_DEVTREE permission;
            // this is checked on load, not on every selection.
            bool isEnabled = AppContainer.CheckPermission(Permission.EDIT_DEVTREE);
            writeableItem.IsEnabled = isEnabled;
            readonlyItem.IsEnabled = isEnabled;
            writeableButton.IsEnabled = isEnabled;
            readonlyButton.IsEnabled = isEnabled;

            // Loaded can fire again when the control re-enters the visual tree, so the drop
            // handler is subscribed only when the grid has no SchemaDragObj subscription yet;
            // UserControl_Unloaded removes it.
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(this.tagGrid, typeof(SchemaDragObj)))
            {
                AppContainer.dragDropManager.SubscribeDrop(
                    this.tagGrid,
                    typeof(SchemaDragObj),
                    new DragDropUtility.HandleDrop(this.OnDropTags));
            }
            tagGrid.Focus();
        }

        #endregion

        #region IXMLConvertable Members

        /// <summary>
        /// Ignores any element not named TagStatusContent, then appends one entry per TagInst child
        /// whose TagPath parses in the current schema and whose instance path resolves in the
        /// configuration. Entries are appended to what is already listed and go through neither the
        /// duplicate nor the limit check of AddTagToTaglist.
        /// </summary>
        public void Import(XmlElement elem)
        {
            if (elem.Name != "TagStatusContent")
            {
                return;
            }

            // re-add the tag view status grid tags
            foreach (XmlElement node in elem.SelectNodes("TagInst"))
            {
                // An exception for one entry, such as a failed parse or cast, skips just that
                // entry and the loop goes on with the next.
                try
                {
                    UITagSchema schema = (UITagSchema)AppContainer.Config.AutomationSchema.ParseChild(
                        node.GetAttribute("TagPath"));
                    ConfigObject tagObject = AppContainer.Config.ResolvePath(schema.TagInst.Path);

                    if ((schema != null) && (tagObject != null))
                    {
                        m_taglist.Add(schema);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region IXMLExportable Members

        /// <summary>
        /// Writes one TagInst child per top-level entry with its short path, the form Import and
        /// ResolveTagReferences parse back.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("TagStatusContent");

            foreach (UITagSchema tag in m_taglist)
            {
                XmlElement tagInst = doc.CreateElement("TagInst");
                tagInst.SetAttribute("TagPath", tag.TagInst.ShortPath);
                elem.AppendChild(tagInst);
            }

            return elem;
        }

        #endregion

        #region IPaneContent implementation

        /// <summary>
        /// The hosting pane; WriteValue_Click places the value editor over it and CallSetWriteable
        /// passes it on to SetTagsWriteable.
        /// </summary>
        public ViewPane Host
        {
            get
            {
                return this.m_host;
            }

            set
            {
                this.m_host = value;
            }
        }

        #endregion

        private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Pairs with the subscription in UserControl_Loaded, so the manager keeps no drop
            // handler for a grid that has left the tree.
            AppContainer.dragDropManager.UnsubscribeDrop(tagGrid);
        }

        private void OnDropTags(DragDropUtility.DropArgs args)
        {
            // Each dropped entry is tried in turn against one shared composite command, stopping
            // at the first that reports the pane limit; tags accepted before that still get their
            // commands executed.
            SchemaDragObj schObj = args.Data as SchemaDragObj;

            // want to make sure that we're receiving a drop of tags.
            if (schObj.Entries.Any())
            {
                // The entries are parsed as tag paths against the parent schema, so the drag must
                // come from the automation schema.
                UIAutomationSchema autoConfig = schObj.ParentSchema as UIAutomationSchema;
                if (autoConfig == null)
                {
                    AppContainer.ShowMessageBox(
                        "You may only drop tags onto the tags view pane!",
                        "Tag View Pane Error",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Warning);
                    return;
                }

                // A fresh list here means a failure in DropTagsComplete removes only the tags from
                // this drop.
                dropTags = new List<UITagSchema>();
                EditModel.EditCommands.CompositeEditCommand compositeCmd =
                    new EditModel.EditCommands.CompositeEditCommand(AppContainer.Config.ConfigVersion);

                // loop over each tag we're receiving
                foreach (MbrTag tag in schObj.Entries)
                {
                    // A path that does not yield a UITagSchema gives null, which AddTagToTaglist
                    // ignores and answers with false.
                    UITagSchema uiTag = autoConfig.ParseChild(tag.TagPath) as UITagSchema;

                    // First we'll verify that the new tag can me added. Add it to the tag list and
                    // add the create tag command to the composite edit command list
                    bool abort = AddTagToTaglist(uiTag, compositeCmd);
                    // True comes back only when the limit is hit; a duplicate, null tag or refused
                    // tag returns false, so the loop moves on to the next entry.
                    if (abort)
                    {
                        break;
                    }
                }

                // we need to make sure that at least one tag has been added to the taglist
                if (compositeCmd.Count > 0)
                {
                    // execute the composite edit command to create the backend tags
                    busy.StartBlocking("Adding tags...");
                    // When no accepted tag queued a command, nothing is sent and the tags simply
                    // stay listed. Otherwise the callback runs on this dispatcher, where it lowers
                    // the busy overlay raised just before.
                    AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(
                        compositeCmd,
                        this.DropTagsComplete,
                        this.Dispatcher);
                }
            }
        }

        /// <summary>
        /// On success the tags stay listed and dropTags is left as it is; on any other status the
        /// user is told why and every tag recorded for this add is taken out of the view.
        /// </summary>
        private void DropTagsComplete(CommandResponse resp, Command cmd, object context)
        {
            busy.StopBlocking();
            if (resp.Status != CommandResponse.CommandStatus.Success)
            {
                // AccessDenied gets its own message; every other failure shows the response's
                // FailureReason.
                if (resp.Status == CommandResponse.CommandStatus.AccessDenied)
                {
                    AppContainer.ShowMessageBox(
                        "You don't have priviledge to add tags to the Tags View.",
                        "Add Tag Error",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Warning);
                }
                else
                {
                    AppContainer.ShowMessageBox(
                        "An error has occurred while creating the tags\n" + resp.FailureReason,
                  "Create Tag Error",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Warning);
                }

                // remove each item that we just added so that the view does not display any failures,
                // which it will only if the composite edit command succeeds.
                foreach (UITagSchema tag in dropTags)
                {
                    this.DeleteTaglistTag(tag);
                }

                dropTags = null;
            }
        }

        /// <summary>
        ///  If a tag is a struct or an array we need to create child tags.
        /// </summary>
        private void createChildTags(Dictionary<string, TagInst> newTags, Dictionary<string, StructDef> newStructs, UITagSchema parent)
        {
            // Walks the children depth first and asks the configuration to create a device tag
            // instance for each child's short path; results collect in the caller's newTags and
            // newStructs dictionaries, which the caller turns into edit commands.
            bool wasCreated = false;
            foreach (UITagSchema childSch in parent.Children)
            {
                AppContainer.Config.CreateDeviceTagInst(
                        newStructs,
                        newTags,
                        childSch.TagInst.ShortPath,
                        false,
                        false,
                        out wasCreated);

                // Recursion stops at a child whose Children is null or empty.
                if (childSch.Children != null && childSch.Children.Count() > 0)
                {
                    this.createChildTags(newTags, newStructs, childSch);
                }
            }
        }

        public void AddTagToTaglist(UITagSchema tagSchema)
        {
            // Handles a single tag outside a drag with the same cleanup as a drop: dropTags is
            // reset so DropTagsComplete can remove the tag if the create command fails. The limit
            // result is not needed here because only one tag is tried.
            dropTags = new List<UITagSchema>();
            EditModel.EditCommands.CompositeEditCommand compositeCmd =
                new EditModel.EditCommands.CompositeEditCommand(AppContainer.Config.ConfigVersion);

            this.AddTagToTaglist(tagSchema, compositeCmd);
            if (compositeCmd.Count > 0)
            {
                // execute the composite edit command to create the backend tags
                busy.StartBlocking("Adding tags...");
                AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(
                     compositeCmd,
                       this.DropTagsComplete,
                        this.Dispatcher);
            }
        }
        /// <summary>
        /// Decides whether tagSchema may join the view, changes the list at once, and appends
        /// create commands for its backend struct definitions and tag instances to compositeCmd.
        /// True means the pane limit would be passed and tells the drop loop to stop; null input, a
        /// duplicate, a lookup error or a configuration mismatch give false after any message.
        /// </summary>
        private bool AddTagToTaglist(UITagSchema tagSchema, EditModel.EditCommands.CompositeEditCommand compositeCmd)
        {
            if (tagSchema != null)
            {
                bool alreadyExists = false;
                UITagSchema containingTag = null;

                // The loop stops at the first entry that equals or already contains the new tag,
                // or that the new tag contains, so the two flags below never both get set.
                foreach (UITagSchema sch in this.Taglist)
                {
                    // if it's the exact same tag, or if the other tag contains the new tag,
                    // then we already have this tag in the tag view list.
                    if ((sch.Path == tagSchema.Path) ||
                        sch.ResolvePath(tagSchema.SchemaPath, false) != null)
                    {
                        alreadyExists = true;
                        break;
                    }

                    // if we find another tag that this tag contains, make a note of it so we can
                    // remove it from the view after we've verified that we can add the
                    // new tag to the view. If we can't add the tag because we've exceeded the
                    // Tag view pane's limit, then we don't want to remove child tags that may already
                    // be in the view.
                    if (tagSchema.ResolvePath(sch.SchemaPath, false) != null)
                    {
                        containingTag = sch;
                        break;
                    }
                }

                if (containingTag != null)
                {
                    int foundCount = containingTag.GetLeafCount();
                    // The contained entry leaves the list before the limit check so its leaves no
                    // longer count; with a limit of 100, 95 leaves listed and a listed 5-leaf
                    // member inside a new 10-leaf struct, the check is 90 + 10 = 100 and the
                    // struct fits.
                    this.Taglist.Remove(containingTag);
                }

                if (alreadyExists == false)
                {
                    // create the children for struct or array tags.
                    if (tagSchema.Children != null && tagSchema.Children.Count() > 0)
                    {
                        // Done before the count so the leaf count and createChildTags below work
                        // on the realized children.
                        tagSchema.RealizeAllChildren();
                    }

                    // now we can check the limit.
                    int newCount = tagSchema.GetLeafCount();
                    if ((this.TagCount + newCount) <= SystemLimits.Instance.MaxStatusTags)
                    {
                        // Add it to the view
                        this.Taglist.Add(tagSchema);

                        // add the tag to the list of tags that we need to clean up on a failure,
                        //if this drop occurred as a result of drop action.
                        if (dropTags != null)
                        {
                            dropTags.Add(tagSchema);
                        }

                        // See if we need to create a tagInst
                        Dictionary<string, TagInst> newTags = new Dictionary<string, TagInst>();
                        Dictionary<string, StructDef> newStructs = new Dictionary<string, StructDef>();

                        bool newTagCreated = false;
                        try
                        {
                            // Fills the two dictionaries that the loops below turn into create
                            // commands; the same two false arguments are passed in every call
                            // here.
                            AppContainer.Config.CreateDeviceTagInst(
                                newStructs,
                                newTags,
                                tagSchema.TagInst.ShortPath,
                                false,
                                false,
                                out newTagCreated);

                            // if this is a tag of a container type, call the recursive method to create all its child tags.
                            if (tagSchema.Children != null && tagSchema.Children.Count() > 0)
                            {
                                this.createChildTags(newTags, newStructs, tagSchema);
                            }
                        }
                        catch (Exception ex)
                        {
                            AppContainer.ShowMessageBox(
                                "Error accessing tag data.\n" + ex.Message,
                                "Information");
                            // False lets a drop go on with its next entry.
                            return false;
                        }

                        // re-hydrate the new tag(s). The commands are gathered first and queued
                        // only once the whole tag is accepted.
                        List<EditCommand> tagCmds = new List<EditCommand>();
                        // Struct definitions are gathered before tag instances, so their commands
                        // come first in the composite command.
                        foreach (KeyValuePair<string, StructDef> kvp in newStructs)
                        {
                            // A struct definition that is newly generated yet already present
                            // under its parent means the configuration and the controller program
                            // disagree. The whole tag is refused and taken out of the view again
                            // (a contained tag it replaced comes back) before any command is
                            // queued for it.
                            if (kvp.Value.Parent.StructDefs.Contains(kvp.Value.Name))
                            {
                                AppContainer.ShowMessageBox(
                                    "The tag configuration does not match the PLC program.",
                                    "Error");
                                this.Taglist.Remove(tagSchema);
                                if (containingTag != null)
                                {
                                    this.Taglist.Add(containingTag);
                                }
                                return false;
                            }

                            CreateStructDefCommand cmd = new CreateStructDefCommand(AppContainer.Config.ConfigVersion, kvp.Value.Parent.Name, kvp.Value);
                            tagCmds.Add(cmd);
                        }

                        foreach (KeyValuePair<string, TagInst> kvp in newTags)
                        {
                            // Same check for tag instances: one already under its parent brings
                            // the same refusal and restore as a clashing struct definition.
                            if (kvp.Value.Parent.TagInsts.Contains(kvp.Value.Name))
                            {
                                AppContainer.ShowMessageBox(
                                    "The tag configuration does not match the PLC program.",
                                    "Error");
                                this.Taglist.Remove(tagSchema);
                                if (containingTag != null)
                                {
                                    this.Taglist.Add(containingTag);
                                }
                                return false;
                            }
                            CreateTagInstCommand cmd =
                                new CreateTagInstCommand(AppContainer.Config.ConfigVersion, kvp.Value.Parent.Name, kvp.Value);
                            tagCmds.Add(cmd);
                        }

                        // Commands from tags accepted earlier in the same drop are already in the
                        // composite and stay there.
                        foreach (EditCommand cmd in tagCmds)
                        {
                            compositeCmd.AddCommand(cmd);
                        }
                    }
                    else
                    {
                        // restore any tag we might have removed for being a child of the new tag.
                        if (containingTag != null)
                        {
                            this.Taglist.Add(containingTag);
                        }

                        AppContainer.ShowMessageBox(
                            "The Tag View pane may only hold " + SystemLimits.Instance.MaxStatusTags + " tags at a time!",
                            "Tag Status Pane Error",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Warning);
                        // True makes OnDropTags stop trying the remaining dropped entries after
                        // this single message.
                        return true;
                    }
                }
                else
                {
                    // A duplicate only shows a message and returns false, so a drop goes on with
                    // its other entries.
                    AppContainer.ShowMessageBox(
                        "The Tag View pane already contains that tag!",
                        "Tag Status Pane Error",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Warning);
                }
            }

            return false;
        }

        /// <summary>
        ///     Method that deletes the specified tag from the tag view list.
        /// </summary>
        /// <param name="tag">
        ///     The tag to delete.
        /// </param>
        public bool DeleteTaglistTag(UITagSchema tag)
        {
            // Only top-level entries are in Taglist, so a member tag passed here returns false;
            // DropTagsComplete and DeleteCmd_Executed pass top-level tags.
            if (this.Taglist.Contains(tag))
            {
                this.Taglist.Remove(tag);
                return true;
            }

            return false;
        }

        public void ContextHelp_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Shows the tags help topic, then logs a system message through the appliance's edit
            // handler with no completion callback.
            Help.ShowContextHelp(System.Windows.Application.Current.MainWindow, ContextIDs.Tags_Status);

            string initiatingPage = "Help Page: Tags View, accessed from Tags View Pane";
            LogMessageEditCommand command = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, initiatingPage);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(command, null, this.Dispatcher);
        }

        /// <summary>
        /// Deletes the selected tags from the status list.
        /// </summary>
        private void DeleteCmd_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // need to remove these after our iteration so that it doesn't screw up the
            // SelectedItems list (it removes the selection when you delete).
            List<UITagSchema> deletePending = new List<UITagSchema>();
            foreach (object item in this.tagGrid.SelectedItems)
            {
                TreeListBoxInfo elemInfo = item as TreeListBoxInfo;
                if (elemInfo != null)
                {
                    // The walk up Parent runs once per level; a row at level 2 ends at its
                    // grandparent, so deleting a struct member removes the whole listed tag.
                    UITagSchema tag = elemInfo.DataItem as UITagSchema;

                    //  if this node is being deleted because its a tag
                    // find the root node so that all the children are also removed.
                    for (int level = elemInfo.Level; level != 0; --level)
                    {
                        tag = tag.Parent as UITagSchema;
                    }

                    // Two selected rows under the same top-level tag add it twice; the second
                    // DeleteTaglistTag call just returns false.
                    deletePending.Add(tag);
                }
            }

            foreach (UITagSchema node in deletePending)
            {
                this.DeleteTaglistTag(node);
            }
        }

        /// <summary>
        /// Gets the current values for the selected tags from the status list
        /// </summary>
        private void GetValues_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.tagGrid.SelectedItems.Count > 0)
            {
                this.tagPaths = new List<string>();
                this.tags = new List<UITagSchema>();

                // collect the list of selected tags
                bool invalidType = false;
                // Only entries with exactly one leaf are requested, and paths and tags are filled
                // side by side so the reply can be split in the same order; multi-leaf rows are
                // skipped while the single-leaf rows are still read.
                foreach (object item in this.tagGrid.SelectedItems)
                {
                    TreeListBoxInfo elemInfo = item as TreeListBoxInfo;
                    if (elemInfo != null)
                    {
                        UITagSchema tag = elemInfo.DataItem as UITagSchema;

                        // Only add node that have leaves.
                        if (tag.GetLeafCount() == 1)
                        {
                            this.tagPaths.Add(tag.TagInst.Path);
                            this.tags.Add(tag);
                        }
                        else
                        {
                            // Keeps the warning to one message per click however many multi-leaf
                            // rows are selected.
                            if (!invalidType)
                            {
                                invalidType = true;
                                AppContainer.ShowMessageBox(
                                    "You cannot get tag values for an array or a structure. You must request values for each member individually.",
                                    "Read Values Error",
                                    System.Windows.MessageBoxButton.OK,
                                    System.Windows.MessageBoxImage.Warning);
                            }
                        }
                    }
                }

                if (this.tagPaths.Count > 0)
                {
                    busy.StartBlocking("Getting tag values...");

                    // Sent through the comm client; GetValuesCallback runs on this dispatcher and
                    // lowers the busy overlay.
                    ReadTagsCommand cmd = new ReadTagsCommand(this.tagPaths);
                    AppContainer.commClient.SendCommandAsync(cmd, null, this.GetValuesCallback, this.Dispatcher);
                }
            }
        }

        private void GetValuesCallback(CommandResponse resp, object context)
        {
            busy.StopBlocking();
            // Both Success and ReadTags count as a successful read.
            if (resp.Status == CommandResponse.CommandStatus.Success ||
                resp.Status == CommandResponse.CommandStatus.ReadTags)
            {
                int curOffset = 0;
                ReadTagsResponse readResp = resp as ReadTagsResponse;
                byte[] data = readResp.Data;
                // The reply holds the values back to back in request order, so each tag reads at
                // the running offset and then advances by its type's DataSize; sizes 4, 2 and 8
                // are read at offsets 0, 4 and 6.
                foreach (UITagSchema leaf in this.tags)
                {
                    // A decoding error shows a message for that tag and the loop goes on with the
                    // next one.
                    try
                    {
                        leaf.Value = EditModel.Util.DataFromBytes(((YFTag)leaf.TagInst).Type, data, curOffset);
                        curOffset += ((YFTag)leaf.TagInst).Type.DataSize;
                    }
                    catch (Exception)
                    {
                        AppContainer.ShowMessageBox(
                            "The data type cannot be read!",
                            "Read Error",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Warning);
                    }
                }
            }
            else
            {
                // A failed reply that is a YFResponse adds its ErrDesc to the message.
                YFResponse yfResp = resp as YFResponse;
                if (yfResp != null)
                {
                    AppContainer.ShowMessageBox(
                        "The read tags request has failed!\n" + yfResp.ErrDesc,
                        "Read Error",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Warning);
                }
                else
                {
                    AppContainer.ShowMessageBox(
                        "The read tags request has failed!",
                        "Read Error",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Warning);
                }
            }

            this.tagPaths = null;
        }

        /// <summary>
        /// Sets the value of the selected scalar, configurable tag
        /// </summary>
        private void WriteValue_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // verify that the selected index is valid.
            if (this.tagGrid.SelectedItems.Count == 1)
            {
                // The editor opens only for one selected, writeable tag with no children,
                // prefilled with the current value's text when one is known; every other case
                // explains itself in a message.
                TreeListBoxInfo elemInfo = this.tagGrid.SelectedItem as TreeListBoxInfo;

                // verify that the item is a scalar and is configurable
                if (elemInfo != null)
                {
                    writeTag = elemInfo.DataItem as UITagSchema;

                    if (writeTag.Writeable)
                    {
                        if (writeTag.Children.Count() == 0)
                        {
                            ValueEditBox valueEditBox;
                            if (writeTag.Value != null)
                            {
                                valueEditBox =
                                     new ValueEditBox(writeTag.Value.ToString(), ((YFTag)writeTag.TagInst).Type.BaseType);
                            }
                            else
                            {
                                valueEditBox = new ValueEditBox(((YFTag)writeTag.TagInst).Type.BaseType);
                            }

                            // WriteValueReceived removes this handler on both its error and
                            // success paths, so later accepts from the same editor do nothing
                            // here.
                            valueEditBox.ValueAccepted += this.WriteValueReceived;

                            valueEditBox.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
                            // Centered over the hosting pane with no offset.
                            valueEditBox.PlacementTarget = m_host;
                            valueEditBox.VerticalOffset = 0;
                            valueEditBox.HorizontalOffset = 0;
                            valueEditBox.IsOpen = true;
                        }
                        else
                        {
                            AppContainer.ShowMessageBox(
                                "You may not write to an array or a structure directly!",
                                "Write Error",
                                System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Warning);
                        }
                    }
                    else
                    {
                        AppContainer.ShowMessageBox(
                            "You must set the tag to writeable in order to write to it!",
                            "Write Error",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Warning);
                    }
                }
            }
            else if (this.tagGrid.SelectedItems.Count > 1)
            {
                AppContainer.ShowMessageBox(
                    "You may only write one tag at a time!",
                    "Error",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
            }
            else
            {
                AppContainer.ShowMessageBox(
                    "You do not have any tags selected!",
                    "Error",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
            }
        }

        private void WriteValueReceived(object sender, System.Windows.RoutedEventArgs e)
        {
            ValueEditBox valueBox = sender as ValueEditBox;
            ValueEditEventArgs retVal = e as ValueEditEventArgs;
            // The buffer is sized to the tag type's DataSize, and DataToBytes writes from offset
            // 0.
            byte[] data = new byte[((YFTag)writeTag.TagInst).Type.DataSize];
            int offset = 0;

            try
            {
                // The entered text is converted from STRING to the tag's base type; a conversion
                // or serialization error shows a message and sends nothing.
                this.newValue = EditModel.Util.ConvertScalar(
                   retVal.Data,
                   new DataType(EditModel.Config.BaseType.STRING),
                   new DataType(((YFTag)writeTag.TagInst).Type.BaseType));
                EditModel.Util.DataToBytes(
                     newValue,
                     ((YFTag)writeTag.TagInst).Type,
                     data,
                     ref offset);
            }
            catch (Exception ex)
            {
                AppContainer.ShowMessageBox(
                    "Error converting data value: " + ex.Message,
                    "Error",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
                // With the handler gone, a corrected value needs the editor to be opened again.
                valueBox.ValueAccepted -= this.WriteValueReceived;
                return;
            }

            // package the path
            List<string> tagPaths = new List<string>();
            tagPaths.Add(this.writeTag.TagInst.Path);

            busy.StartBlocking("Writing to Tag...");
            // The log entry and the write go out as one composite request, log first.
            CompositeCommand request = new CompositeCommand();

            request.AddCommand(new LogMessageCommand(LogType.SYSTEM, "Write to tag: " + this.writeTag.TagInst.ShortPath + ", value of: " + retVal.Data));
            WriteTagsCommand cmd = new WriteTagsCommand(tagPaths, data);
            request.AddCommand(cmd);

            AppContainer.commClient.SendCommandAsync(
                request,
                null,
                this.WriteCompleted,
                this.Dispatcher);

            valueBox.ValueAccepted -= this.WriteValueReceived;
        }

        private void WriteCompleted(CommandResponse resp, object context)
        {
            busy.StopBlocking();
            // Value is set to newValue only on success, so a failed write leaves the last read
            // value shown.
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                writeTag.Value = newValue;
            }
            else
            {
                CompositeCommandResponse compResp = resp as CompositeCommandResponse;
                if (compResp == null)
                {
                    AppContainer.ShowMessageBox(
                        "The tag write command has failed!",
                        "Write Error",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Warning);
                }
                else
                {
                    // Index 1 is the write command's reply, since the log command was added first.
                    YFResponse yfResp = compResp.Responses[1] as YFResponse;
                    if (yfResp != null)
                    {
                        AppContainer.ShowMessageBox(
                            "The tag write command has failed!\n" + yfResp.ErrDesc,
                            "Write Error",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Warning);
                    }
                    else
                    {
                        AppContainer.ShowMessageBox(
                            "The tag write command has failed!",
                            "Write Error",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Warning);
                    }
                }
            }
        }

        private void OnSetWriteable(object sender, System.Windows.RoutedEventArgs e)
        {
            this.CallSetWriteable(sender, e, true);
        }

        private void OnSetReadonly(object sender, System.Windows.RoutedEventArgs e)
        {
            this.CallSetWriteable(sender, e, false);
        }

        private void CallSetWriteable(object sender, System.Windows.RoutedEventArgs e, bool isWriteable)
        {
            // Kept for WriteableComplete, which picks its message and the WriteValue state from
            // it.
            this.writeableValue = isWriteable;
            if (this.tagGrid.SelectedItems.Count == 0)
            {
                AppContainer.ShowMessageBox("No tag is selected to modify.", "Information");
                return;
            }

            this.tagEntryList = new List<UITagSchema>();
            // Every selected row is taken as it is, members of structs or arrays included, not
            // mapped to its top-level entry.
            foreach (TreeListBoxInfo nodeInfo in this.tagGrid.SelectedItems)
            {
                if (nodeInfo.DataItem is UITagSchema)
                {
                    UITagSchema tag = nodeInfo.DataItem as UITagSchema;
                    this.tagEntryList.Add(tag);
                }
            }
            busy.StartBlocking("Saving tag changes...");
            // The global:: prefix is needed because SetWriteable also names a static field of this
            // class.
            global::SELLELIN.valreNo.ConfigTool.SetWriteable.SetTagsWriteable(this.tagEntryList, isWriteable, this.WriteableComplete, this.Host, this.Dispatcher);
        }

        private void WriteableComplete(bool success)
        {
            busy.StopBlocking();
            if (!success)
            {
                // The message names the flag that was requested, taken from writeableValue.
                if (this.writeableValue)
                {
                    AppContainer.ShowMessageBox("Set tag writeable failed!", "Error");
                }
                else
                {
                    AppContainer.ShowMessageBox("Set tag readonly failed!", "Error");
                }
            }
            else
            {
                // since the action was successful, check if the tag WriteValue command should be enabled.
                // since the button is frequently disabled we can only set it if it is being enabled.
                if (this.writeableValue && this.tagGrid.SelectedItems.Count == 1 &&
                    this.tagEntryList[0].Children.Count() == 0)
                {
                    WriteValue.IsEnabled = true;
                }
                else
                {
                    WriteValue.IsEnabled = false;
                }
            }
            this.tagEntryList = null;
        }

        private void tagGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Same rule as WriteCmd_CanExecute without the permission check: one selected
            // writeable tag with no children.
            if (tagGrid.SelectedItem != null && this.tagGrid.SelectedItems.Count == 1)
            {
                TreeListBoxInfo elemInfo = this.tagGrid.SelectedItem as TreeListBoxInfo;

                if (elemInfo != null)
                {
                    UITagSchema tag = elemInfo.DataItem as UITagSchema;
                    if (tag.Writeable && tag.Children.Count() == 0)
                    {
                        WriteValue.IsEnabled = true;
                    }
                    else
                    {
                        WriteValue.IsEnabled = false;
                    }
                }
            }
            else
            {
                WriteValue.IsEnabled = false;
            }
        }

        // Enable Delete Command only of some thing is Selected
        private void DeleteCmd_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // With nothing selected the event stays unhandled and CanExecute is not set here.
            if (this.tagGrid.SelectedItems.Count > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        // Only allow the Write command to be performed if one scalar tag is selected
        private void WriteCmd_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            bool isWriteable = AppContainer.CheckPermission(Permission.EDIT_DEVTREE);
            // Requires one selected row and the EDIT_DEVTREE permission; the non-short-circuit &
            // evaluates the permission check every time.
            if (((this.tagGrid.SelectedItem != null) && (this.tagGrid.SelectedItems.Count == 1)) & isWriteable)
            {
                TreeListBoxInfo itemInfo = this.tagGrid.SelectedItem as TreeListBoxInfo;
                if (itemInfo != null)
                {
                    UITagSchema tag = itemInfo.DataItem as UITagSchema;

                    // don't replace e.CanExecute with "+=" because it defaults to true.
                    if (tag.Writeable && tag.Children.Count() == 0)
                    {
                        e.CanExecute = true;
                    }
                    else
                    {
                        e.CanExecute = false;
                    }
                }
            }
            else
            {
                e.CanExecute = false;
            }
        }

        // Only allow the Read command if one or more tags are selected
        private void ReadCmd_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Only handle this, if we have tags selected
            if (this.tagGrid.SelectedItems.Count > 1)
            {
                // More than one row always enables reading, even if some are structs or arrays;
                // GetValues_Click then skips those with a warning.
                e.Handled = true;
                e.CanExecute = true;
            }
            else if (this.tagGrid.SelectedItems.Count == 1)
            {
                TreeListBoxInfo itemInfo = this.tagGrid.SelectedItem as TreeListBoxInfo;

                // Arrays and structs can't be read directly.
                if (itemInfo != null && (itemInfo.DataItem as UITagSchema).Children.Count() == 0)
                {
                    e.Handled = true;
                    e.CanExecute = true;
                }
            }
        }

        private void WriteableCmd_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = this.WriteableReadOnly_CanExecute(true);
        }

        private void ReadOnlyCmd_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = this.WriteableReadOnly_CanExecute(false);
        }

        private bool WriteableReadOnly_CanExecute(bool isWriteable)
        {
            // only handle this, if we have tags selected
            if (this.tagGrid.SelectedItems.Count > 1)
            {
                return true;
            }
            else if (this.tagGrid.SelectedItems.Count == 1)
            {
                TreeListBoxInfo itemInfo = this.tagGrid.SelectedItem as TreeListBoxInfo;
                if (itemInfo != null && (itemInfo.DataItem as UITagSchema).Writeable != isWriteable)
                {
                    return true;
                }
            }

            return false;
        }

        private void OpenTagListButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Asks the layout to open the automation schema, passing the button that was clicked.
            AppContainer.layout.OpenAutomationSchema(OpenTagListButton);
        }
    }
}
