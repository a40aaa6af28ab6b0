/*
 * Replaces one UI schema inside a project as an undoable command, possibly under a new name. The
 * constructor keeps the schema group and both snapshots and locks the old name, plus the new name
 * on rename. The XML constructor and Export round-trip the group and the two snapshots. DoIt and
 * UndoIt call UpdateState with the snapshots swapped. UpdateState picks one of three project
 * collections, checks for a missing or conflicting name, then removes the old entry and adds the
 * updated one.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class EditUISchemaCommand : EditChildCommand
    {
        #region Private properties

        /// <summary>
        /// In UpdateState, Prototype means the project's UI prototypes. Any other group falls
        /// through to a choice based on SchemaType.
        /// </summary>
        private SchemaGroup group;
        private UISchema oldSettings;
        private UISchema newSettings;

        public UISchema OldSettings
        {
            get { return oldSettings; }
        }

        public UISchema NewSettings
        {
            get { return newSettings; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Lock paths are a backslash, the project name, a backslash and the schema name: project P
        /// with schema S gives \P\S. Renaming S to S2 also locks \P\S2.
        /// </summary>
        public EditUISchemaCommand(Config config, string projectName, SchemaGroup group, UISchema oldSettings, UISchema newSettings)
            : base(config.ConfigVersion, projectName)
        {
            this.group = group;
            this.oldSettings = oldSettings;
            this.newSettings = newSettings;

            // Writing into this schema during replace is not possible.
            this.locks.Add(new Lock(LockType.UISchema, "\\" + projectName + "\\" + oldSettings.Name));

            // Creation of a schema with the same name as this one during replace is also blocked.
            if (newSettings.Name != oldSettings.Name)
            {
                this.locks.Add(new Lock(LockType.UISchema, "\\" + projectName + "\\" + newSettings.Name));
            }
        }

        /// <summary>
        /// Enum.Parse throws when the SchemaGroup attribute is missing or not a member name. The
        /// first UISchema child is the old snapshot and the second the new, in the order Export
        /// writes them.
        /// </summary>
        public EditUISchemaCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(elem)
        {
            XmlNodeList tableElems = elem.SelectNodes("UISchema");
            group = (SchemaGroup)Enum.Parse(typeof(SchemaGroup), elem.GetAttribute("SchemaGroup"));
            oldSettings = factory.CreateUISchema((XmlElement)tableElems[0]);
            newSettings = factory.CreateUISchema((XmlElement)tableElems[1]);
        }

        #endregion

        #region Public functions

        /// <summary>
        /// The group is written as its enum name so the XML constructor can parse it back.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "EditUISchemaCommand");
            elem.SetAttribute("SchemaGroup", group.ToString());

            XmlElement oldElem = oldSettings.Export(doc);
            elem.AppendChild(oldElem);
            XmlElement newElem = newSettings.Export(doc);
            elem.AppendChild(newElem);
            return elem;
        }

        /// <summary>
        /// parentPath is inherited from EditChildCommand. Either the global edit permission or an
        /// edit permission built from that path is enough.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            if (provider.CheckPermission(username, Permission.EDIT.Name))
            {
                return true;
            }
            else if (provider.CheckPermission(username, Permission.BuildName(parentPath, Permission.EDIT.Name)))
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Protected functions

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            return UpdateState(username, config, oldSettings, newSettings);
        }

        /// <summary>
        /// With the snapshots swapped, undo finds the schema under the new name and puts the old
        /// settings back, reversing any rename.
        /// </summary>
        protected override CommandResponse UndoIt(string username, Config config)
        {
            return UpdateState(username, config, newSettings, oldSettings);
        }

        #endregion

        #region Private functions

        private CommandResponse UpdateState(string username, Config config, UISchema prevSettings, UISchema updatedSettings)
        {
            // check for existing project
            Project proj;
            // parentPath is used as the project key. An unknown project fails before any schema
            // lookup.
            if (!config.Projects.TryGetValue(parentPath, out proj))
            {
                Command.SystemLog.Warn("# EditUISchemaCommand failed - parent " + parentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            // check for existing schema and check for possible conflicting name issues
            if (group == SchemaGroup.Prototype)
            {
                // The Prototype group is handled first, whatever the SchemaType. For other groups,
                // the SchemaType of prevSettings chooses the collection; on undo that is the type
                // of the new snapshot.
                if (!proj.UIPrototypes.Contains(prevSettings.Name))
                {
                    Command.SystemLog.Warn("# EditUISchemaCommand failed - " + prevSettings.Name + " was not found");
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
                }
                // A rename is rejected when the target name is taken. This check runs before the
                // removal, so a failure changes nothing.
                if (prevSettings.Name != updatedSettings.Name && proj.UIPrototypes.Contains(updatedSettings.Name))
                {
                    Command.SystemLog.Warn("# EditUISchemaCommand failed - " + updatedSettings.Name + " already exists");
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
                }

                // remove and update in place (just use add function to update the schema prototype). 
                proj.UIPrototypes.Remove(prevSettings.Name);
                // The add method receives updatedSettings, so the project entry now reflects the
                // new snapshot under its name.
                proj.AddUIPrototype(updatedSettings);

                // log and return
                String auditMsg = username + " edited ui procedures/functions for " + parentPath + "\\" + prevSettings.Name;
                if (prevSettings.Name != updatedSettings.Name)
                    auditMsg += " and renamed to " + updatedSettings.Name;
                SysAuditLog(auditMsg + "\n" + GenerateAuditLogChanges(prevSettings, updatedSettings));
            }
            else if (prevSettings.SchemaType == SchemaType.Database)
            {
                // check for existing table
                if (!proj.UITablesAndViews.Contains(prevSettings.Name))
                {
                    // Tables and views are checked the same way as prototypes: the old name must
                    // exist and a new name must be free.
                    Command.SystemLog.Warn("# EditUISchemaCommand failed - " + prevSettings.Name + " was not found");
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
                }

                // check for possible conflicting name issues
                if (prevSettings.Name != updatedSettings.Name &&
                    proj.UITablesAndViews.Contains(updatedSettings.Name))
                {
                    Command.SystemLog.Warn("# EditUISchemaCommand failed - " + updatedSettings.Name + " already exists");
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
                }

                // remove and update in place (just use add function to update the schema table). 
                proj.UITablesAndViews.Remove(prevSettings.Name);
                proj.AddUITablesAndViews(updatedSettings);

                // log and return
                String auditMsg = username + " edited ui tables/views for " + parentPath + "\\" + prevSettings.Name;
                if (prevSettings.Name != updatedSettings.Name)
                    auditMsg += " and renamed to " + updatedSettings.Name;
                SysAuditLog(auditMsg + "\n" + GenerateAuditLogChanges(prevSettings, updatedSettings));
            }
            else
            {
                // check for existing schema
                if (!proj.UISchemas.Contains(prevSettings.Name))
                {
                    // Any schema that is neither a prototype nor a Database type is edited in
                    // UISchemas.
                    Command.SystemLog.Warn("# EditUISchemaCommand failed - " + prevSettings.Name + " was not found");
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
                }

                // check for possible conflicting name issues
                if (prevSettings.Name != updatedSettings.Name &&
                    proj.UISchemas.Contains(updatedSettings.Name))
                {
                    Command.SystemLog.Warn("# EditUISchemaCommand failed - " + updatedSettings.Name + " already exists");
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
                }

                // remove and update in place (just use add function to update the schema table). 
                proj.UISchemas.Remove(prevSettings.Name);
                proj.AddUISchema(updatedSettings);
                
                // log and return
                String auditMsg = username + " edited ui schema " + parentPath + "\\" + prevSettings.Name;
                if (prevSettings.Name != updatedSettings.Name)
                    auditMsg += " and renamed to " + updatedSettings.Name;
                SysAuditLog(auditMsg + "\n" + GenerateAuditLogChanges(prevSettings, updatedSettings));
            }

            // Reached only after one of the three branches has replaced the entry and written its
            // audit line.
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        #endregion
    }
}
