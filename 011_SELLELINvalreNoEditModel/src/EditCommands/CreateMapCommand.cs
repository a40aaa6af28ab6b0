/*
 * Creates a map inside the project named by ProjectName and removes it on undo. The map is locked
 * at "\project\map", for example "\P\M". The global EDIT permission is enough; otherwise EDIT
 * scoped to the project name is checked. DoIt requires the project to exist and the map name to be
 * free, then sets the map's Project and adds the command's own map object. UndoIt also requires
 * the project, removes the map by name and reports Success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.valreNo.EditModel.Comm;
using System.Security;
using SELLELIN.valreNo.EditModel.Security;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class CreateMapCommand : EditCommand
    {
        /// <summary>
        /// Written as the ProjectName attribute by Export and read back by the XML constructor. It
        /// is also used as the key into config.Projects.
        /// </summary>
        public string ProjectName;
        protected Map map;

        public Map Map { get { return this.map; } }

        public CreateMapCommand(int configVersion, string projectName, Map map)
            : base(configVersion)
        {
            this.ProjectName = projectName;
            this.map = map;
            locks.Add(new Lock(LockType.Map, "\\" + projectName + "\\" + map.Name));
        }

        /// <summary>
        /// This constructor adds no lock. The factory is given null as its first argument.
        /// </summary>
        public CreateMapCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(elem)
        {
            this.ProjectName = elem.GetAttribute("ProjectName");
            XmlElement elemMap = (XmlElement)elem.SelectSingleNode("Map");
            this.map = factory.CreateMap(null, elemMap);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CreateMapCommand");
            elem.SetAttribute("ProjectName", ProjectName);

            elem.AppendChild(this.map.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            if (provider.CheckPermission(username, Permission.EDIT.Name))
                return true;

            return provider.CheckPermission(username, Permission.BuildName(ProjectName, Permission.EDIT.Name));
        }

        protected override CommandResponse DoIt(string username, Config config, Boolean redo)
        {
            Project parent;
            if (!config.Projects.TryGetValue(this.ProjectName, out parent))
            {
                SystemLog.Warn("# CreateMapCommand failed - parent " + this.ProjectName + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            if (parent.Maps.Contains(this.map.Name))
            {
                SystemLog.Warn("# CreateMapCommand failed - " + this.map.Name + " already exists");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }

            // Project is set before the map is added, and the map added is this.map itself.
            this.map.Project = parent;
            parent.AddMap(this.map);
            SysAuditLog(username + " created map " + "\\" + this.ProjectName + "\\" + this.map.Name);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            Project parent;
            if (!config.Projects.TryGetValue(this.ProjectName, out parent))
            {
                SystemLog.Warn("# Undo of CreateMapCommand failed - parent " + this.ProjectName + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            // The result of Remove is not checked, so Success is returned even if no map had that
            // name.
            parent.Maps.Remove(this.map.Name);
            SysAuditLog(username + " undid creation of map " + "\\" + this.ProjectName + "\\" + this.map.Name);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
