using System;
using System.Collections.Generic;

using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

using log4net;


namespace SELLELIN.valreNo.EditModel.Visitors
{
    /// <summary>
    /// Systematically update all message paths, triggers, endpoints and maps with references to a
    /// tag path. If the method has changed. this requires trigger condition mapping to be removed (see fix for BR438249)
    /// </summary>
    public class TagUpdateVisitor : Visitor
    {
        /// <summary>
        /// Builds edit commands for a tag rename or type change without changing the live config;
        /// the caller runs compositeCmd.
        /// </summary>
        protected UIConfig config;

        public CompositeEditCommand compositeCmd;

        private string oldTagPath;
        private string newTagPath;
        private TagInst NewTagInst;
        private TagInst OldTagInst;
        /// <summary>
        /// The map and message path visits iterate over this list, so it must not be null, even
        /// when it is empty.
        /// </summary>
        private List<TagInst> TypeModifiedChildTags;
        private bool isArray;
        private bool isStruct;

        private bool bRename = false;

        /// <summary>
        /// We keep a memory of all the modified items so that multiple visits to the same item
        /// does not result is multiple copies of the same path being added to the command list
        /// </summary>
        private Dictionary<string, Trigger> modifiedTriggers = new Dictionary<string, Trigger>();
        private Dictionary<string, MessagePath> modifiedPaths = new Dictionary<string, MessagePath>();

        /// <summary>
        /// create edit commands for updating all server configuration usages of a renamed tag
        /// can update message paths, triggers, and endpoints
        /// </summary>
        /// <param name="config"></param>
        /// <param name="oldTagInst"></param>
        /// <param name="newTagInst"></param>
        /// <param name="typeModifiedChildTags"></param>
        public TagUpdateVisitor(UIConfig config, TagInst oldTagInst, TagInst newTagInst, List<TagInst> typeModifiedChildTags)
        {
            this.compositeCmd = new CompositeEditCommand(config.ConfigVersion);
            this.config = config;
            this.OldTagInst = oldTagInst;
            this.NewTagInst = newTagInst;
            this.TypeModifiedChildTags = typeModifiedChildTags;
            this.oldTagPath = this.OldTagInst.ShortPath;

            this.newTagPath = this.NewTagInst.ShortPath;
            // An array type takes precedence, so an array of structures counts only as an array
            // when paths are rewritten.
            if (oldTagInst.Type.ArrayDims != null)
            {
                this.isArray = true;
            }
            else if (oldTagInst.Type.BaseType == Config.BaseType.STRUCT)
            {
                this.isStruct = true;
            }

            // Paths are compared with case. When only the type changed, nothing is renamed and
            // only the update passes run.
            if (!(this.oldTagPath == this.newTagPath))
            {
                bRename = true;
            }

           

            // The control status is handled here rather than in a visit method because it is not a
            // visited object; its command is queued first.
            if (bRename && config.ControlStatus != null)
            {
                // add an edit command for updating the control tag path (tag lookup)
                var newStatus = config.ControlStatus.Clone() as ControlStatus;
                bool bChanged = false;

                string newControlPath;
                // ChangePathTagName returns false when the path does not refer to the old tag, so
                // unrelated paths are left alone.
                if (newStatus.ControlTagPath != null && Util.ChangePathTagName(oldTagPath, newTagPath, isArray, isStruct, newStatus.ControlTagPath, out newControlPath))
                {
                    newStatus.ControlTagPath = newControlPath;
                    bChanged = true;
                }
                string newStatusPath;
                if (newStatus.StatusTagPath != null && Util.ChangePathTagName(oldTagPath, newTagPath, isArray, isStruct, newStatus.StatusTagPath, out newStatusPath))
                {
                    newStatus.StatusTagPath = newStatusPath;
                    bChanged = true;
                }

                // add edit command for control status
                if (bChanged)
                {
                    EditControlStatusCommand editCmd = new EditControlStatusCommand(this.config, newStatus);
                    this.compositeCmd.AddCommand(editCmd);
                }
            }
        }

        /// <summary>
        /// Only for child type changes. bRename stays false and NewTagInst stays null, so only
        /// TypeModifiedChildTags is applied.
        /// </summary>
        public TagUpdateVisitor(UIConfig config, List<TagInst> typeModifiedChildTags)
        {
            this.compositeCmd = new CompositeEditCommand(config.ConfigVersion);
            this.config = config;
            this.TypeModifiedChildTags = typeModifiedChildTags;
        }

        public override void visit(Trigger trig)
        {
           
            // first change the names of tags appearing in triggers, if they are used in the trigger condition
            if (bRename)
            {
                // One clone takes both the condition change and the name change; the dictionary
                // holds a reference to it, so the second change also shows in the stored entry.
                Trigger cloneTrigger = trig.Clone() as Trigger;
                if (cloneTrigger.ChangeTagNameInCondition(oldTagPath, newTagPath, isArray, isStruct))
                {
                    if (this.modifiedTriggers.ContainsKey(cloneTrigger.Path) == false)
                    {
                        this.modifiedTriggers.Add(cloneTrigger.Path, cloneTrigger);
                    }
                }
                // This method is called for Map, trigger, endpoint, message path
                // These will not all change the name. If it does not change skip the next statement
                if (cloneTrigger.ChangeTagName(oldTagPath, newTagPath, isArray, isStruct))
                {
                    if (this.modifiedTriggers.ContainsKey(cloneTrigger.Path) == false)
                    {
                        this.modifiedTriggers.Add(cloneTrigger.Path, cloneTrigger);
                    }
                }
            }
        }

        

        /// <summary>
        /// The endpoint command is queued at once, because endpoints are not collected for later
        /// processing.
        /// </summary>
        public override void visit(Endpoint endpt)
        {
            if (bRename)
            {
                Endpoint cloneEndpoint = endpt.Clone() as Endpoint;
                if (cloneEndpoint.ChangeTagName(oldTagPath, newTagPath, isArray, isStruct))
                {
                    EditEndpointCommand cmd = new EditEndpointCommand(this.config, endpt.Adapter.Path, endpt, cloneEndpoint);
                    this.compositeCmd.AddCommand(cmd);
                }
            }
        }


        public override void visit(Map map)
        {
            bool bModified = false;
            // The clone is made even when nothing changes; a command is only queued when bModified
            // is set.
            Map cloneMap = map.Clone() as Map;

            // we are only interested in the Automation schema in this map if there is one
            if (map.LogicalSrcSchemaPath == "\\Automation")
            {
                if ( bRename &&  cloneMap.RenameSrcSchemaMapEntries(this.oldTagPath, this.newTagPath,this.isArray, this.isStruct))
                {
                    // new map created because it has changed
                    bModified = true;
                }

                if (this.NewTagInst != null && cloneMap.UpdateSrcSchemaMapEntries(this.NewTagInst))
                {
                    // new map created because it has changed
                    bModified = true;
                }

                foreach (TagInst childTag in this.TypeModifiedChildTags)
                {
                    if (cloneMap.UpdateSrcSchemaMapEntries(childTag))
                    {
                        bModified = true;
                    }
                }
            }
            if (map.LogicalDestSchemaPath == "\\Automation")
            {
                if (bRename && cloneMap.RenameDestSchemaMapEntries(this.oldTagPath, this.newTagPath, this.isArray, this.isStruct))
                {
                    // new map created because it has changed
                    bModified = true;
                }
                if (this.NewTagInst != null && cloneMap.UpdateDestSchemaMapEntries(this.NewTagInst))
                {
                    // new map created because it has changed
                    bModified = true;
                }

                foreach (TagInst childTag in this.TypeModifiedChildTags)
                {
                    if (cloneMap.UpdateDestSchemaMapEntries(childTag))
                    {
                        bModified = true;
                    }
                }

            }

            if (bModified)
            {
                EditMapCommand editMapCmd = new EditMapCommand(this.config.ConfigVersion, cloneMap.Project.Name, map, cloneMap);
                this.compositeCmd.AddCommand(editMapCmd);

                try
                {
                    // Adds derived message path changes to the shared modifiedPaths, which
                    // visit(MessagePath) may then extend further.
                    this.config.GenerateDependentMessagePathSchemas(cloneMap.Project.Name, cloneMap.Path, cloneMap,
                     modifiedPaths, false);
                }
                catch (Exception)
                {
                    // need to catch all errors that might accumulate
                    // do nothing -- this will be accounted for later in UpdateProjectSchemasVisitor
                }
            }
            
        }

        public override void visit(MessagePath path)
        {
            if (path.Type == MessagePathType.SQLSelect || path.Type == MessagePathType.SQLUpdate)
            {
                if (path.WhereMap != null && (path.WhereMap.SrcSchemaPath == "\\Automation"))
                {
                   

                    // we might already have a modified message path with possibly multiple 
                    // references to changed tag in it -- if so, work with that
                    // this is OK because each path has a unique destination schema path
                    MessagePath msgPath;
                    bool addToList = false;
                    // When map processing has already cloned this path, work on that clone so both
                    // changes end up in one command. addToList then stops a second Add, which
                    // would throw on the duplicate key.
                    if (this.modifiedPaths.ContainsKey(path.Path) == true)
                    {
                        addToList = true;
                        msgPath = this.modifiedPaths[path.Path];
                    }
                    else
                    {
                        // A fresh copy, so the live path is not changed.
                        msgPath = new MessagePath(path.Project);
                        msgPath.CopySettings(path);
                    }

                    bool bModified = false;

                    if (bRename)
                    {
                        if (msgPath.WhereMap.RenameSrcSchemaMapEntries(this.oldTagPath, this.newTagPath, this.isArray, this.isStruct))
                        {
                            // new map created because it has changed
                            bModified = true;
                        }
                    }

                    if (this.NewTagInst != null && msgPath.WhereMap.UpdateSrcSchemaMapEntries(this.NewTagInst))
                    {
                        // new map created because it has changed
                        bModified = true;
                    }

                    foreach (TagInst childTag in this.TypeModifiedChildTags)
                    {
                        if (msgPath.WhereMap.UpdateSrcSchemaMapEntries(childTag))
                        {
                            bModified = true;
                        }
                    }

                    // anything changed in where map?
                    if (!addToList && bModified)
                    {
                        // add message path to list of cloned paths to edit cmd when checking is done
                        this.modifiedPaths.Add(msgPath.Path, msgPath);
                    }
                }
            }
        }


        /// <summary>
        /// Order matters: path commands come first, then trigger schemas are derived from the final
        /// paths, then the trigger commands.
        /// </summary>
        public override void postVisit(Config config)
        {
           
            // now we add all of the message path modifications :-- these need to be done after the fact
            // because they may depend on map schema type changes, for an in-place schema update
            foreach (KeyValuePair<string, MessagePath> kp in modifiedPaths)
            {
                MessagePath newPath = kp.Value;
                MessagePath path = this.config.ResolveMessagePath(newPath.Path);
                EditMessagePathCommand editPathCmd = new EditMessagePathCommand(this.config, newPath.Project.Name, path, newPath);
                compositeCmd.AddCommand(editPathCmd);
            }

            // It should be OK if no triggers are modified, as mapping of tag names in when conditions
            // for tag name change is optional        
            this.config.GenerateDependentTriggerSchemas(modifiedPaths, modifiedTriggers);     
            foreach (KeyValuePair<string, Trigger> kp in modifiedTriggers)
            {
                Trigger newTrigger = kp.Value;
                Trigger trigger = config.ResolveTrigger(newTrigger.Path);
                EditTriggerCommand editTrigCmd = new EditTriggerCommand(this.config.ConfigVersion, newTrigger.Adapter.Path, trigger,newTrigger);
                compositeCmd.AddCommand(editTrigCmd);
            }
        }
    }
}
