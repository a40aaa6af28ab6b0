/*
 * Replaces one tag instance under a device with new settings, possibly under a new name, as an
 * undoable edit command. The first constructor locks the old tag path, and on a rename the new one
 * too, and can record dependent triggers and endpoints for stopping. The second constructor
 * rebuilds the command from the XML that Export writes. DoIt and UndoIt share UpdateState and swap
 * which name is removed and which settings are added.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class EditTagInstCommand : EditChildCommand
    {
        #region Public properties

        public bool UpdateTag;

        #endregion

        #region Public settings

        public TagInst OldSettings;

        public TagInst NewSettings;

        #endregion

        #region Constructors

        /// <summary>
        /// Locks and stop lists are computed from the live config when the command is built, not
        /// when it runs.
        /// </summary>
        public EditTagInstCommand(Config config, string parentPath, TagInst oldSettings, TagInst newSettings, bool checkDependencies) : base(config.ConfigVersion, parentPath)
        {
            OldSettings = oldSettings;
            NewSettings = newSettings;

            // Writing into/reading from this tag is not possible during replace.
            this.locks.Add(new Lock(LockType.Tag, oldSettings.Path));

            // Creation of a tag with the same name as this one during replace is also blocked.
            if (newSettings.Name != oldSettings.Name)
            {
                // Builds the path the renamed tag will take under the same parent, so a concurrent
                // create of that name is also locked out.
                string prefix = parentPath + "\\";
                this.locks.Add(new Lock(LockType.Tag, prefix + newSettings.Name));
            }

            if (checkDependencies)
            {
                GetTagDependenciesVisitor visitor = new GetTagDependenciesVisitor(oldSettings);
                config.accept(visitor);
                foreach (Trigger t in visitor.DependentTriggers)
                {
                    // Each dependent is added to both lists with its path as both values, so it is
                    // stopped for the do and for the undo alike.
                    StopList.Add(new StopEntry(StopEntryType.Trigger, t.Path, t.Path));
                    UndoStopList.Add(new StopEntry(StopEntryType.Trigger, t.Path, t.Path));
                }
                foreach (SELLELIN.valreNo.EditModel.Adapters.Endpoint ep in visitor.DependentEndpoints)
                {
                    StopList.Add(new StopEntry(StopEntryType.Endpoint, ep.Path, ep.Path));
                    UndoStopList.Add(new StopEntry(StopEntryType.Endpoint, ep.Path, ep.Path));
                }
            }
        }

        public EditTagInstCommand(IConfigObjectFactory factory, XmlElement elem) : base(elem)
        {
            // Relies on the order Export writes: the first TagInst child is the old settings and
            // the second is the new.
            XmlNodeList tagAttrElems = elem.SelectNodes("TagInst");
            OldSettings = factory.CreateTagInst((XmlElement)tagAttrElems[0]);
            NewSettings = factory.CreateTagInst((XmlElement)tagAttrElems[1]);

            UpdateTag = false;
            // A missing or unparsable attribute leaves UpdateTag false, since TryParse writes
            // false on failure; the True or False written by Export parses back.
            Boolean.TryParse(elem.GetAttribute("UpdateTag"), out UpdateTag);
        }

        #endregion

        #region Public functions

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "EditTagInstCommand");
            elem.AppendChild(OldSettings.Export(doc));
            elem.AppendChild(NewSettings.Export(doc));

            elem.SetAttribute("UpdateTag", UpdateTag.ToString());

            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // Changing Writeable requires EDIT_DEVTREE itself, and a project edit right alone is
            // refused.
            if (OldSettings.Writeable != NewSettings.Writeable && 
                !provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name))
            {
                return false;
            }
            // Any other tag edit needs an edit right, global or on a project, as for CreateTagInstCommand.
            if (provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name) ||
                provider.CheckPermission(username, Permission.EDIT.Name))
                return true;
            // Checks each project in turn and accepts the first on which the user holds the
            // project-scoped EDIT right.
            foreach (Project proj in config.Projects)
            {
                if (provider.CheckPermission(username, Permission.BuildName(proj, Permission.EDIT)))
                    return true;
            }
            return false;
        }

        #endregion

        #region Protected functions

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            return UpdateState(username, config, OldSettings.Name, NewSettings);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            return UpdateState(username, config, NewSettings.Name, OldSettings);
        }

        #endregion

        #region Private functions

        /// <summary>
        /// DoIt removes OldSettings.Name and adds NewSettings; UndoIt removes NewSettings.Name and
        /// adds OldSettings. For a rename from A to B, do needs A present and B absent, and undo
        /// needs B present and A absent.
        /// </summary>
        private CommandResponse UpdateState(string username, Config config, string oldName, TagInst updatedSettings)
        {
            DevInst device = (DevInst)config.ResolvePath(parentPath);
            if (device == null)
            {
                Command.SystemLog.Warn("# EditTagInstCommand failed - parent " + parentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }
            else if (!device.TagInsts.Contains(oldName))
            {
                Command.SystemLog.Warn("# EditTagInstCommand failed - " + oldName + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }
            else if (updatedSettings.Name != oldName && device.TagInsts.Contains(updatedSettings.Name))
            {
                Command.SystemLog.Warn("# EditTagInstCommand failed - " + updatedSettings.Name + " already exists");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }

            // All checks pass before any change, so a failure leaves the device untouched;
            // removing first keeps a same-name replacement from meeting its predecessor.
            device.TagInsts.Remove(oldName);
            device.TagInsts.Add(updatedSettings);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        #endregion
    }
}
