/*
 * Sets or clears the writeable flag on a selection of tags in one composite edit. SetTagsWriteable
 * stores the request in static fields and expands the selection with every descendant tag. It
 * refuses when clearing a tag used as an output or setting a read-only tag. Otherwise it builds an
 * edit for each configured tag, or create commands for missing struct definitions and tag
 * instances. WriteableEditComplete updates the tag schemas and reports to the callback. The state
 * is static, so a second call before completion replaces it.
 */
namespace SELLELIN.valreNo.ConfigTool
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Threading;
    using EditModel;
    using EditModel.UISchemas;
    using EditModel.Comm;
    using EditModel.EditCommands;
    using Controls.ViewPaneLibrary;
    using Content;
    using EditModel.Services;
    using EditModel.Exceptions;

    public static class SetWriteable 
    {
        /// <summary>
        /// Receives false when the command fails, and true when it succeeds or when an output or
        /// read-only check stopped the operation after showing its message.
        /// </summary>
        public delegate void WriteableCallback(bool success);

        /// <summary>
        /// Holds the caller's own list, not a copy, so descendants appended during expansion also
        /// appear in the list that was passed in; it is set to null when the edit completes.
        /// </summary>
        private static List<UITagSchema> _tagEntryList = new List<UITagSchema>();

        private static Boolean              _writeableValue;
        private static ViewPane             _userHost;
        private static WriteableCallback    _writeCallback;

        public static void SetTagsWriteable(List<UITagSchema> tagList, Boolean bWriteable, WriteableCallback callback, ViewPane userHost, Dispatcher userDispatcher)
        {
            _tagEntryList   = tagList;
            _writeableValue = bWriteable;
            _userHost       = userHost;
            _writeCallback  = callback;

            // A null or empty list does nothing, and the callback is not called.
            if( _tagEntryList != null && _tagEntryList.Count > 0) // shouldn't be.
            {
                // Expansion comes first, so the output and read-only checks and the commands below
                // also cover every descendant of a selected tag that has children.
                AddAllChildren();

                // Clearing the flag is refused when any tag is used as an output; that check also
                // opens a pane listing the objects that reference the tag.
                if (!bWriteable && CheckForTagUsedAsOutput())
                {
                    if(_writeCallback != null)
                    {
                        _writeCallback(true);
                    }
                    return;
                }
                
                // report any read only tags.
                if ( bWriteable && CheckForReadOnlyTag() )
                {
                    if (_writeCallback != null)
                    {
                        _writeCallback(true);
                    }
                    return;
                }

                // Names of struct definitions already queued in this composite, so a definition
                // needed by several selected tags is created only once.
                Dictionary<string,StructDef> structDefsDict = new Dictionary<string, StructDef>();
                CompositeEditCommand compEdit = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                foreach (UITagSchema uts in _tagEntryList)
                {
                    // A tag already in the configuration gets a single edit command that carries a
                    // clone with the new flag.
                    TagInst tagInst = uts.GetConfiguredTagInst(AppContainer.Config);

                    if (tagInst != null)
                    {
                        // Tag instance is in configuration.
                        // Send EditTagInst command(s)
                        MbrTag mbrTag = (uts as UISchema).Data as MbrTag;
                        TagInst newTagInst = tagInst.Clone() as TagInst;
                        newTagInst.Writeable = bWriteable;
                        EditCommand cmdEditWriteable =
                            new EditTagInstCommand(AppContainer.Config, mbrTag.TagInst.Parent.Path, tagInst, newTagInst, false);
                        compEdit.AddCommand(cmdEditWriteable);
                    }
                    else
                    {
                        // GET MbrTag for clone
                        MbrTag mbrTag = (uts as UISchema).Data as MbrTag;
                        // The clone supplies the name and parent path that identify the selected
                        // tag among the instances created below.
                        TagInst clonedTag = mbrTag.TagInst.Clone() as TagInst;
                        clonedTag.Writeable = bWriteable;

                        // Tag instance is not configured.
                        // Create tag instance and all parents.
                        Dictionary<string, TagInst> tagInstDict = new Dictionary<string,TagInst>();
                        Dictionary<string, StructDef> newStructDefsDict = new Dictionary<string, StructDef>();

                        try
                        {
                            bool tagCreated = false;
                            // Fills the two dictionaries with the tag instances and struct
                            // definitions needed to create the tag at this path along with its
                            // parents.
                            AppContainer.Config.CreateDeviceTagInst(newStructDefsDict, tagInstDict, mbrTag.TagPath, false, false, out tagCreated); 
                        }
                        catch (System.Exception ex)
                        {
                            // A failure here ends the operation before any command has run.
                            AppContainer.ShowMessageBox("Error accessing tag data.\n" + ex.Message, "Information");
                            return;
                        }

                        // Add new commands for creating structDefs and tags
                        foreach (KeyValuePair<string, StructDef> kvp in newStructDefsDict)
                        {
                            string structDefName = kvp.Value.Name;
                            // If a struct definition about to be created already exists in the
                            // configuration, the configuration and the PLC program disagree, so
                            // the operation stops with nothing executed.
                            StructDef strDefInConfig = kvp.Value.Parent.StructDefs.Contains(structDefName) ? kvp.Value.Parent.StructDefs[structDefName] : null;

                            // There is already a struct definition with this name.
                            if (strDefInConfig != null)
                            {
                                AppContainer.ShowMessageBox("The tag configuration does not match the PLC program.", "Error");
                                return;
                            }

                            if (!structDefsDict.ContainsKey(structDefName))
                            {
                                structDefsDict.Add(structDefName, null);
                                CreateStructDefCommand cmdStruct =
                                    new CreateStructDefCommand(AppContainer.Config.ConfigVersion, kvp.Value.Parent.Name, kvp.Value);
                                compEdit.AddCommand(cmdStruct);
                            }
                        }

                        // Add create tag commands
                        foreach (KeyValuePair<string, TagInst> kvp in tagInstDict)
                        {
                            // The same rule applies to tag instances: one that already exists
                            // under its parent stops the operation.
                            TagInst tagInstInConfig = kvp.Value.Parent.TagInsts.Contains(kvp.Value.Name) ? kvp.Value.Parent.TagInsts[kvp.Value.Name] : null;

                            // There is already a tag instance with this name.
                            if (tagInstInConfig != null)
                            {
                                AppContainer.ShowMessageBox("The tag configuration does not match the PLC program.", "Error");
                                return;
                            }
                            // Created parent tags are set writeable; the selected tag takes the requested value.
                            kvp.Value.Writeable = (kvp.Value.Name == clonedTag.Name && kvp.Value.Parent.Path == clonedTag.Parent.Path) ? clonedTag.Writeable : true;
                            CreateTagInstCommand cmdTagInst = new CreateTagInstCommand(AppContainer.Config.ConfigVersion, kvp.Value.Parent.Name, kvp.Value);
                            compEdit.AddCommand(cmdTagInst);
                        }
                    }
                }

                // The whole selection runs as one composite command; userDispatcher is passed
                // along, and WriteableEditComplete receives the response.
                AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(compEdit, WriteableEditComplete, userDispatcher, null);
            }
        }

        private static void WriteableEditComplete(CommandResponse resp, Command cmd, object contextObj)
        {
            // Only a successful response updates the tag schemas and their MbrTag data; the list
            // is cleared in either case before the callback runs.
            Boolean bSuccessful = resp.Status == CommandResponse.CommandStatus.Success;
            if (bSuccessful)
            {
                foreach (UITagSchema uts in _tagEntryList)
                {
                    uts.Writeable = _writeableValue;
                    ((uts as UISchema).Data as MbrTag).Writeable = _writeableValue;
                }
            }

            _tagEntryList = null;

            if (_writeCallback != null)
            {
                _writeCallback(bSuccessful);
            }
        }

        /// <summary>
        /// Parents are collected into a separate list first because AddChildren appends to
        /// _tagEntryList, which a foreach over that same list would not allow.
        /// </summary>
        private static void AddAllChildren()
        {
            List<UITagSchema> parents = new List<UITagSchema>();

            // get all top level parents in the selection list.
            foreach( UITagSchema uts in _tagEntryList)
            {
                if (uts.GetChildCount() > 0)
                {
                    parents.Add(uts);
                }
            }

            if (parents.Count > 0)
            {
                foreach (UITagSchema uts in parents)
                {
                    // this will create all the children .
                    uts.RealizeAllChildren();

                    AddChildren(uts);
                }
            }

        }

        /// <summary>
        /// Depth-first walk that appends each descendant tag not yet in the list; a child already
        /// present, for example one selected together with its parent, is skipped along with its
        /// subtree.
        /// </summary>
        private static void AddChildren(UITagSchema tagEntry)
        {
            foreach(UISchema uis in tagEntry.Children)
            {
                // re-add children
                UITagSchema childNode = uis as UITagSchema;

                if (childNode != null)
                {
                    if (!_tagEntryList.Contains(childNode))
                    {
                        _tagEntryList.Add(childNode);

                        // if not add all children of that node
                        if (childNode.GetChildCount() > 0)
                        {
                            AddChildren(childNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches the tags in list order and stops at the first one reported as used as an
        /// output; refObjs, filled by the searches, supplies the objects listed afterwards.
        /// </summary>
        private static Boolean CheckForTagUsedAsOutput()
        {
            UITagSchema noOutputTag = null;
            List<ConfigObject> refObjs = new List<ConfigObject>();

            foreach (UITagSchema childNode in _tagEntryList)
            {
                // know which tag is a problem.
                if (AppContainer.Config.SearchForTagUsedAsOutput(childNode.TagInst, refObjs))
                {
                    noOutputTag = childNode;
                    break;
                }
            }

            // we found a problem tag.
            if (noOutputTag != null)
            {
                AppContainer.ShowMessageBox("The tag '" + (noOutputTag as UISchema).Data.Name +
                    "' is used as an output.\nYou cannot set a tag to read only that is used as an output.\nPlease remove all references to the tag as an output.", "Error");

                List<NeedsEditInfo> needsEditList = new List<NeedsEditInfo>();

                // Each referencing object becomes one entry whose message names its kind: map,
                // endpoint, or neither.
                foreach (ConfigObject co in refObjs)
                {
                    string msg = "Tag '" + (noOutputTag as UISchema).Data.Name + "' is used as an output";
                    
                    // get the type of map or endpoint
                    if (co is Map)
                    {
                        msg += " in this map.";
                    }
                    else if ( co is SELLELIN.valreNo.EditModel.Adapters.Endpoint)
                    {
                        msg += " in this endpoint.";
                    }
                    else
                    {
                        msg += ".";
                    }

                    NeedsEditInfo editInfo = new NeedsEditInfo(co, msg );
                    needsEditList.Add(editInfo);
                }

                string editPaneTitle = "Objects using tag '" + (noOutputTag as UISchema).Data.Name + "' as an output";

                // open pane to link to appropriate object
                ViewPane editPane = AppContainer.layout.OpenNeedsEditPane(editPaneTitle, _userHost.XOffset + _userHost.MinWidth, 
                                                                            _userHost.YOffset + _userHost.MinHeight, 
                                                                            _userHost.HorizontalAlignment, 
                                                                            _userHost.VerticalAlignment);

              
                // The list is filled only when the opened pane holds NeedsEditContent.
                if ((editPane.Content as NeedsEditContent) != null)
                {
                    (editPane.Content as NeedsEditContent).FillNeedsEditList(needsEditList);
                }
                
                // True makes SetTagsWriteable stop before it builds any command.
                return true;
            }
            return false;
        }

        private static Boolean CheckForReadOnlyTag()
        {
            foreach (UITagSchema childNode in _tagEntryList)
            {
                // The first read-only tag found is reported and ends the check; the remaining tags
                // are not examined.
                if (childNode.IsReadOnly())
                {
                    AppContainer.ShowMessageBox("The tag '" + (childNode as UISchema).Data.Name +
                           "' is read only.\nYou cannot make a read only tag writable.", "Error");
                    return true;
                }
            }

            return false;
        }
    }
}
