using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using Ionic.Zip;
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Security.Cryptography;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.EditModel.Visitors
{
    /// <summary>
    /// AutomationSchemaReconfigureVisitor
    /// This visitor is used when reconfigurating a project when the control schema tags/structs have been modified.
    /// The visitor makes updates to triggers and maps accordingly.  Maps with changed source schema tags
    /// will require an update to the map entries source schema tags.  Maps whose ASCII/EBCDIC dest message
    /// is dependent on the src schema may need updating.  As such, any modified maps are passed back in a command
    /// list to the UI so that these modifications are made. If maps are modified, then this visitor modifies
    /// them according.
    /// </summary>
    /// <remarks>
    /// This visitor is to be used in conjunction with the TagInstUpdateVisitor and StructDefUpdateVisitor visitors.
    /// The latter passes back a list of changed tags and structs that are being updated as a result of a schema change.
    /// As these changes are to be specific only to the Logix source schema definitions, only tags/structs associated
    /// with Logix schemas are passed to the AutomationSchemaReconfigureVisitor.
    /// <br></br>
    /// The updated tags/structs refer to the newly build source schema tags/structs rather than the previous
    /// source schema tags/structs.
    /// </remarks>
    public class AutomationSchemaReconfigureVisitor : BiDirectionalSchemaReconfigureVisitor
    {
        /// <summary>
        /// Changed Logix tags supplied by the caller; they point to the newly built source schema
        /// tags.
        /// </summary>
        private Dictionary<string, TagInst> ChangedTags;

        //
        // Cache new tags and structs that are created so that when a map builds on its own, any dependent
        // map with the same reconfigure visitor instance will be able to build off of any newly created
        // tags rather than try to rebuild the same tag - which ends up causing an exception as duplicates
        // aren't allowed.
        //
        private Dictionary<string, TagInst> NewTags;
        private Dictionary<string, StructDef> NewStructs;

        private UIConfig.UpdateProgressBarData updateProgressBarData;

        public AutomationSchemaReconfigureVisitor(UIConfig config, UISchema schema, Dictionary<string, TagInst> ChangedTags, UIConfig.UpdateProgressBarData updateProgressBarData)
            : base(config, schema)
        {
            this.updateProgressBarData = updateProgressBarData;

                //
                // Generate all high-level tags and substructures defined in the project control schema
                // that may be used with maps/triggers.  Any changed tags should be created now so that 
                // when later generating maps, the updated tags can be used as oppose to regenerating
                // them at that time.
                //
            NewTags = new Dictionary<string, TagInst>();
            NewStructs = new Dictionary<string, StructDef>();

            this.ChangedTags = ChangedTags;

            //
            // Generate the control status tags, if the configuration still has a control status.
            //
            if (config.ControlStatus != null)
            {
                // Failures while generating control status tags are swallowed so that the rest of
                // the reconfiguration can go on.
                try
                {
                    config.ControlStatus.GenerateTagInsts(this.config, NewTags, NewStructs, true);
                }
                catch
                {
                }
            }
        }

        public override void visit(Trigger trig)
        {
            if (updateProgressBarData != null)
            {
                // Progress is posted asynchronously at background priority, so the UI thread is
                // not blocked and the visit does not wait for it.
                updateProgressBarData.dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, updateProgressBarData.updateProgressBarDelgate);
            }

            //
            // Only worry about PLC triggers as they use Logix tags
            //
            PLCTrigger plcTrigger = trig as PLCTrigger;
            if (plcTrigger != null)
            {
                //
                // Ignoring changing the existing tags, but instead are generating new updated tags which
                // are cached.  These updated tags will be used when generating dependents (if any) so that
                // the updated tags will be used as oppose to the dependent referencing the dependee's
                // now obsolete tags.  The config will delete the old tags when rebuildign the source schema.
                //
                // The assumption here is that the set of triggers in the config have not changed.
                // Thus, the trigger index of this visitor's reconfiguration should align with its current trigger index
                // as the config is being built.
                //
                try
                {
                    // Exceptions are swallowed here; a trigger whose tags cannot be rebuilt simply
                    // adds nothing to the cache.
                    plcTrigger.GenerateTagInsts(config, NewTags, NewStructs, true);
                }
                catch
                {
                }
            }
        }

        public override void visit(Endpoint endpt)
        {
            if (updateProgressBarData != null)
            {
                updateProgressBarData.dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, updateProgressBarData.updateProgressBarDelgate);
            }

            try
            {
                endpt.GenerateTagInsts(config, NewTags, NewStructs, true);
            }
            catch
            {
            }
        }

        public override void visit(Map map)
        {
            if (updateProgressBarData != null)
            {
                updateProgressBarData.dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, updateProgressBarData.updateProgressBarDelgate);
            }

            // logixSucc marks a map connected to the reconfigured schema on either side; dirty
            // marks that an edit command is needed.
            bool logixSucc=false, dirty=false;
            // All changes go to a clone; the original map is left untouched and swapped for the
            // clone through an EditMapCommand.
            Map newOne = map.Clone() as Map;

            //
            // Determine if the source schema is directly connected to this map source schema
            //
            if (map.LogicalSrcSchemaPath == schema.Path)
            {
                logixSucc = true;

                //
                // Only Logix schemas need to be modified - So ignore any ControlSchema or other non-Logix schemas.
                // Check each changed tag... it may be connected to a modified Schema... The changed tag has an exact path
                // of the Schema, so nothing to worry about here (i.e., not doing a schema compare as done with the StructDefUpdateVisitor)
                //
                foreach (KeyValuePair<string, TagInst> pair in ChangedTags)
                {
                    if (newOne.UpdateLogixSrcSchemaMapEntries(pair.Value))
                    {
                        dirty = true;
                    }
                }
            }

            // Now check if the destionation schema is directly connected to this map's logical destination schema          
            //
            if (map.LogicalDestSchemaPath == schema.Path)
            {
                logixSucc = true;
                foreach (KeyValuePair<string, TagInst> pair in ChangedTags)
                {
                    if (newOne.UpdateDestSchemaMapEntries(pair.Value))
                    {
                        dirty = true;
                    }
                }
            }

            //
            // Recreate tags from map and determine if any udpated src/dest paths should be updated
            // as well.  This effectively recreates 'dependentTags'.  Dependents should already
            // be deleted from the Config.  Add these tags accordingly to the list of updated tags.
            //
            if (logixSucc)
            {
                try
                {
                    Dictionary<string, TagInst> dependentTags = new Dictionary<string, TagInst>();
                    // Dependent tags are recreated against NewStructs, so structs cached earlier
                    // are reused rather than rebuilt.
                    if (newOne.CreateTagInsts(config, NewStructs, dependentTags, true, true))
                    {
                        dirty = true;

                        //
                        // If this is a source mapping tag, then any references to the tag inst should be updated
                        // on the map's source schema.  If this is a destination mapping tag, then any references
                        // to the tag inst should be updated on the map's destination message.
                        //
                        if (map.LogicalSrcSchemaPath == schema.Path)
                        {
                            foreach (KeyValuePair<string, TagInst> pair in dependentTags)
                            {
                                newOne.UpdateLogixSrcSchemaMapEntries(pair.Value);
                            }
                        }
                        if (map.LogicalDestSchemaPath == schema.Path)
                        {
                            foreach (KeyValuePair<string, TagInst> pair in dependentTags)
                            {
                                newOne.UpdateDestSchemaMapEntries(pair.Value);
                            }
                        }

                        //
                        // Add the dependent tags to the config so that dependents can use these tags as well
                        // without creating the same tags again at a later point (which would throw an exception
                        // for not allowing duplicate tags to be created.
                        //
                        foreach (KeyValuePair<string, TagInst> pair in dependentTags)
                        {
                            // The first tag cached under a name is kept; later duplicates are
                            // ignored to avoid adding the same key twice.
                            if (!this.NewTags.ContainsKey(pair.Key))
                            {
                                this.NewTags.Add(pair.Key, pair.Value);
                            }
                        }
                    }
                }
                catch
                {
                    //
                    // Likely the tag inst doesn't exist anymore... this may be problematic,
                    // but there is nothing we can do about it other than what we're doing.
                    //
                }
            }
            
            //
            // Now create the map command.
            //
            if (dirty)
            {

                // The command records the original map and the clone, so the change is applied
                // through the command list.
                EditMapCommand editMapCmd = new EditMapCommand(this.config.ConfigVersion, newOne.Project.Name, map, newOne);
                compositeCmd.AddCommand(editMapCmd);

                //
                // If the map has any message path based dependencies, these dependent
                // messge paths will be updated here.  If this is a dependent message path
                // then this will not do anything.
                //
                try
                {
                    //
                    // Pass a copy of the map instance so that additional modified message
                    // paths can be tracked.
                    //
                    config.GenerateDependentMessagePathSchemas(newOne.Project.Name, newOne.Path, newOne, modifiedPaths, false);

                }
                catch (Exception)
                {
                    //
                    // Can't do anything right now when this exception is thrown - likely a name validation exception or some other
                    // source schme validation exception.  The updateModelMessagePath will likely throw an exception which would stop
                    // the entire reconfigure process.  Better to slide through it and keep going.  Eventually, the old tags
                    // for the dependent message path map will fail to validate, and the tag build process will ignore generating
                    // the named tag pair... and subsequently the configuration will still be loaded, but in an unbuildable state.
                    // 
                    // The user should be able to clean up the dependent message path so that on a new load, it will build and pass
                    // successfully.
                    //
                }
            }
        }

        public override void visit(MessagePath path)
        {
            if (updateProgressBarData != null)
            {
                updateProgressBarData.dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, updateProgressBarData.updateProgressBarDelgate);
            }

            if (path.Type == MessagePathType.SQLSelect || path.Type == MessagePathType.SQLUpdate)
            {
                if (path.WhereMap != null)
                {
                    // IndexOf == 0 is a prefix match, so it also matches any source path that
                    // starts with the schema path.
                    if (path.WhereMap.SrcSchemaPath.IndexOf(schema.Path) == 0)
                    {
                        bool isPathModified = false;
                        bool dirty = false;
                        MessagePath newOne;

                        //
                        // The SQL path may have been modified from a previous pass, such as a where map which was connected with a username in an earlier pass
                        // is now connected with a password.  In any case, the visitor should be keeping track of any connected paths and the modifications
                        // and using common shared message path objects.
                        // If any modified Where Map paths exist, use an existing instace of the modified path which will then be updated and modified
                        // by this pass.  Otherwise, modify the current path's copied instance.
                            //
                        if (modifiedPaths.ContainsKey(path.Path))
                        {
                            isPathModified = true;
                            newOne = modifiedPaths[path.Path];
                        }
                        else
                        {
                            newOne = new MessagePath(path.Project);
                            newOne.CopySettings(path);
                        }

                        //
                        // We only need to determine if the changed pair of tags and structs are being used as src mappings
                        // on the where map of this message path.  We don't care about the dest map as it only
                        // maps between the SQL client and the message across trigger and endpoint adapters.
                        // As such, there is no need to look at the ASCII/EBCDIC message or any other
                        // part of this message path, just the source schema of the map.
                        //

                        foreach (KeyValuePair<string, TagInst> pair in ChangedTags)
                        {
                            if (newOne.WhereMap.UpdateSrcSchemaMapEntries(pair.Value))
                            {
                                dirty = true;
                            }
                        }

                        try
                        {
                            Dictionary<string, TagInst> dependentTags = new Dictionary<string, TagInst>();
                            if (newOne.WhereMap.CreateTagInsts(config, NewStructs, dependentTags, true, true))
                            {
                                dirty = true;

                                //
                                // If this is a source mapping tag, then any references to the tag inst should be updated
                                // on the map's source schema.  If this is a destination mapping tag, then any references
                                // to the tag inst should be updated on the map's destination message.
                                //
                                foreach (KeyValuePair<string, TagInst> pair in dependentTags)
                                {
                                    newOne.WhereMap.UpdateSrcSchemaMapEntries(pair.Value);
                                }
                            }
                            //
                            // Add the dependent tags to the config so that dependents can use these tags as well
                            // without creating the same tags again at a later point (which would throw an exception
                            // for not allowing duplicate tags to be created.
                            //
                            foreach (KeyValuePair<string, TagInst> pair in dependentTags)
                            {
                                if (!this.NewTags.ContainsKey(pair.Key))
                                {
                                    this.NewTags.Add(pair.Key, pair.Value);
                                }
                            }
                        }
                        catch
                        {
                            //
                            // Likely the tag inst doesn't exist anymore... this may be problematic,
                            // but there is nothing we can do about it other than what we're doing.
                            //
                        }

                        // A path is registered only once, and only if something changed; a path
                        // taken from modifiedPaths is already stored there.
                        if (!isPathModified && dirty)
                        {
                            modifiedPaths.Add(newOne.Path, newOne);
                        }                    
                    }
                }
            }
        }

        public override void postVisit(Config config)
        {
            //
            // Generate commands for new structs and tag insts being created
            //
            foreach (KeyValuePair<string, StructDef> pair in this.NewStructs)
            {
                // Existing items are deleted before they are created again, since creating a
                // duplicate would fail; the order delete-then-create must stay.
                if (pair.Value.Parent.StructDefs.Contains(pair.Value.Name))
                {
                    DeleteStructDefCommand delCmd = new DeleteStructDefCommand((Config) this.config, pair.Value.Parent.Name, pair.Value.Name);
                    this.compositeCmd.AddCommand(delCmd);
                }

                CreateStructDefCommand createCmd = new CreateStructDefCommand(this.config.ConfigVersion, pair.Value.Parent.Name, pair.Value);
                this.compositeCmd.AddCommand(createCmd);
            }

            // Structs are emitted before tags so that the new tags can refer to struct definitions
            // created in the same batch.
            foreach (KeyValuePair<string, TagInst> pair in this.NewTags)
            {
                if (pair.Value.Parent.TagInsts.Contains(pair.Value.Name))
                {
                    DeleteTagInstCommand delCmd = new DeleteTagInstCommand((Config) this.config, pair.Value.Parent.Name, pair.Value);
                    this.compositeCmd.AddCommand(delCmd);

                }
                CreateTagInstCommand createCmd = new CreateTagInstCommand(this.config.ConfigVersion, pair.Value.Parent.Name, pair.Value);
                this.compositeCmd.AddCommand(createCmd);
            }


            // The base postVisit runs last, after the struct and tag commands have been queued.
            base.postVisit(config);
        }

    }
}
