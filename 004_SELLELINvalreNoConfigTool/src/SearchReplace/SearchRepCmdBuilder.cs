/*
 * Turns a set of search-and-replace edits into one composite edit command that renames references
 * to tags, maps and columns across the configuration. Each edit names the object that holds the
 * reference through ReferenceFromType and Usage. The edit is routed to a helper that clones that
 * object once, keyed by path or name, and rewrites the clone. Where maps change, dependent
 * message-path and trigger schemas are regenerated before the message-path edits that rely on them
 * are built. Each clone is then paired with its live original in an edit command. Tag renames
 * first build tag-instance and struct-definition commands and run them against an exported copy of
 * the configuration, so that schema generation sees the new tags.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.DeviceClasses;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Visitors;
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.ConfigTool.UICommands;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    /// <summary>
    /// Builds commands without executing them on Config; the caller receives the composite and
    /// decides whether to run it.
    /// </summary>
    internal class SearchRepCmdBuilder : ISearchRepCmdBuilder
    {
        /// <summary>
        /// Live configuration that originals are resolved from and whose ConfigVersion stamps every
        /// command built here.
        /// </summary>
        public UIConfig Config { get; private set; }

        public SearchRepCmdBuilder(UIConfig config)
        {
            Config = config;
        }


        /// <summary>
        /// Runs in several ordered phases. Each phase relies on the one before: tag and struct
        /// commands are built first, then tried on a temporary copy, then map, trigger, endpoint,
        /// project and message-path edits are collected and appended to the same composite. Returns
        /// null if the temporary run of the tag commands does not succeed; otherwise returns the
        /// composite, which may contain no commands.
        /// </summary>
        public EditCommand CreateTagRenameCmd(IEnumerable<ISearchReplaceEdit> edits, IEnumerable<string> oldTags)
        {
            CompositeEditCommand cmd = new CompositeEditCommand(Config.ConfigVersion);
            // Each modified* dictionary maps an object's key to its single working clone, so
            // several edits hitting the same object accumulate on one copy and produce one edit
            // command.
            Dictionary<string, Project> modifiedProjects = new Dictionary<string, Project>();
            Dictionary<string, Trigger> modifiedTriggers = new Dictionary<string, Trigger>();
            Dictionary<string, Endpoint> modifiedEndpoint = new Dictionary<string, Endpoint>();
            Dictionary<string, Map> modifiedMaps = new Dictionary<string, Map>();
            Dictionary<string, MessagePath> modifiedMessagePaths = new Dictionary<string, MessagePath>();
            // Collects struct definitions that checkStructTypeChanges finds the new tag types
            // need; keyed so each one is created once.
            Dictionary<string, StructDef> newStructDef = new Dictionary<string, StructDef>();
            // Duplicate handling is keyed on OldName alone. A second edit with the same OldName is
            // skipped in this phase, even if its parent path differs.
            List<string> updatedNames = new();
            foreach (ISearchReplaceEdit edit in edits)
            {
                // name may be found in more than 1 location
                if (!updatedNames.Contains(edit.OldName))
                {
                    updatedNames.Add(edit.OldName);
                    // Example: an OldParentPath of "\P1\Dev" with an OldName of "Tag1" gives
                    // "\P1\Dev\Tag1", the form the entries in oldTags are compared against.
                    string old_tag_path = $"{edit.OldParentPath}\\{edit.OldName}";

                    // if the tag is no longer writable, and it has a TagInst and Schema item, then get rid of it
                    if (oldTags.Contains(old_tag_path))
                    {
                        // The as-cast yields null for non-DevInst objects, and the following
                        // is-check then rejects them.
                        DevInst old_di = Config.ResolvePath(edit.OldParentPath) as DevInst;
                        if (old_di is CLXBPDevInst && old_di.TagInsts.TryGetValue(edit.OldName, out TagInst ti))
                        {
                            // Only tag instances that are not writeable and whose base type is not
                            // BOOL are deleted; writeable or BOOL instances stay.
                            if (!ti.Writeable && ti.Type.BaseType != SELLELIN.valreNo.EditModel.Config.BaseType.BOOL)
                            {
                                DeleteTagInstCommand cmdDelTag = new DeleteTagInstCommand(Config, edit.OldParentPath, ti);

                                cmd.AddCommand(cmdDelTag);
                            }
                        }
                    }
                    // check parent type - if it doesn't expect tag insts, then don't create one (edit is probably just tag rename)
                    if (Config.ResolvePath(edit.NewParentPath) is DevInst di && !di.CanEditTags)
                    {
                        // create tag if not already there
                        if (!di.TagInsts.Contains(edit.NewName))
                        {
                            // A new tag instance is built only when the device's tag list exists
                            // and can parse the new name into a schema child. Otherwise this edit
                            // adds no tag command.
                            if (Config.TagLists.TryGetValue(di.Name, out UIDevSchema ds) &&
                                ds.ParseChild(edit.NewName) is UISchema child)
                            {
                                // Uses the TagInst carried by the schema child's MbrTag data, so
                                // the Writeable change below is made on that object.
                                TagInst ti = (child.Data as MbrTag).TagInst;

                                // set the writeable flag since no tag inst may have existed
                                ti.Writeable = edit.Writable;
                                if (child is UITagSchema uits)
                                {
                                    // set this to the same value so that the reference will be resolved
                                    uits.Writeable = edit.Writable;
                                }
                                // Built from the new parent path, so the instance lands under the
                                // renamed location.
                                CreateTagInstCommand cmdNewTag = new CreateTagInstCommand(Config.ConfigVersion, edit.NewParentPath, ti);

                                cmd.AddCommand(cmdNewTag);
                                // Records any struct definitions that the tag's type requires in
                                // newStructDef, for creation after the loop.
                                UIConfig.checkStructTypeChanges(ti.Type, newStructDef, di);
                            }
                        }
                        else if (edit.Writable)
                        {
                            TagInst ti;

                            // TryGetValue leaves ti null if the lookup fails, which the null check
                            // below covers.
                            di.TagInsts.TryGetValue(edit.NewName, out ti);
                            // new tag exists already - so just update writeable if needed
                            if (ti != null && !ti.Writeable)
                            {
                                // The existing instance stays as the command's before-state and
                                // the clone carries the change. Only the not-writeable to
                                // writeable direction is handled here.
                                TagInst newTI = ti.Clone() as TagInst;

                                newTI.Writeable = true;
                                EditTagInstCommand cmdEditTag = new EditTagInstCommand(Config, edit.NewParentPath, ti, newTI, false) { UpdateTag = true }; // force a tag update

                                cmd.AddCommand(cmdEditTag);
                            }
                        }
                    }
                }
            }
            foreach (KeyValuePair<string, StructDef> kvp in newStructDef)
            {
                // Struct definitions are appended after all tag commands and keyed to their
                // parent's name.
                cmd.AddCommand(new CreateStructDefCommand(Config.ConfigVersion, kvp.Value.Parent.Name, kvp.Value));
            }

            // apply the tag changes to a copy of the configuration so that dependent schemas can be generated
            XmlDocument doc = new XmlDocument();
            // The current configuration is exported to XML and reloaded into a separate UIConfig,
            // so the tag commands can be applied without touching Config.
            AppContainer.Config.Export(doc);
            UIConfigObjectFactory objectFactory = new UIConfigObjectFactory();
            UICommandFactory commandFactory = new UICommandFactory(objectFactory);
            UIConfig tempConfig = new UIConfig(doc.DocumentElement, objectFactory);

            // Both properties are assigned from the current configuration, because tempConfig is
            // built only from the exported XML.
            tempConfig.AutomationSchema = AppContainer.Config.AutomationSchema;
            tempConfig.TagLists = AppContainer.Config.TagLists;
            // With no tag or struct commands, the copy is used as exported.
            if (cmd.Count > 0)
            {
                // The composite is cleaned through the command factory and wrapped so that
                // references are resolved when it executes.
                CompositeEditCommand wrapperCmd = EditCommandHandler.CreateResolveReferencesWrapperCommand(cmd.CleanCommand(commandFactory) as EditCommand);

                // Any status other than Success abandons the whole operation, and nothing from the
                // later phases is built.
                if (tempConfig.ExecuteCommand("user", wrapperCmd).Status != CommandResponse.CommandStatus.Success)
                {
                    return null;
                }
                // Steps the temporary copy's version counter back by one after the command has
                // run.
                tempConfig.ConfigVersion--;
            }

            // Only map references are handled in this pass. Their new schemas must exist before
            // dependent message-path schemas can be generated.
            foreach (ISearchReplaceEdit edit in edits)
            {
                string new_path = $"{edit.NewParentPath}\\{edit.NewName}";
                string old_path = $"{edit.OldParentPath}\\{edit.OldName}";

                if (edit.ReferenceFromType == ReferenceType.Map)
                {
                    // Passes full paths, unlike CreateRenameCmd, which passes bare names to
                    // UpdateMap.
                    UpdateMap(old_path, new_path, edit, modifiedMaps);
                }
            }

            // resolve schemas after all edits to Maps are complete
            foreach (KeyValuePair<string, Map> kvp in modifiedMaps)
            {
                try
                {
                    // Generation runs on tempConfig, so it sees the new tag instances, and it adds
                    // the message paths it changes to modifiedMessagePaths. An exception is
                    // discarded and the loop moves on to the next map.
                    tempConfig.GenerateDependentMessagePathSchemas(kvp.Value.Project.Name, kvp.Key, kvp.Value, modifiedMessagePaths, false);
                }
                catch (Exception) { }
            }

            // Uses the message paths gathered so far to add affected triggers to modifiedTriggers;
            // later UpdateTrigger calls reuse those clones.
            tempConfig.GenerateDependentTriggerSchemas(modifiedMessagePaths, modifiedTriggers);

            // Handles the remaining reference kinds. Map edits were applied earlier, and any other
            // type is ignored here.
            foreach (ISearchReplaceEdit edit in edits)
            {
                switch (edit.ReferenceFromType)
                {
                    case ReferenceType.Project:
                        UpdateProject(edit, modifiedProjects);
                        break;
                    case ReferenceType.Trigger:
                        UpdateTrigger(edit, modifiedTriggers);
                        break;
                    case ReferenceType.Endpoint:
                        UpdateEndpoint(edit, modifiedEndpoint);
                        break;
                    case ReferenceType.MessagePath:
                        UpdateTagsInMessagePath(edit, modifiedMessagePaths);
                        break;
                }
            }

            foreach (KeyValuePair<string, Project> kvp in modifiedProjects)
            {
                // Looks up the live project by name; the clone was keyed by the project's Name in
                // UpdateProject.
                Project parentReference = Config.Projects[kvp.Key];
                EditProjectCommand cmdEdit = new EditProjectCommand(Config.ConfigVersion, parentReference, kvp.Value);

                cmd.AddCommand(cmdEdit);
            }

            foreach (KeyValuePair<string, Trigger> kvp in modifiedTriggers)
            {
                // Originals for triggers, endpoints, maps and message paths are resolved from
                // Config by the same path that keyed the clone.
                Trigger parentReference = Config.ResolveTrigger(kvp.Key);
                EditTriggerCommand cmdEdit = new EditTriggerCommand(Config.ConfigVersion, parentReference.Adapter.Path, parentReference, kvp.Value);

                cmd.AddCommand(cmdEdit);
            }

            foreach (KeyValuePair<string, Endpoint> kvp in modifiedEndpoint)
            {
                Endpoint parentReference = Config.ResolveEndpoint(kvp.Key);
                EditEndpointCommand cmdEdit = new EditEndpointCommand(Config, parentReference.Adapter.Path, parentReference, kvp.Value);

                cmd.AddCommand(cmdEdit);
            }

            foreach (KeyValuePair<string, Map> kvp in modifiedMaps)
            {
                Map parentReference = Config.ResolveMap(kvp.Key);
                EditMapCommand cmdEdit = new EditMapCommand(Config.ConfigVersion, kvp.Value.Project.Name, parentReference, kvp.Value);

                cmd.AddCommand(cmdEdit);
            }

            // Each modified message path gets its output schema rebuilt before its edit command is
            // built.
            foreach (KeyValuePair<string, MessagePath> kvp in modifiedMessagePaths)
            {
                int noTmo = -1;
                try
                {
                    // A failure while building the schema is discarded, and the edit command is
                    // still added.
                    kvp.Value.CreateOutputSchema(noTmo, Config, false);
                }
                catch (Exception) { }

                MessagePath parentReference = Config.ResolveMessagePath(kvp.Key);
                EditMessagePathCommand cmdEdit = new EditMessagePathCommand(Config, kvp.Value.Project.Name, parentReference, kvp.Value);

                cmd.AddCommand(cmdEdit);
            }
            // The order of commands in the composite follows the phases: tag and struct commands
            // first, then projects, triggers, endpoints, maps and message paths.
            return cmd;
        }

        /// <summary>
        /// Handles renames of maps and columns; no tag instances are created. Unlike
        /// CreateTagRenameCmd, schema generation runs directly on Config and there is no early
        /// return.
        /// </summary>
        public EditCommand CreateRenameCmd(IEnumerable<ISearchReplaceEdit> edits)
        {
            CompositeEditCommand cmd = new CompositeEditCommand(Config.ConfigVersion);
            Dictionary<string, Trigger> modifiedTriggers = new Dictionary<string, Trigger>();
            Dictionary<string, Map> modifiedMaps = new Dictionary<string, Map>();
            Dictionary<string, MessagePath> modifiedMessagePaths = new Dictionary<string, MessagePath>();

            // First pass: map contents and the map references in message paths. Column references
            // wait until the schemas have been regenerated.
            foreach (ISearchReplaceEdit edit in edits)
            {
                switch (edit.ReferenceFromType)
                {
                    case ReferenceType.Map:

                        // Uses bare names rather than parent-qualified paths.
                        UpdateMap(edit.OldName, edit.NewName, edit, modifiedMaps);

                        break;

                    case ReferenceType.MessagePath:

                        // Only the two map-reference usages are handled here; other message-path
                        // usages fall through to the second pass.
                        switch (edit.Usage)
                        {
                            case ReferenceUsage.MessagePathMap:
                            case ReferenceUsage.MessagePathReturnMap:
                                UpdateMapInMessagePath(edit, modifiedMessagePaths);
                                break;
                        }
                        break;
                }
            }

            // resolve schemas after all edits to Maps are complete
            foreach (KeyValuePair<string, Map> kvp in modifiedMaps)
            {
                try
                {
                    // Runs on the live Config, adding any affected message paths to
                    // modifiedMessagePaths. A thrown exception is discarded.
                    Config.GenerateDependentMessagePathSchemas(kvp.Value.Project.Name, kvp.Key, kvp.Value, modifiedMessagePaths, false);
                }
                catch (Exception) { }
            }

            Config.GenerateDependentTriggerSchemas(modifiedMessagePaths, modifiedTriggers);

            // now that maps have generated new schemas, build up change to message paths

            foreach (ISearchReplaceEdit edit in edits)
            {
                // Second pass: message-path edits that are not map references are treated as
                // column renames in WHERE or ORDER BY clauses.
                switch (edit.ReferenceFromType)
                {
                    case ReferenceType.MessagePath:

                        switch (edit.Usage)
                        {
                            case ReferenceUsage.MessagePathMap:
                            case ReferenceUsage.MessagePathReturnMap:
                                break;
                            default:
                                UpdateColumnsInMessagePath(edit, modifiedMessagePaths);
                                break;
                        }
                        break;
                }
            }

            // Edit commands are appended in the order triggers, maps, message paths; there are no
            // project or endpoint edits here.
            foreach (KeyValuePair<string, Trigger> kvp in modifiedTriggers)
            {
                Trigger parentReference = Config.ResolveTrigger(kvp.Key);
                EditTriggerCommand cmdEdit = new EditTriggerCommand(Config.ConfigVersion, parentReference.Adapter.Path, parentReference, kvp.Value);

                cmd.AddCommand(cmdEdit);
            }

            foreach (KeyValuePair<string, Map> kvp in modifiedMaps)
            {
                Map parentReference = Config.ResolveMap(kvp.Key);
                EditMapCommand cmdEdit = new EditMapCommand(Config.ConfigVersion, kvp.Value.Project.Name, parentReference, kvp.Value);

                cmd.AddCommand(cmdEdit);
            }

            foreach (KeyValuePair<string, MessagePath> kvp in modifiedMessagePaths)
            {
                int noTmo = -1;
                try
                {
                    // Passes -1, as CreateTagRenameCmd does, and discards any exception before
                    // adding the edit command.
                    kvp.Value.CreateOutputSchema(noTmo, Config, false);
                }
                catch (Exception) { }

                MessagePath parentReference = Config.ResolveMessagePath(kvp.Key);
                EditMessagePathCommand cmdEdit = new EditMessagePathCommand(Config, kvp.Value.Project.Name, parentReference, kvp.Value);

                cmd.AddCommand(cmdEdit);
            }
            return cmd;
        }

        /// <summary>
        /// Points the project's status tag at the new parent path and name. The clone is keyed by
        /// project Name, not path.
        /// </summary>
        private void UpdateProject(ISearchReplaceEdit edit, Dictionary<string, Project> modifiedProjects)
        {
            string ref_path = $"{edit.NewParentPath}\\{edit.NewName}";
            Project refFromProject = edit.ReferencedFromObject as Project;

            // The first edit for a given project clones it; later edits for that project reuse
            // that clone.
            if (!modifiedProjects.TryGetValue(refFromProject.Name, out Project modifiedProject))
            {
                modifiedProject = refFromProject.Clone() as Project;
                modifiedProjects.Add(modifiedProject.Name, modifiedProject);
            }
            modifiedProject.ReplaceStatusTag(ref_path);
        }

        /// <summary>
        /// Applies a tag rename to one trigger clone. Which property gets the new path depends on
        /// Usage; other usages leave the clone unchanged, though it is still recorded.
        /// </summary>
        private void UpdateTrigger(ISearchReplaceEdit edit, Dictionary<string, Trigger> modifiedTriggers)
        {
            string ref_path = $"{edit.NewParentPath}\\{edit.NewName}";
            Trigger refFromTrig = edit.ReferencedFromObject as Trigger;

            if (!modifiedTriggers.TryGetValue(refFromTrig.Path, out Trigger modifiedTrigger))
            {
                modifiedTrigger = refFromTrig.Clone() as Trigger;
                modifiedTriggers.Add(modifiedTrigger.Path, modifiedTrigger);
            }
            switch (edit.Usage)
            {
                case ReferenceUsage.TriggerConditionRef:
                    modifiedTrigger.RenameRefTagPath(ref_path);
                    break;
                case ReferenceUsage.TriggerConditionVar:
                    modifiedTrigger.RenameVarTagPath(ref_path);
                    break;
                case ReferenceUsage.TriggerAdvStatusTag:
                    modifiedTrigger.RenameAdvStatusTag(ref_path);
                    break;
                case ReferenceUsage.TriggerResetStatsTag:
                    modifiedTrigger.RenameResetStatsTag(ref_path);
                    break;
                case ReferenceUsage.HandshakeStatusTag:
                    // Example: project "P1" and a RelatedObject whose string is "EP2" give
                    // "\P1\EP2". A null RelatedObject gives "\P1\" because the null-conditional
                    // yields null.
                    string remote_ep_path = $"\\{modifiedTrigger.Adapter.Project.Name}\\{edit.RelatedObject?.ToString()}";
                    modifiedTrigger.RenameHandshakeTagPath(ref_path, remote_ep_path);
                    break;

            }
        }

        /// <summary>
        /// Same clone-once pattern keyed by endpoint Path. Usage selects which of the five tag
        /// references takes the new path.
        /// </summary>
        private void UpdateEndpoint(ISearchReplaceEdit edit, Dictionary<string, Endpoint> modifiedEndpoints)
        {
            string ref_path = $"{edit.NewParentPath}\\{edit.NewName}";
            Endpoint refFromEP = edit.ReferencedFromObject as Endpoint;

            if (!modifiedEndpoints.TryGetValue(refFromEP.Path, out Endpoint modifiedEP))
            {
                modifiedEP = refFromEP.Clone() as Endpoint;
                modifiedEndpoints.Add(modifiedEP.Path, modifiedEP);
            }
            switch (edit.Usage)
            {
                case ReferenceUsage.EndpointStatusTag:
                    modifiedEP.RenameStatusTag(ref_path);
                    break;
                case ReferenceUsage.EndpointAdvStatusTag:
                    modifiedEP.RenameAdvStatusTag(ref_path);
                    break;
                case ReferenceUsage.EndpointResetStatsTag:
                    modifiedEP.RenameResetStatsTag(ref_path);
                    break;
                case ReferenceUsage.EndpointRequestTag:
                    modifiedEP.RenameRequestTag(ref_path);
                    break;
                case ReferenceUsage.EndpointResponseTag:
                    modifiedEP.RenameResponseTag(ref_path);
                    break;

            }
        }

        /// <summary>
        /// Renames one reference inside a map clone. The meaning of oldName and newName depends on
        /// the caller, either full tag paths or bare names.
        /// </summary>
        private void UpdateMap(string oldName, string newName, ISearchReplaceEdit edit, Dictionary<string, Map> modifiedMaps)
        {
            Map refFromMap = edit.ReferencedFromObject as Map;

            if (!modifiedMaps.TryGetValue(refFromMap.Path, out Map modifiedMap))
            {
                modifiedMap = refFromMap.Clone() as Map;
                modifiedMaps.Add(modifiedMap.Path, modifiedMap);
            }

            // Position argument for the rename calls below. It defaults to 0 when the edit carries
            // no RelatedObject; a boxed int of 2 gives index 2.
            int index = 0;

            if (edit.RelatedObject != null)
            {
                index = (int)edit.RelatedObject;
            }

            switch (edit.Usage)
            {
                // LinkedFrom renames on the destination side of the schema mapping and LinkedTo on
                // the source side.
                case ReferenceUsage.LinkedFrom:
                    modifiedMap.RenameDestSchemaMapEntry(oldName, newName, edit.NewType, index);
                    break;
                case ReferenceUsage.LinkedTo:
                    modifiedMap.RenameSrcSchemaMapEntry(oldName, newName, edit.NewType, index);
                    break;
                // The final bool selects the output (true) or input (false) element.
                case ReferenceUsage.UnlinkedOutputMapElement:
                    modifiedMap.RenameMapElement(oldName, newName, edit.NewType, index, true);
                    break;
                case ReferenceUsage.UnlinkedInputMapElement:
                    modifiedMap.RenameMapElement(oldName, newName, edit.NewType, index, false);
                    break;
                // Schema references store both the name and its full path, built from the new
                // parent path.
                case ReferenceUsage.MapSourceSchema:
                    modifiedMap.SrcSchemaName = newName;
                    modifiedMap.SrcSchemaPath = $"{edit.NewParentPath}\\{newName}";
                    break;

                case ReferenceUsage.MapDestSchema:
                    modifiedMap.DestSchemaName = newName;
                    modifiedMap.DestSchemaPath = $"{edit.NewParentPath}\\{newName}";
                    break;

                // For a non-compound map this usage changes nothing. For a compound map, one
                // schema becomes the outgoing map's destination and the return map's source.
                case ReferenceUsage.MapFunctionSchema:
                    if (modifiedMap is CompoundMap modCompMap)
                    {
                        // both Outgoing and Return maps refer to git schema dest schema
                        modCompMap.OutgoingMap.DestSchemaName = newName;
                        modCompMap.OutgoingMap.DestSchemaPath = $"{edit.NewParentPath}\\{newName}";

                        modCompMap.ReturnMap.SrcSchemaName = newName;
                        modCompMap.ReturnMap.SrcSchemaPath = $"{edit.NewParentPath}\\{newName}";
                    }

                    break;

                // Parameter elements use the same name, type and index arguments as map elements.
                case ReferenceUsage.UnlinkedParam:
                    modifiedMap.RenameParamElement(oldName, newName, edit.NewType, index);
                    break;


            };
        }

        /// <summary>
        /// Only WHERE clause usages are rewritten, but the clone is registered for every call, so
        /// the message path still gets an edit command.
        /// </summary>
        private void UpdateTagsInMessagePath(ISearchReplaceEdit edit, Dictionary<string, MessagePath> modifiedMessagePaths)
        {
            string ref_path = $"{edit.NewParentPath}\\{edit.NewName}";
            string old_tag_path = $"{edit.OldParentPath}\\{edit.OldName}";
            MessagePath refFromMP = edit.ReferencedFromObject as MessagePath;

            if (!modifiedMessagePaths.TryGetValue(refFromMP.Path, out MessagePath modifiedMessagePath))
            {
                modifiedMessagePath = refFromMP.Clone() as MessagePath;
                modifiedMessagePaths.Add(modifiedMessagePath.Path, modifiedMessagePath);
            }
            switch (edit.Usage)
            {
                case ReferenceUsage.WHEREClause:
                    UpdateTagsInWhereClause(old_tag_path, ref_path, edit, modifiedMessagePath);
                    break;
            }
        }
        /// <summary>
        /// Replaces the tag path in WHERE entries whose expression equals the old tag path and
        /// whose column equals the string in RelatedObject. The schema and map are then regenerated
        /// from the whole list.
        /// </summary>
        private void UpdateTagsInWhereClause(string oldTagPath, string newTagPath, ISearchReplaceEdit edit, MessagePath path)
        {
            var list = path.ConvertWhereSchemaToWhereEntries();
            // RelatedObject must hold a string here; the direct cast throws for any other non-null
            // type.
            string tagPath = (string)edit.RelatedObject;

            foreach (var e in list)
            {
                if (e.Expression == oldTagPath && e.Column == tagPath)
                {
                    e.Expression = newTagPath;
                }
            }
            // Regeneration happens even when no entry matched.
            path.GenerateWhereSchemaAndWhereMap(list);
        }

        /// <summary>
        /// Column renames for WHERE and ORDER BY. Other usages leave the clone unchanged, though it
        /// is still registered.
        /// </summary>
        private void UpdateColumnsInMessagePath(ISearchReplaceEdit edit, Dictionary<string, MessagePath> modifiedMessagePaths)
        {
            MessagePath refFromMP = edit.ReferencedFromObject as MessagePath;

            if (!modifiedMessagePaths.TryGetValue(refFromMP.Path, out MessagePath modifiedMessagePath))
            {
                modifiedMessagePath = refFromMP.Clone() as MessagePath;
                modifiedMessagePaths.Add(modifiedMessagePath.Path, modifiedMessagePath);
            }
            switch (edit.Usage)
            {
                case ReferenceUsage.WHEREClause:
                    UpdateColumnsInWhereClause(edit, modifiedMessagePath);
                    break;
                case ReferenceUsage.ORDERBYClause:
                    UpdateColumnsInOrderByClause(edit, modifiedMessagePath);
                    break;
            }
        }

        /// <summary>
        /// Points a message-path clone at a renamed map. Which property changes depends on the
        /// original message path's type.
        /// </summary>
        private void UpdateMapInMessagePath(ISearchReplaceEdit edit, Dictionary<string, MessagePath> modifiedMessagePaths)
        {
            MessagePath refFromMP = edit.ReferencedFromObject as MessagePath;

            if (!modifiedMessagePaths.TryGetValue(refFromMP.Path, out MessagePath modifiedMessagePath))
            {
                modifiedMessagePath = refFromMP.Clone() as MessagePath;
                modifiedMessagePaths.Add(modifiedMessagePath.Path, modifiedMessagePath);
            }
            // The live map is resolved from Config, so the clone refers to the existing map object
            // under its new path.
            string map_path = $"{edit.NewParentPath}\\{edit.NewName}";
            Map map = Config.ResolveMap(map_path);

            // The switch uses refFromMP.Type, the original's type, rather than the clone's.
            switch (refFromMP.Type)
            {
                case MessagePathType.FunctionCall:
                    if (edit.Usage == ReferenceUsage.MessagePathMap)
                    {
                        modifiedMessagePath.Map = map;
                        modifiedMessagePath.MapPath = map_path;
                    }
                    else
                    {
                        modifiedMessagePath.ReturnMap = map;
                        modifiedMessagePath.ReturnMapPath = map_path;
                    }
                    break;
                // A bidirectional path uses the two halves of a compound map, with "\OutgoingMap"
                // and "\ReturnMap" added to the path; a non-compound map leaves the path
                // unchanged.
                case MessagePathType.BiDirectional:
                    if (map is CompoundMap cmap)
                    {
                        modifiedMessagePath.ReturnMap = cmap.ReturnMap;
                        modifiedMessagePath.ReturnMapPath = $"{map_path}\\ReturnMap";
                        modifiedMessagePath.Map = cmap.OutgoingMap;
                        modifiedMessagePath.MapPath = $"{map_path}\\OutgoingMap";
                    }
                    break;
                case MessagePathType.UniDirectional:
                case MessagePathType.SQLInsert:
                case MessagePathType.SQLUpdate:
                    modifiedMessagePath.Map = map;
                    modifiedMessagePath.MapPath = map_path;
                    break;

                // GetData only uses a return map. Any type not listed leaves the clone as cloned.
                case MessagePathType.GetData:
                    modifiedMessagePath.ReturnMap = map;
                    modifiedMessagePath.ReturnMapPath = map_path;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Mirror of UpdateTagsInWhereClause. Here the column is renamed in entries whose column
        /// equals OldName and whose expression equals the string in RelatedObject.
        /// </summary>
        private void UpdateColumnsInWhereClause(ISearchReplaceEdit edit, MessagePath path)
        {
            var list = path.ConvertWhereSchemaToWhereEntries();
            string tagPath = (string)edit.RelatedObject;

            foreach (var e in list)
            {
                if (e.Column == edit.OldName && e.Expression == tagPath)
                {
                    e.Column = edit.NewName;
                }
            }
            path.GenerateWhereSchemaAndWhereMap(list);
        }

        /// <summary>
        /// Every ORDER BY entry whose column equals OldName is renamed. A message path with no
        /// Operation is left as it is.
        /// </summary>
        private void UpdateColumnsInOrderByClause(ISearchReplaceEdit edit, MessagePath path)
        {
            if (path.Operation != null)
            {
                var list = path.ConvertOrderByClauseToOrderByEntries();
                string tagPath = (string)edit.RelatedObject;

                foreach (var e in list)
                {
                    if (e.Column == edit.OldName)
                    {
                        e.Column = edit.NewName;
                    }
                }
                // The rebuilt ORDER BY schema replaces the one on the operation.
                path.Operation.OrderBy = path.GenerateOrderBySchema(list);
            }
        }
    }
}
