/*
 * Deletes a map from a project's Maps collection as an undoable command that can be written to and
 * read from XML, keyed by project name and map name. The live constructor locks the map path built
 * from both names. DoIt resolves the project, checks that the map name is present, keeps the map
 * object in deletedMap and removes it. UndoIt checks that the project still exists and re-adds the
 * kept map through AddMap. Permission is either the global EDIT or EDIT scoped to the project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class DeleteMapCommand : EditCommand
    {
        public string ProjectName;
        private string mapName;

        /// <summary>
        /// Filled only by a successful DoIt and not serialised; UndoIt passes it to AddMap as it
        /// is.
        /// </summary>
        protected Map deletedMap;

        public string MapName
        {
            get { return mapName; }
        }

        public DeleteMapCommand(int configVersion, string projectName, string mapName) : base(configVersion)
        {
            this.ProjectName = projectName;
            this.mapName = mapName;
            // Project "P" and map "M" give the lock path "\P\M".
            locks.Add(new Lock(LockType.Map, "\\" + projectName + "\\" + mapName));
        }

        public DeleteMapCommand(XmlElement elem) : base(elem)
        {
            this.ProjectName = elem.GetAttribute("ProjectName");
            this.mapName = elem.GetAttribute("MapName");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement root = base.Export(doc);
            root.SetAttribute("Type", "DeleteMapCommand");
            root.SetAttribute("ProjectName", ProjectName);
            root.SetAttribute("MapName", mapName);

            return root;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            if (provider.CheckPermission(username, Permission.EDIT.Name))
                return true;

            return provider.CheckPermission(username, Permission.BuildName(ProjectName, Permission.EDIT.Name));
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            Project project;
            if (!config.Projects.TryGetValue(ProjectName, out project))
            {
                SystemLog.Warn("# DeleteMapCommand failed - parent " + ProjectName + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            // Two distinct failures are reported: ParentMissing when the project is absent and
            // ObjectNotFound when the map is. Neither one changes anything.
            if (!project.Maps.Contains(mapName))
            {
                SystemLog.Warn("# DeleteMapCommand failed - " + mapName + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            // The object is read before removal so that UndoIt can restore the same instance.
            deletedMap = project.Maps[mapName];
            project.Maps.Remove(mapName);
            SysAuditLog(username + " deleted map \\" + ProjectName + "\\" + mapName);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            Project project;
            // Undo repeats the project lookup. If the project is gone by then, nothing is added
            // and ParentMissing is returned.
            if (!config.Projects.TryGetValue(ProjectName, out project))
            {
                SystemLog.Warn("# Undo of DeleteMapCommand failed - parent " + ProjectName + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            project.AddMap(deletedMap);
            SysAuditLog(username + " undeleted map \\" + ProjectName + "\\" + mapName);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
