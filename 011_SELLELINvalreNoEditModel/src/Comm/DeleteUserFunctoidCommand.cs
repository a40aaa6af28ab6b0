/*
 * Removes a named user functoid from the configuration as an undoable edit and puts it back on
 * undo. The constructor takes a functoid lock on the name. DoIt looks the functoid up, keeps it in
 * oldFunctoid and removes it. UndoIt writes that saved object back under the same name. After each
 * change the whole UserFunctoids collection is handed to FunctoidManager.Instance, so the manager
 * matches the config.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Functoids;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// DeleteUserFunctoidCommand deletes a user functoid.
    /// </summary>
    public class DeleteUserFunctoidCommand : EditCommand
    {
        public string Name;
        /// <summary>
        /// Set only by a successful DoIt and never exported to XML, so UndoIt restores a real
        /// functoid only after DoIt has found and removed one on this same instance.
        /// </summary>
        private UserFunctoid oldFunctoid;

        public DeleteUserFunctoidCommand(int configVersion, string name) : base(configVersion)
        {
            Name = name;
            locks.Add(new SELLELIN.valreNo.EditModel.EditCommands.Lock(LockType.Functoid, Name));
        }

        public DeleteUserFunctoidCommand(XmlElement elem) : base(elem)
        {
            Name = elem.GetAttribute("UFName");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement child = base.Export(doc);
            child.SetAttribute("Type", "DeleteUserFunctoidCommand");
            child.SetAttribute("UFName", Name);
            return child;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.EDIT.Name);
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            // TryGetValue fills oldFunctoid before Remove runs; a missing name returns
            // ObjectNotFound and leaves both the config and the manager untouched.
            if (!config.UserFunctoids.TryGetValue(Name, out oldFunctoid))
            {
                SystemLog.Warn("# DeleteUserFunctoidCommand failed - " + Name + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            config.UserFunctoids.Remove(Name);
            FunctoidManager.Instance.UpdateUserFunctoids(config.UserFunctoids);

            SysAuditLog(username + " deleted user functoid " + Name);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // The indexer adds the entry back, or overwrites one that has since been created under
            // the same name.
            config.UserFunctoids[Name] = oldFunctoid;
            FunctoidManager.Instance.UpdateUserFunctoids(config.UserFunctoids);
            SysAuditLog(username + " undid delete of user functoid " + Name);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
